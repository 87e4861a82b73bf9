/*
 * Publish-side contract for fanning SECS traffic out to listeners inside the process. Callers pick
 * recipients through Clients and call SendAsync with a method name and up to five arguments.
 * Subscribers observe each publish through the MessagePublished event.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace FactoryHostBackEnd.Messaging;

/// <summary>
/// In-process broadcast for SECS traffic.
/// </summary>
public interface ISecsTrafficBus
{
    ISecsTrafficClients Clients { get; }
    /// <summary>
    /// The handler receives the method name and its arguments packed into an array.
    /// </summary>
    event Action<string, object[]> MessagePublished;
}

/// <summary>
/// Chooses the recipients of a send: everyone, one named group, or a single connection id.
/// </summary>
public interface ISecsTrafficClients
{
    ISecsTrafficClientProxy All { get; }
    ISecsTrafficClientProxy Group(string groupName);
    ISecsTrafficClientProxy Client(string connectionId);
}

/// <summary>
/// Each overload fixes an argument count from zero to five, and each takes an optional cancellation
/// token.
/// </summary>
public interface ISecsTrafficClientProxy
{
    Task SendAsync(string method, CancellationToken cancellationToken = default);
    Task SendAsync(string method, object arg1, CancellationToken cancellationToken = default);
    Task SendAsync(string method, object arg1, object arg2, CancellationToken cancellationToken = default);
    Task SendAsync(string method, object arg1, object arg2, object arg3, CancellationToken cancellationToken = default);
    Task SendAsync(string method, object arg1, object arg2, object arg3, object arg4, CancellationToken cancellationToken = default);
    Task SendAsync(string method, object arg1, object arg2, object arg3, object arg4, object arg5, CancellationToken cancellationToken = default);
}

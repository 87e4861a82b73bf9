/*
 * Contract for SECS connections keyed by connection name: connecting, disconnecting, sending
 * messages and status queries. Unsolicited primary messages from equipment arrive through the
 * PrimaryMessageReceived event.
 */
using FactoryHostBackEnd.Models;
using GarnoNex.Secs;

namespace FactoryHostBackEnd.Interfaces;

public interface ISecService
{
    bool Connect(SECSConnectionParameter parameter);
    bool Disconnect(string connectionName);
    /// <summary>
    /// Sends a stored message by id, unlike SendRawMessageAsync, which takes a built SecsMessage.
    /// </summary>
    Task<SecsMessageResult> SendMessageAsync(string connectionName, int messageId, CancellationToken cancellationToken = default);
    /// <summary>
    /// waitForReply defaults to true, so callers must pass false for messages that have no reply.
    /// </summary>
    Task<SecsMessageResult> SendRawMessageAsync(string connectionName, SecsMessage message, bool waitForReply = true);
    List<string> GetRecipeList(string connectionName);
    void EnableCollectionReport(string connectionName);
    void DisconnectAll();
    List<string> GetConnectedDevices();
    bool IsConnected(string connectionName);

    event EventHandler<SecsPrimaryMessageEventArgs> PrimaryMessageReceived;
}

using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace SyleRen.Core.Services;

/// <summary>
/// Interface for MetaController client that handles service registration and heartbeat
/// </summary>
public interface IMetaControllerClient
{
/// <summary>
/// Register the service with MetaController
/// </summary>
System.Threading.Tasks.Task RegisterAsync(System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

/// <summary>
/// Report heartbeat with current health status to MetaController
/// </summary>
System.Threading.Tasks.Task ReportHealthAsync(bool isHealthy, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

/// <summary>
/// Record a successful request with response time
/// </summary>
System.Threading.Tasks.Task RecordSuccessAsync(int responseTimeMs, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

/// <summary>
/// Record a failed request
/// </summary>
System.Threading.Tasks.Task RecordFailureAsync(int responseTimeMs, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

/// <summary>
/// Set processing status (call when starting/finishing work)
/// </summary>
System.Threading.Tasks.Task SetProcessingAsync(bool isProcessing, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

/// <summary>
/// Update process ID
/// </summary>
System.Threading.Tasks.Task UpdateProcessIdAsync(System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
}

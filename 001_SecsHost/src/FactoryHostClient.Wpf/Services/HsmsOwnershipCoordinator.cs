/*
 * Keeps a saved record of which side owns the live HSMS session (SecsHost, MCP or idle) and
 * answers control-pipe requests from MCP. Start builds the coordinator, starts its pipe server and
 * publishes it as Current. The pipe server calls back into GetStatusAsync for status and
 * HandleIpcRequestYieldAsync for yield requests. Every ownership change writes the shared hint
 * through McpLinkOwnerHintStore and raises OwnerStateChanged. Yielding disconnects the device
 * through the backend and marks MCP as owner. Reclaiming pushes a reclaim notice over the pipe,
 * then reconnects with retries before marking SecsHost as owner again.
 */
using FactoryHostBackEnd.Interfaces;
using FactoryHostClient.Wpf.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SecsHost.ControlIpc;

namespace FactoryHostClient.Wpf.Services;

/// <summary>
/// Tracks logical HSMS ownership and serves the lightweight control pipe for MCP.
/// </summary>
public sealed class HsmsOwnershipCoordinator : IDisposable
{
    private readonly SecsBackendService _backend = new();
    private readonly SecsHostControlPipeServer _pipeServer;
    private readonly ILogger<HsmsOwnershipCoordinator>? _logger;
    /// <summary>
    /// Owner hint loaded at construction and changed in place; each change is saved and followed by
    /// OwnerStateChanged, so the stored copy tracks this object.
    /// </summary>
    private McpLinkOwnerHint _hint;

    /// <summary>Process-wide coordinator (set by <see cref="Start"/>).</summary>
    public static HsmsOwnershipCoordinator? Current { get; private set; }

    /// <summary>
    /// Creates the coordinator, starts serving the control pipe, and only then publishes the
    /// instance as Current.
    /// </summary>
    public static HsmsOwnershipCoordinator Start(IServiceProvider services)
    {
        var coordinator = new HsmsOwnershipCoordinator(services);
        coordinator._pipeServer.Start();
        Current = coordinator;
        return coordinator;
    }

    private HsmsOwnershipCoordinator(IServiceProvider services)
    {
        _logger = services.GetService<ILogger<HsmsOwnershipCoordinator>>();
        _hint = McpLinkOwnerHintStore.Load();
        // The pipe server receives the two private handlers as callbacks: one answers status
        // queries, the other handles yield requests from the pipe client.
        _pipeServer = new SecsHostControlPipeServer(
            GetStatusAsync,
            HandleIpcRequestYieldAsync);
    }

    public string OwnerChipLabel => FormatOwnerLabel(_hint.Owner);

    /// <summary>
    /// The comparison ignores case, so a stored owner that differs from the MCP value only in
    /// letter case still counts as MCP.
    /// </summary>
    public bool IsMcpOwnerHint =>
        string.Equals(_hint.Owner, McpLinkOwnerValues.Mcp, StringComparison.OrdinalIgnoreCase);

    public bool IsMcpPipeConnected => _pipeServer.IsClientConnected;

    public event EventHandler? OwnerStateChanged;

    public void MarkSecsHostOwner(string? connectionName = null)
    {
        _hint.Owner = McpLinkOwnerValues.SecsHost;
        _hint.YieldedConnectionName = null;
        McpLinkOwnerHintStore.Save(_hint);
        NotifyChanged();
    }

    public void MarkIdle()
    {
        _hint.Owner = McpLinkOwnerValues.Idle;
        _hint.YieldedConnectionName = null;
        // Save failures are swallowed here, so the in-memory hint and the change event still go
        // through during shutdown.
        try
        {
            McpLinkOwnerHintStore.Save(_hint);
        }
        catch
        {
            // Best-effort on shutdown.
        }
        NotifyChanged();
    }

    /// <summary>
    /// Refuses while a script is executing, optionally asks the user, then disconnects the
    /// connection. MCP is recorded as owner, with the yielded connection name, only after a
    /// successful disconnect. A declined prompt returns Ok true with Yielded false, while a running
    /// script or a failed disconnect returns Ok false.
    /// </summary>
    public async Task<RequestYieldResultPayload> YieldToMcpAsync(string connectionName, bool promptUser)
    {
        var scriptService = GetScriptService();
        if (scriptService.HasActiveScriptExecution())
        {
            return new RequestYieldResultPayload
            {
                Ok = false,
                Yielded = false,
                Reason = "script-running"
            };
        }

        if (promptUser)
        {
            var result = System.Windows.MessageBox.Show(
                $"Yield the live HSMS session for '{connectionName}' to MCP?\n\n" +
                "SecsHost will disconnect; MCP can then connect to the same endpoint.",
                "Yield to MCP",
                System.Windows.MessageBoxButton.YesNo,
                System.Windows.MessageBoxImage.Question);

            if (result != System.Windows.MessageBoxResult.Yes)
            {
                return new RequestYieldResultPayload
                {
                    Ok = true,
                    Yielded = false,
                    Reason = "user-declined"
                };
            }
        }

        try
        {
            // ConfigureAwait(true) resumes on the captured context, so the hint update and change
            // event stay on the UI thread when the call started there.
            await _backend.DisconnectDeviceAsync(connectionName).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Disconnect during yield failed for {Connection}", connectionName);
            return new RequestYieldResultPayload { Ok = false, Yielded = false, Reason = ex.Message };
        }

        _hint.Owner = McpLinkOwnerValues.Mcp;
        _hint.YieldedConnectionName = connectionName;
        McpLinkOwnerHintStore.Save(_hint);
        NotifyChanged();

        return new RequestYieldResultPayload
        {
            Ok = true,
            Yielded = true,
            ConnectionName = connectionName
        };
    }

    /// <summary>
    /// Pushes a reclaim notice to the pipe client, whose outcome is only logged, then reconnects
    /// SecsHost using the stored device settings.
    /// </summary>
    public async Task<bool> ReclaimFromMcpAsync(string connectionName)
    {
        var outcome = await _pipeServer.PushReclaimRequestedAsync("user-reclaim", CancellationToken.None).ConfigureAwait(true);
        _logger?.LogInformation("Reclaim push outcome for {Connection}: {Outcome}", connectionName, outcome);

        var device = await _backend.GetConnectionAsync(connectionName).ConfigureAwait(true);
        // A missing device, IP address, port or device id ends the reclaim with false before any
        // connect attempt.
        if (device?.IPAddress == null || device.Port == null || device.DeviceId == null)
        {
            return false;
        }

        var request = new ConnectDeviceRequest
        {
            ConnectionName = device.Name,
            IPAddress = device.IPAddress,
            Port = device.Port.Value,
            DeviceId = device.DeviceId.Value
        };

        // Makes up to three connect attempts with a one-second pause between them, so at most two
        // seconds of waiting are added. The hint changes only on success and stays as it was when
        // every attempt fails.
        const int maxAttempts = 3;
        for (var attempt = 1; attempt <= maxAttempts; attempt++)
        {
            var connectResult = await _backend.ConnectDeviceAsync(request).ConfigureAwait(true);
            if (connectResult.Success)
            {
                MarkSecsHostOwner(connectionName);
                return true;
            }

            if (attempt < maxAttempts)
            {
                await Task.Delay(1000).ConfigureAwait(true);
            }
        }

        return false;
    }

    public void Dispose()
    {
        // Clears Current only while it still points at this instance, so disposing a replaced
        // coordinator leaves the newer one published.
        if (ReferenceEquals(Current, this))
        {
            Current = null;
        }

        _pipeServer.Dispose();
    }

    private void NotifyChanged() => OwnerStateChanged?.Invoke(this, EventArgs.Empty);

    private Task<ControlStatusPayload> GetStatusAsync(CancellationToken cancellationToken)
    {
        // Reports the pipe server's last known MCP status together with the current hint, built
        // synchronously into a completed task.
        var (isSelected, endpoint) = _pipeServer.LastMcpStatus;
        return Task.FromResult(new ControlStatusPayload
        {
            PipeClientConnected = _pipeServer.IsClientConnected,
            HintOwner = _hint.Owner,
            McpIsSelected = isSelected,
            McpEndpoint = endpoint
        });
    }

    /// <summary>
    /// Yield requests from the pipe always prompt the user. The target is the connection recorded
    /// in the hint. When none is recorded, the first connected device is used, falling back to the
    /// shell's selected connection.
    /// </summary>
    private Task<RequestYieldResultPayload> HandleIpcRequestYieldAsync(CancellationToken cancellationToken)
    {
        var scriptService = GetScriptService();
        if (scriptService.HasActiveScriptExecution())
        {
            return Task.FromResult(new RequestYieldResultPayload
            {
                Ok = false,
                Yielded = false,
                Reason = "script-running"
            });
        }

        var connectionName = _hint.YieldedConnectionName;
        if (string.IsNullOrWhiteSpace(connectionName))
        {
            return RunOnUiThreadAsync(async () =>
            {
                var devices = await _backend.GetDevicesAsync().ConfigureAwait(true);
                var connected = devices.FirstOrDefault(d => d.IsConnected);
                connectionName = connected?.Name ?? FactoryHostClient.Wpf.ViewModels.AppShellViewModels.Messages.SelectedConnection;
                if (string.IsNullOrWhiteSpace(connectionName))
                {
                    return new RequestYieldResultPayload
                    {
                        Ok = false,
                        Yielded = false,
                        Reason = "no-active-connection"
                    };
                }

                return await YieldToMcpAsync(connectionName, promptUser: true).ConfigureAwait(true);
            });
        }

        return RunOnUiThreadAsync(() => YieldToMcpAsync(connectionName, promptUser: true));
    }

    private static IScriptService GetScriptService()
    {
        // Throws InvalidOperationException when the application service provider is not set.
        return GarnoNex.SECSHost.AppServices.Current?.GetRequiredService<IScriptService>()
               ?? throw new InvalidOperationException("Application services are not initialized.");
    }

    private static Task<T> RunOnUiThreadAsync<T>(Func<Task<T>> work)
    {
        // The yield path shows a message box, so the work is marshalled to the dispatcher. Without
        // an application, or when already on its thread, the work runs directly. The task nested
        // inside InvokeAsync's result is unwrapped.
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        if (dispatcher == null || dispatcher.CheckAccess())
        {
            return work();
        }

        return dispatcher.InvokeAsync(work).Task.Unwrap();
    }

    /// <summary>
    /// Null and any unrecognised owner value display as Idle.
    /// </summary>
    private static string FormatOwnerLabel(string? owner) => owner switch
    {
        McpLinkOwnerValues.Mcp => "MCP",
        McpLinkOwnerValues.SecsHost => "SecsHost",
        _ => "Idle"
    };
}

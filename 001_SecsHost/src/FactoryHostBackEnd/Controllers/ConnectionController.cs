/*
 * Coordinates a live SECS transport service, which opens, closes and reports sessions by
 * connection name, with a persistent connection store holding each device's address, port and
 * status. The connection name is the key linking the two. Methods that change transport state also
 * touch the store in a set order: connect writes the row, opens the session, then records the
 * outcome; disconnect writes status only after a confirmed close; delete and rename close the
 * session before removing the row. The device list and status check swallow errors and return an
 * empty list or false, while the other methods log and rethrow.
 */
using FactoryHostBackEnd.Interfaces;
using FactoryHostBackEnd.Models;
using Microsoft.Extensions.Logging;

namespace FactoryHostBackEnd.Controllers;

public class ConnectionController
{
    private readonly ISecService _secsService;
    private readonly ISecsConnectionService _connectionService;
    private readonly ILogger<ConnectionController> _logger;

    public ConnectionController(
        ISecService secsService,
        ISecsConnectionService connectionService,
        ILogger<ConnectionController> logger)
    {
        _secsService = secsService;
        _connectionService = connectionService;
        _logger = logger;
    }

    #region Device Management

    public async Task<List<DeviceStatus>> GetConnectedDevices()
    {
        try
        {
            // A hash set makes each per-row lookup below cheap; its default string comparer is
            // case-sensitive, as is the == check further down.
            var activeConnectionNames = _secsService.GetConnectedDevices().ToHashSet();
            var storedConnections = await _connectionService.GetAllConnectionsAsync();

            var result = new List<DeviceStatus>();

            // Build result rows from the store, reconciling transport state.
            foreach (var connection in storedConnections)
            {
                // Example: store holds A and B, live set holds A and C, so this loop yields A as
                // Connected and B as Disconnected, and the next loop adds C.
                result.Add(new DeviceStatus
                {
                    Name = connection.ConnectionName,
                    IsConnected = activeConnectionNames.Contains(connection.ConnectionName),
                    StatusInfo = activeConnectionNames.Contains(connection.ConnectionName)
                        ? "Connected"
                        : "Disconnected",
                    IPAddress = connection.IPAddress,
                    Port = connection.Port,
                    DeviceId = connection.DeviceId
                });
            }

            // Also surface a connection that is live in the SECS service but
            // missing from the store.
            foreach (var activeName in activeConnectionNames)
            {
                // Scans the stored list once per live name; a live name differing from a stored
                // one only in letter case appears as a separate row.
                if (!storedConnections.Any(c => c.ConnectionName == activeName))
                {
                    // Address, port and device id are left at their defaults because there is no
                    // stored row to copy them from.
                    result.Add(new DeviceStatus
                    {
                        Name = activeName,
                        IsConnected = true,
                        StatusInfo = "Connected (not in store)"
                    });
                }
            }

            _logger.LogInformation(
                "Retrieved {Count} devices ({ActiveCount} active, {DbCount} in store)",
                result.Count, activeConnectionNames.Count, storedConnections.Count);
            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrieving connected devices");
            // Any failure, including one only in the store read, gives the caller an empty list,
            // indistinguishable from having no devices.
            return new List<DeviceStatus>();
        }
    }

    public async Task<SECSConnection?> GetConnection(string connectionName)
    {
        try
        {
            return await _connectionService.GetConnectionAsync(connectionName);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrieving connection {ConnectionName}", connectionName);
            // Bare throw rethrows the original exception with its stack trace after logging.
            throw;
        }
    }

    /// <summary>
    /// Persists a connection record only — does NOT open TCP or begin SECS handshake.
    /// Use ConnectDevice to establish communication.
    /// </summary>
    public async Task<SECSConnection> SaveConnection(
        SECSConnectionParameter parameter,
        string? originalName = null)
    {
        try
        {
            _logger.LogInformation(
                "Saving connection record {ConnectionName} at {IPAddress}:{Port} (no connect)",
                parameter.ConnectionName, parameter.IPAddress, parameter.Port);

            // A rename (original name differs from the new name) must retire
            // the old row first or both records linger in the store.
            if (!string.IsNullOrWhiteSpace(originalName) &&
                !string.Equals(originalName, parameter.ConnectionName, StringComparison.Ordinal))
            {
                // The old session is closed before its row is deleted so no live session is left
                // under a name with no row, which the device list would show as not in store. The
                // Disconnect result is ignored, so the rename goes ahead even when no session
                // existed.
                await Task.Run(() => _secsService.Disconnect(originalName)).ConfigureAwait(false);
                await _connectionService.DeleteConnectionAsync(originalName);
            }

            // Runs for both new and renamed records, and the stored record is returned to the
            // caller.
            var result = await _connectionService.AddOrUpdateConnectionAsync(parameter, updateWhenConnected: false);
            _logger.LogInformation("Saved connection record {ConnectionName}", parameter.ConnectionName);
            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error saving connection {ConnectionName}", parameter.ConnectionName);
            throw;
        }
    }

    public bool GetConnectionStatus(string connectionName)
    {
        try
        {
            // Reports only live transport state; the store's status is not consulted.
            return _secsService.IsConnected(connectionName);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error checking connection status for {ConnectionName}", connectionName);
            return false;
        }
    }

    /// <summary>
    /// Ensures the connection row exists (same upsert as Save), without changing updateWhenConnected,
    /// then establishes TCP and optional SECS handshake.
    /// </summary>
    public async Task<bool> ConnectDevice(SECSConnectionParameter parameter)
    {
        try
        {
            _logger.LogInformation(
                "Attempting to connect to device {ConnectionName} at {IPAddress}:{Port}",
                parameter.ConnectionName, parameter.IPAddress, parameter.Port);

            // The row is written before connecting so a failed connect still leaves the record
            // stored and the status update below has a row to target.
            await _connectionService.AddOrUpdateConnectionAsync(parameter, updateWhenConnected: false);

            // Connect is synchronous, so Task.Run keeps it off the caller's thread;
            // ConfigureAwait(false) avoids resuming on a captured context.
            var success = await Task.Run(() => _secsService.Connect(parameter)).ConfigureAwait(false);

            // Both success and failure are recorded, so stored status reflects the latest attempt.
            await _connectionService.UpdateConnectionStatusAsync(parameter.ConnectionName, success);

            if (success)
                _logger.LogInformation("Successfully connected to device {ConnectionName}", parameter.ConnectionName);
            else
                _logger.LogWarning("Failed to connect to device {ConnectionName}", parameter.ConnectionName);

            return success;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error connecting to device {ConnectionName}", parameter.ConnectionName);
            // If the connect or status write throws, the upserted row remains but its status is
            // not updated.
            throw;
        }
    }

    public async Task<bool> DisconnectDevice(string connectionName)
    {
        try
        {
            _logger.LogInformation("Attempting to disconnect from device {ConnectionName}", connectionName);

            var success = await Task.Run(() => _secsService.Disconnect(connectionName)).ConfigureAwait(false);

            if (success)
            {
                // A failed disconnect leaves the stored status untouched, so the store never
                // claims a disconnect the transport did not confirm.
                await _connectionService.UpdateConnectionStatusAsync(connectionName, false);
                _logger.LogInformation("Successfully disconnected from device {ConnectionName}", connectionName);
            }
            else
            {
                _logger.LogWarning("Failed to disconnect from device {ConnectionName}", connectionName);
            }

            return success;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error disconnecting from device {ConnectionName}", connectionName);
            throw;
        }
    }

    public async Task DeleteDevice(string connectionName)
    {
        try
        {
            _logger.LogInformation("Attempting to delete device {ConnectionName}", connectionName);

            // The result is ignored: the row is deleted whether or not a live session existed.
            await Task.Run(() => _secsService.Disconnect(connectionName)).ConfigureAwait(false);
            await _connectionService.DeleteConnectionAsync(connectionName);

            _logger.LogInformation("Successfully deleted device {ConnectionName}", connectionName);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting device {ConnectionName}", connectionName);
            throw;
        }
    }

    public async Task DisconnectAllDevices()
    {
        try
        {
            _logger.LogInformation("Attempting to disconnect from all devices");

            // Unlike DisconnectDevice, stored statuses are not updated here, so rows keep their
            // last recorded status until the next connect or disconnect.
            await Task.Run(() => _secsService.DisconnectAll()).ConfigureAwait(false);

            _logger.LogInformation("Successfully disconnected from all devices");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error disconnecting from all devices");
            throw;
        }
    }
    #endregion
}

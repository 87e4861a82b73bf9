/*
 * Stores and reads SECS connection settings through a shared JsonDataStore, wrapping each
 * synchronous store call in a completed Task so callers can await it. Saving and listing log their
 * outcome. If either throws, it logs the exception with context and rethrows it, so callers still
 * see the original failure. Delete logs after the store call returns, while status updates and
 * single lookups pass straight through without logging.
 */
using FactoryHostBackEnd.Database;
using FactoryHostBackEnd.Interfaces;
using FactoryHostBackEnd.Models;
using Microsoft.Extensions.Logging;

namespace FactoryHostBackEnd.Services;

public class SecsConnectionService : ISecsConnectionService
{
    private readonly JsonDataStore _store;
    private readonly ILogger<SecsConnectionService> _logger;

    public SecsConnectionService(JsonDataStore store, ILogger<SecsConnectionService> logger)
    {
        _store = store;
        _logger = logger;
    }

    public Task<SECSConnection> AddOrUpdateConnectionAsync(SECSConnectionParameter parameter, bool isActive)
    {
        try
        {
            var saved = _store.AddOrUpdateConnection(parameter, isActive);
            _logger.LogInformation("Saved connection {ConnectionName}: IP={IP}, Port={Port}, DeviceId={DeviceId}", parameter.ConnectionName, parameter.IPAddress, parameter.Port, parameter.DeviceId);
            return Task.FromResult(saved);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error saving connection {ConnectionName} to store", parameter.ConnectionName);
            // A bare throw keeps the original stack trace, and because the method is not async the
            // exception escapes directly from the call rather than inside a faulted Task.
            throw;
        }
    }

    public Task<SECSConnection?> GetConnectionAsync(string connectionName)
    {
        return Task.FromResult(_store.GetConnection(connectionName));
    }

    public Task<List<SECSConnection>> GetAllConnectionsAsync()
    {
        try
        {
            var all = _store.GetConnectionsOrdered();
            // An empty list is still returned to the caller; only the log message differs.
            if (all.Count == 0)
            {
                _logger.LogInformation("No connections configured.");
            }
            else
            {
                _logger.LogInformation("Retrieved {Count} connections from store", all.Count);
            }

            return Task.FromResult(all);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrieving connections from store");
            throw;
        }
    }

    public Task DeleteConnectionAsync(string connectionName)
    {
        _store.DeleteConnection(connectionName);
        // Logged only after the store call returns, so a delete that throws leaves no success
        // entry.
        _logger.LogInformation("Deleted connection {ConnectionName} from store", connectionName);
        return Task.CompletedTask;
    }

    public Task UpdateConnectionStatusAsync(string connectionName, bool isActive)
    {
        _store.UpdateConnectionStatus(connectionName, isActive);
        return Task.CompletedTask;
    }
}

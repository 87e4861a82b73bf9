/*
 * Async persistence contract for named SECS connection settings and their active status. The
 * updateWhenConnected flag states whether an update is allowed while the link is up.
 */
using FactoryHostBackEnd.Models;

namespace FactoryHostBackEnd.Interfaces;
public interface ISecsConnectionService
{
    Task<SECSConnection> AddOrUpdateConnectionAsync(SECSConnectionParameter parameter, bool updateWhenConnected);
    Task<SECSConnection?> GetConnectionAsync(string connectionName);
    Task<List<SECSConnection>> GetAllConnectionsAsync();
    Task DeleteConnectionAsync(string connectionName);
    Task UpdateConnectionStatusAsync(string connectionName, bool isActive);
}

/*
 * Contract for managing scripts and running them. Script items are addressed through their parent
 * script id. Execution is either a plain run, with optional dry-run and connection name, or a
 * controlled run that can publish progress to an optional traffic bus, start in single-step mode
 * and be continued or stopped by script id. Dependency queries report which scripts may be nested
 * under a parent and whether a script can be deleted.
 */
using FactoryHostBackEnd.Messaging;
using FactoryHostBackEnd.Models;

namespace FactoryHostBackEnd.Interfaces;

public partial interface IScriptService
{
    // Core CRUD operations
    Task<ScriptDto?> GetScriptByIdAsync(int id);
    Task<IEnumerable<ScriptDto>> GetAllScriptsAsync();
    Task<ScriptDto> CreateScriptAsync(CreateScriptDto createScriptDto);
    Task<ScriptDto> UpdateScriptAsync(int id, UpdateScriptDto updateScriptDto);
    Task<bool> DeleteScriptAsync(int id);

    // Script item management
    Task<ScriptItemDto> AddScriptItemAsync(int scriptId, CreateScriptItemDto createItemDto);
    Task<ScriptItemDto> UpdateScriptItemAsync(int scriptId, int itemId, UpdateScriptItemDto updateItemDto);
    Task<bool> DeleteScriptItemAsync(int scriptId, int itemId);
    /// <summary>
    /// The list carries item ids in the desired new order.
    /// </summary>
    Task<bool> ReorderScriptItemsAsync(int scriptId, List<int> itemIds);

    // Script execution and validation
    Task<bool> ValidateScriptAsync(int id);
    /// <summary>
    /// With no arguments the call is a live run (dryRun false) with no connection name given.
    /// </summary>
    Task<ScriptExecutionSummary> ExecuteScriptAsync(int id, bool dryRun = false, string? connectionName = null);
    Task<bool> StopScriptExecutionAsync(int id);
    /// <summary>
    /// Synchronous, unlike the other members, so it can be polled cheaply.
    /// </summary>
    bool HasActiveScriptExecution();



    // Enhanced execution with traffic bus and single step support
    Task<bool> StartControlledExecutionAsync(int id, string connectionName, ISecsTrafficBus? trafficBus, bool singleStepMode = true);
    /// <summary>
    /// The traffic bus is nullable here too, so callers may stop a run without a bus.
    /// </summary>
    Task<bool> StopControlledExecutionAsync(int id, ISecsTrafficBus? trafficBus);
    Task<bool> ContinueScriptExecutionAsync(int id);


    Task<IEnumerable<ScriptDto>> GetAvailableChildScriptsAsync(int parentScriptId);
    Task<ScriptDependencyInfo> GetScriptDependenciesAsync(int id);
    /// <summary>
    /// Lets callers check deletion before calling DeleteScriptAsync.
    /// </summary>
    Task<bool> CanDeleteScriptAsync(int id);
}

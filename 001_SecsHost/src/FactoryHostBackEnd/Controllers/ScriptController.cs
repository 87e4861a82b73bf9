/*
 * Wraps IScriptService for script management and execution, with one method per operation that
 * forwards to the matching service call. Most methods log a failure with the script id and rethrow
 * it, and turn a false service result into an InvalidOperationException. GetAllScripts instead
 * returns an empty list when the service fails. ValidateScript, ExecuteScript and CanDeleteScript
 * have no try/catch, so their errors reach the caller without being logged here. The injected
 * ISecsTrafficBus is handed to the service only when controlled execution is started or stopped,
 * so both calls use the same bus instance.
 */
using Microsoft.Extensions.Logging;
using FactoryHostBackEnd.Interfaces;
using FactoryHostBackEnd.Models;
using FactoryHostBackEnd.Messaging;

namespace FactoryHostBackEnd.Controllers
{
    public class ScriptController
    {
        private readonly IScriptService _scriptService;
        private readonly ILogger<ScriptController> _logger;
        /// <summary>
        /// Used only by RunScript and StopControlledExecution, which pass it through to the
        /// service.
        /// </summary>
        private readonly ISecsTrafficBus _trafficBus;

        public ScriptController(
            IScriptService scriptService, 
            ILogger<ScriptController> logger,
            ISecsTrafficBus trafficBus)
        {
            _scriptService = scriptService;
            _logger = logger;
            _trafficBus = trafficBus;
        }

        /// <summary>
        /// Get all scripts
        /// </summary>
        public async Task<List<ScriptDto>> GetAllScripts()
        {
            // Failures are logged and turned into an empty list, so the caller sees the same
            // result for "no scripts" and "lookup failed".
            try
            {
                var scripts = await _scriptService.GetAllScriptsAsync();
                // Copies the service's enumerable into a List before returning it.
                return scripts.ToList();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving all scripts");
                return new List<ScriptDto>();
            }
        }

        /// <summary>
        /// Get a specific script by ID
        /// </summary>
        public async Task<ScriptDto> GetScript(int id)
        {
            try
            {
                // The service result is returned as is, with no null check here; only exceptions
                // are logged, and they are rethrown with their original stack.
                return await _scriptService.GetScriptByIdAsync(id);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving script with ID {ScriptId}", id);
                throw;
            }
        }

        /// <summary>
        /// Create a new script
        /// </summary>
        public async Task<ScriptDto> CreateScript(CreateScriptDto createScriptDto)
        {
            try
            {
                // The created DTO comes straight from the service; the catch below reads
                // createScriptDto.Name only to label the log entry.
                return await _scriptService.CreateScriptAsync(createScriptDto);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error creating script: {ScriptName}", createScriptDto.Name);
                throw;
            }
        }

        /// <summary>
        /// Update an existing script
        /// </summary>
        public async Task<ScriptDto> UpdateScript(int id, UpdateScriptDto updateScriptDto)
        {
            try
            {
                // Ensure ID matches
                updateScriptDto.Id = id;
                
                // By now the route id has been written into the DTO, so both arguments carry the
                // same id whatever the body held; the caller's DTO object is changed in place.
                return await _scriptService.UpdateScriptAsync(id, updateScriptDto);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating script with ID {ScriptId}", id);
                throw;
            }
        }

        /// <summary>
        /// Delete a script
        /// </summary>
        public async Task DeleteScript(int id)
        {
            try
            {
                // The reference check runs before any delete is attempted, so a script that other
                // scripts still use is reported as referenced rather than deleted. Only after that
                // does a false delete result mean "not found".
                var canDelete = await _scriptService.CanDeleteScriptAsync(id);
                if (!canDelete)
                {
                    throw new InvalidOperationException("Cannot delete script as it is referenced by other scripts");
                }

                var result = await _scriptService.DeleteScriptAsync(id);
                if (!result)
                {
                    throw new InvalidOperationException($"Script with ID {id} not found");
                }
            }
            catch (InvalidOperationException ex)
            {
                // Both exceptions thrown above land here and are logged as warnings, without the
                // exception object. Every other exception falls to the next catch and is logged as
                // an error. Both paths rethrow.
                _logger.LogWarning("Cannot delete script {ScriptId}: {Message}", id, ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deleting script with ID {ScriptId}", id);
                throw;
            }
        }

        /// <summary>
        /// Add an item to a script
        /// </summary>
        public async Task<ScriptItemDto> AddScriptItem(int id, CreateScriptItemDto createItemDto)
        {
            try
            {
                return await _scriptService.AddScriptItemAsync(id, createItemDto);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error adding item to script {ScriptId}", id);
                throw;
            }
        }

        /// <summary>
        /// Update a script item
        /// </summary>
        public async Task<ScriptItemDto> UpdateScriptItem(int id, int itemId, UpdateScriptItemDto updateItemDto)
        {
            try
            {
                return await _scriptService.UpdateScriptItemAsync(id, itemId, updateItemDto);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating script item {ItemId} in script {ScriptId}", itemId, id);
                throw;
            }
        }

        /// <summary>
        /// Delete a script item
        /// </summary>
        public async Task DeleteScriptItem(int id, int itemId)
        {
            try
            {
                // A false result becomes an InvalidOperationException. Unlike in DeleteScript, it
                // then goes through the general catch and is logged as an error.
                var result = await _scriptService.DeleteScriptItemAsync(id, itemId);
                if (!result)
                {
                    throw new InvalidOperationException($"Script item with ID {itemId} not found in script {id}");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deleting script item {ItemId} from script {ScriptId}", itemId, id);
                throw;
            }
        }

        /// <summary>
        /// Reorder script items
        /// </summary>
        public async Task ReorderScriptItems(int id, List<int> itemIds)
        {
            try
            {
                // Any false result is reported as "script not found", whatever the service's
                // reason for returning false was.
                var result = await _scriptService.ReorderScriptItemsAsync(id, itemIds);
                if (!result)
                {
                    throw new InvalidOperationException($"Script with ID {id} not found");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error reordering items in script {ScriptId}", id);
                throw;
            }
        }

        /// <summary>
        /// Validate a script
        /// </summary>
        public async Task<object> ValidateScript(int id)
        {
            // There is no try/catch, so a service exception propagates unlogged. The anonymous
            // object's isValid field carries the boolean and message picks one of two fixed texts
            // from it.
            var isValid = await _scriptService.ValidateScriptAsync(id);
            
            return new {
                isValid = isValid,
                message = isValid ? "Script is valid" : "Script validation failed"
            };
        }

        /// <summary>
        /// Execute a script
        /// </summary>
        public async Task<ScriptExecutionSummary> ExecuteScript(int id, bool dryRun = false, string? connectionName = null)
        {
            _logger.LogInformation("Executing script {ScriptId} with connectionName: {ConnectionName}, dryRun: {DryRun}", id, connectionName, dryRun);
            // There is no catch. If the service throws, only the start message has been logged,
            // and the completion line with Status, CompletedItems and TotalItems never appears.
            var result = await _scriptService.ExecuteScriptAsync(id, dryRun, connectionName);
            _logger.LogInformation("Script {ScriptId} execution completed. Status: {Status}, CompletedItems: {CompletedItems}, TotalItems: {TotalItems}", id, result.Status, result.CompletedItems, result.TotalItems);
            return result;
        }

        /// <summary>
        /// Stop script execution
        /// </summary>
        public async Task StopScriptExecution(int id)
        {
            try
            {
                // A false result is only logged, not thrown, unlike StopControlledExecution, which
                // throws when the service returns false.
                var stopped = await _scriptService.StopScriptExecutionAsync(id);
                _logger.LogInformation("Script {ScriptId} stop requested: {Stopped}", id, stopped);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error stopping script execution for {ScriptId}", id);
                throw;
            }
        }

        /// <summary>
        /// Start controlled script execution with step pauses
        /// </summary>
        public async Task RunScript(int id, RunScriptRequest? request = null)
        {
            try
            {
                // With no request, the device name is null; it is logged as "default" but passed
                // to the service as null.
                var deviceName = request?.DeviceName;
                _logger.LogInformation("Starting controlled execution for script {ScriptId} on device {DeviceName}", id, deviceName ?? "default");
                
                // Single-step mode is on when request is null, so a bare call pauses between
                // steps.
                var singleStepMode = request?.SingleStepMode ?? true;
                // The shared traffic bus goes to the service together with the device and mode. A
                // false result becomes an exception below.
                var started = await _scriptService.StartControlledExecutionAsync(id, deviceName, _trafficBus, singleStepMode);
                if (!started)
                {
                    throw new InvalidOperationException("Failed to start script execution");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error starting controlled execution for script {ScriptId}", id);
                throw;
            }
        }

        /// <summary>
        /// Stop controlled script execution
        /// </summary>
        public async Task StopControlledExecution(int id)
        {
            try
            {
                _logger.LogInformation("Stopping controlled execution for script {ScriptId}", id);
                // The same bus instance that RunScript passed is given here. A false result is
                // thrown as a failure to stop.
                var stopped = await _scriptService.StopControlledExecutionAsync(id, _trafficBus);
                if (!stopped)
                {
                    throw new InvalidOperationException("Failed to stop script execution");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error stopping controlled execution for script {ScriptId}", id);
                throw;
            }
        }

        /// <summary>
        /// Get available scripts for adding as child scripts
        /// </summary>
        public async Task<List<ScriptDto>> GetAvailableChildScripts(int id)
        {
            try
            {
                var scripts = await _scriptService.GetAvailableChildScriptsAsync(id);
                // The service's enumerable is copied into a List; errors are logged and rethrown,
                // not replaced by an empty list as in GetAllScripts.
                return scripts.ToList();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting available child scripts for {ScriptId}", id);
                throw;
            }
        }

        /// <summary>
        /// Get script dependencies
        /// </summary>
        public async Task<ScriptDependencyInfo> GetScriptDependencies(int id)
        {
            try
            {
                // The dependency info object is returned unchanged from the service.
                return await _scriptService.GetScriptDependenciesAsync(id);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting dependencies for script {ScriptId}", id);
                throw;
            }
        }

        /// <summary>
        /// Check if script can be deleted
        /// </summary>
        public async Task<object> CanDeleteScript(int id)
        {
            // This is the same service check that DeleteScript runs before deleting. There is no
            // try/catch, and the answer plus a fixed message are wrapped in an anonymous object.
            var canDelete = await _scriptService.CanDeleteScriptAsync(id);
            
            return new {
                canDelete = canDelete,
                message = canDelete ? "Script can be deleted" : "Script cannot be deleted - it is referenced by other scripts"
            };
        }

        /// <summary>
        /// Continue paused script execution
        /// </summary>
        public async Task ContinueScriptExecution(int id)
        {
            try
            {
                _logger.LogInformation("Continuing script execution for {ScriptId}", id);
                
                // A false result from the service is treated as a failure and thrown as
                // InvalidOperationException.
                var continued = await _scriptService.ContinueScriptExecutionAsync(id);
                if (!continued)
                {
                    throw new InvalidOperationException("Failed to continue script execution");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error continuing script execution for {ScriptId}", id);
                throw;
            }
        }
    }
}

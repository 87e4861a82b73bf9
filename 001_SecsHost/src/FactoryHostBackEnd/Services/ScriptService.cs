/*
 * Stores SECS scripts and runs them against a SECS connection. A script is an ordered list of
 * message, delay and nested-script items. Methods that read or change the live script list take
 * _store.ScriptLock, and the ones that change it call Save, with shift and reorder helpers
 * adjusting item OrderPosition values. ExecuteScriptAsync runs items inline and returns a summary.
 * StartControlledExecutionAsync instead launches a background run that reports each step over the
 * traffic bus and, in single-step mode, pauses after each message until
 * ContinueScriptExecutionAsync is called. Both paths try to register a ScriptExecutionHandle in a
 * static dictionary keyed by script id, which is how Stop, Continue and HasActiveScriptExecution
 * find a run.
 */
using System.Collections.Concurrent;
using FactoryHostBackEnd.Database;
using FactoryHostBackEnd.Helpers;
using FactoryHostBackEnd.Interfaces;
using FactoryHostBackEnd.Models;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using FactoryHostBackEnd.Messaging;
using GarnoNex.SECSHost.Licensing;

namespace FactoryHostBackEnd.Services
{
    /// <summary>
    /// Execution state lives in static fields and is shared by every instance, so a run started
    /// through one instance can be stopped or continued through another one resolved later.
    /// </summary>
    public class ScriptService : IScriptService
    {
        /// <summary>
        /// Supplies the live script list, ScriptLock, the id counters and the message and template
        /// lookups; changes are made on ScriptsLive objects and written out with SaveScripts.
        /// </summary>
        private readonly JsonDataStore _store;
        private readonly ILogger<ScriptService> _logger;
        private readonly ISecService _secsService;
        private readonly IScriptsLicenseService _licenseService;
        private readonly ISecsTrafficBus _trafficBus;
        /// <summary>
        /// Number of ExecuteScriptAsync calls in progress, nested child runs included. It is
        /// changed with Interlocked and read with Volatile.Read, so HasActiveScriptExecution also
        /// counts runs whose handle could not be registered.
        /// </summary>
        private static int _directExecutionCount;
        /// <summary>
        /// Supplies a fallback transaction id for traffic lines when the reply text carries no tid=
        /// value.
        /// </summary>
        private static readonly Random _tidRandom = new Random();
        /// <summary>
        /// Holds at most one handle per script id. TryAdd makes a second registration for the same
        /// id fail, and ReleaseExecutionHandle removes an entry only if it still belongs to the
        /// finishing run.
        /// </summary>
        private static readonly ConcurrentDictionary<int, ScriptExecutionHandle> _runningExecutions = new ConcurrentDictionary<int, ScriptExecutionHandle>();

        /// <summary>
        /// The injected bus is used by StopScriptExecutionAsync and by ExecuteScriptAsync's
        /// template path; the controlled-execution methods take their own bus argument instead.
        /// </summary>
        public ScriptService(JsonDataStore store, ILogger<ScriptService> logger, ISecService secsService, IScriptsLicenseService licenseService, ISecsTrafficBus trafficBus)
        {
            _trafficBus = trafficBus;
            _store = store;
            _logger = logger;
            _secsService = secsService;
            _licenseService = licenseService;
        }

        /// <summary>
        /// Linear search by id that returns null when the id is absent. Callers hold ScriptLock,
        /// except for the not-found recheck in ExecuteScriptWithUpdatesAsync.
        /// </summary>
        private Script? FindScript(int id) => _store.ScriptsLive.FirstOrDefault(s => s.Id == id);

        /// <summary>All script items across all scripts.</summary>
        private IEnumerable<ScriptItem> AllItems() => _store.ScriptsLive.SelectMany(s => s.Items ?? new());

        /// <summary>
        /// Persists the whole script list. It is called while the lock is still held, right after
        /// each in-memory change, so the write includes that change before another locked method
        /// runs.
        /// </summary>
        private void Save() => _store.SaveScripts();

        /// <summary>Populate the navigation properties on items in a script. Caller must hold the lock.</summary>
        private void HydrateItems(Script script)
        {
            // Replaces script.Items with a sorted copy, so the stored script itself ends up in
            // OrderPosition order, not only the returned DTO; a null list becomes empty. Message,
            // Template and ChildScript are looked up again on every call.
            script.Items = (script.Items ?? new()).OrderBy(i => i.OrderPosition).ToList();
            foreach (var item in script.Items)
            {
                item.Message     = item.MessageId.HasValue ? _store.GetMessageById(item.MessageId.Value) : null;
                item.Template    = string.IsNullOrEmpty(item.TemplateName) ? null : _store.GetTemplateByName(item.TemplateName);
                item.ChildScript = item.ChildScriptId.HasValue ? FindScript(item.ChildScriptId.Value) : null;
            }
        }

        /// <summary>
        /// Returns null for an unknown id. Otherwise it hydrates the live script before mapping it,
        /// so the DTO carries the resolved messages, templates and child scripts. The body runs
        /// synchronously, so a logged exception is rethrown to the caller directly rather than
        /// through a faulted task.
        /// </summary>
        public Task<ScriptDto?> GetScriptByIdAsync(int id)
        {
            try
            {
                lock (_store.ScriptLock)
                {
                    var script = FindScript(id);
                    if (script == null) return Task.FromResult<ScriptDto?>(null);
                    HydrateItems(script);
                    return Task.FromResult<ScriptDto?>(script.ToDto());
                }
            }
            catch (Exception ex) { _logger.LogError(ex, "Error retrieving script with ID {ScriptId}", id); throw; }
        }

        public Task<IEnumerable<ScriptDto>> GetAllScriptsAsync()
        {
            try
            {
                lock (_store.ScriptLock)
                {
                    // Scripts are sorted by Name, and each is hydrated in place, which also
                    // reorders its stored Items list.
                    var scripts = _store.ScriptsLive.OrderBy(s => s.Name).ToList();
                    foreach (var s in scripts) HydrateItems(s);
                    return Task.FromResult(scripts.ToDto());
                }
            }
            catch (Exception ex) { _logger.LogError(ex, "Error retrieving all scripts"); throw; }
        }

        public Task<ScriptDto> CreateScriptAsync(CreateScriptDto createScriptDto)
        {
            try
            {
                lock (_store.ScriptLock)
                {
                    // The license check runs against the current script count before NextScriptId
                    // is called, so a rejected create neither draws an id nor adds anything.
                    ScriptsLicenseEnforcement.EnsureCanCreateScript(_licenseService, _store.ScriptsLive.Count);
                    var newScript = new Script
                    {
                        Id = _store.NextScriptId(),
                        Name = createScriptDto.Name,
                        Description = createScriptDto.Description,
                        CreatedAt = DateTime.UtcNow,
                        Items = new List<ScriptItem>()
                    };
                    _store.ScriptsLive.Add(newScript);
                    Save();
                    _logger.LogInformation("Created new script: {ScriptName} (ID: {ScriptId})", newScript.Name, newScript.Id);
                    return Task.FromResult(newScript.ToDto());
                }
            }
            catch (Exception ex) { _logger.LogError(ex, "Error creating script: {ScriptName}", createScriptDto.Name); throw; }
        }

        /// <summary>
        /// A null Name or Description in the DTO keeps the existing value, so neither can be
        /// cleared to null here. The lock is released before GetScriptByIdAsync takes it again to
        /// build the hydrated DTO; if the script is deleted in between, null is returned.
        /// </summary>
        public async Task<ScriptDto?> UpdateScriptAsync(int id, UpdateScriptDto updateScriptDto)
        {
            try
            {
                lock (_store.ScriptLock)
                {
                    var script = FindScript(id);
                    if (script == null) return null;
                    script.Name = updateScriptDto.Name ?? script.Name;
                    script.Description = updateScriptDto.Description ?? script.Description;
                    script.UpdatedAt = DateTime.UtcNow;
                    Save();
                    _logger.LogInformation("Updated script: {ScriptName} (ID: {ScriptId})", script.Name, script.Id);
                }
                return await GetScriptByIdAsync(id);
            }
            catch (Exception ex) { _logger.LogError(ex, "Error updating script with ID {ScriptId}", id); throw; }
        }

        /// <summary>
        /// Returns false for an unknown id. It throws InvalidOperationException when any item in
        /// any script, the script's own items included, names it as a child; the catch logs the
        /// throw and rethrows it.
        /// </summary>
        public Task<bool> DeleteScriptAsync(int id)
        {
            try
            {
                lock (_store.ScriptLock)
                {
                    var script = FindScript(id);
                    if (script == null) return Task.FromResult(false);

                    var isReferenced = AllItems().Any(si => si.ChildScriptId == id);
                    if (isReferenced)
                        throw new InvalidOperationException($"Cannot delete script '{script.Name}' because it is referenced by other scripts.");

                    _store.ScriptsLive.Remove(script);   // removes its items together with the script
                    Save();
                    _logger.LogInformation("Deleted script: {ScriptName} (ID: {ScriptId})", script.Name, script.Id);
                    return Task.FromResult(true);
                }
            }
            catch (Exception ex) { _logger.LogError(ex, "Error deleting script with ID {ScriptId}", id); throw; }
        }

        /// <summary>
        /// Throws ArgumentException for an unknown script. Item validation, then the license check
        /// for nested-script items, both run before anything is changed.
        /// </summary>
        public Task<ScriptItemDto> AddScriptItemAsync(int scriptId, CreateScriptItemDto createItemDto)
        {
            try
            {
                lock (_store.ScriptLock)
                {
                    var script = FindScript(scriptId);
                    if (script == null) throw new ArgumentException($"Script with ID {scriptId} not found.");
                    ValidateScriptItem(createItemDto);

                    ScriptsLicenseEnforcement.EnsureCanUseNestedScript(_licenseService, createItemDto.Type);

                    // Inserting at an occupied position pushes that item and every later one down
                    // by one. For example, with items at 1, 2 and 3, a new item at 2 moves the old
                    // items to 3 and 4. An unoccupied position, such as 10 in that list, is used
                    // as given with no shift, which leaves a gap.
                    var orderPosition = createItemDto.OrderPosition;
                    if (script.Items.FirstOrDefault(si => si.OrderPosition == orderPosition) != null)
                        ShiftItemsDown(script, orderPosition);

                    var newItem = new ScriptItem
                    {
                        Id = _store.NextScriptItemId(),
                        ScriptId = scriptId,
                        OrderPosition = orderPosition,
                        Type = createItemDto.Type,
                        MessageId = createItemDto.MessageId,
                        TemplateName = createItemDto.TemplateName,
                        ChildScriptId = createItemDto.ChildScriptId,
                        DelayMs = createItemDto.DelayMs
                    };
                    script.Items.Add(newItem);
                    Save();
                    _logger.LogInformation("Added item to script {ScriptId} at position {Position}", scriptId, orderPosition);

                    // Only the new item is hydrated, which is enough for the returned DTO to
                    // resolve its own message, template or child script.
                    HydrateSingle(newItem);
                    return Task.FromResult(newItem.ToDto());
                }
            }
            catch (Exception ex) { _logger.LogError(ex, "Error adding item to script {ScriptId}", scriptId); throw; }
        }

        public Task<ScriptItemDto?> UpdateScriptItemAsync(int scriptId, int itemId, UpdateScriptItemDto updateItemDto)
        {
            try
            {
                lock (_store.ScriptLock)
                {
                    var script = FindScript(scriptId);
                    var item = script?.Items.FirstOrDefault(si => si.Id == itemId);
                    if (script == null || item == null) return Task.FromResult<ScriptItemDto?>(null);

                    // Reordering runs first, from the item's current position, shifting the
                    // neighbours that lie between the old and new positions.
                    if (updateItemDto.OrderPosition.HasValue && updateItemDto.OrderPosition.Value != item.OrderPosition)
                        ReorderSingleItem(script, itemId, updateItemDto.OrderPosition.Value);

                    // A null DTO field means leave unchanged, so MessageId, ChildScriptId and
                    // DelayMs cannot be cleared here; TemplateName can be emptied with an empty
                    // string. Giving a TemplateName to an item that already has a MessageId
                    // therefore fails validation below.
                    if (updateItemDto.Type.HasValue) item.Type = updateItemDto.Type.Value;
                    if (updateItemDto.MessageId.HasValue) item.MessageId = updateItemDto.MessageId;
                    if (updateItemDto.TemplateName != null) item.TemplateName = updateItemDto.TemplateName;
                    if (updateItemDto.ChildScriptId.HasValue) item.ChildScriptId = updateItemDto.ChildScriptId;
                    if (updateItemDto.DelayMs.HasValue) item.DelayMs = updateItemDto.DelayMs;

                    // The license check uses the item's final type. Both it and ValidateScriptItem
                    // run after the fields are assigned, and Save is reached only when both pass.
                    var effectiveUpdateType = updateItemDto.Type.HasValue ? updateItemDto.Type.Value : item.Type;
                    ScriptsLicenseEnforcement.EnsureCanUseNestedScript(_licenseService, effectiveUpdateType);

                    ValidateScriptItem(item);
                    Save();
                    _logger.LogInformation("Updated script item {ItemId} in script {ScriptId}", itemId, scriptId);
                    HydrateSingle(item);
                    return Task.FromResult<ScriptItemDto?>(item.ToDto());
                }
            }
            catch (Exception ex) { _logger.LogError(ex, "Error updating script item {ItemId} in script {ScriptId}", itemId, scriptId); throw; }
        }

        public Task<bool> DeleteScriptItemAsync(int scriptId, int itemId)
        {
            try
            {
                lock (_store.ScriptLock)
                {
                    var script = FindScript(scriptId);
                    var item = script?.Items.FirstOrDefault(si => si.Id == itemId);
                    if (script == null || item == null) return Task.FromResult(false);

                    // The position is captured before removal so ShiftItemsUp can close the gap.
                    // For example, deleting position 2 from 1, 2, 3, 4 leaves 1, 2, 3.
                    var position = item.OrderPosition;
                    script.Items.Remove(item);
                    ShiftItemsUp(script, position);
                    Save();
                    _logger.LogInformation("Deleted script item {ItemId} from script {ScriptId}", itemId, scriptId);
                    return Task.FromResult(true);
                }
            }
            catch (Exception ex) { _logger.LogError(ex, "Error deleting script item {ItemId} from script {ScriptId}", itemId, scriptId); throw; }
        }

        public Task<bool> ReorderScriptItemsAsync(int scriptId, List<int> itemIds)
        {
            try
            {
                lock (_store.ScriptLock)
                {
                    var script = FindScript(scriptId);
                    if (script == null) return Task.FromResult(false);

                    // If any listed id is not in this script, the method throws before changing
                    // anything. Listed ids then get positions 1..n in list order: [7, 3] gives
                    // item 7 position 1 and item 3 position 2. Items left out keep their old
                    // positions, which may equal new ones, and an id listed twice ends with its
                    // later index.
                    var scriptItemIds = script.Items.Select(i => i.Id).ToHashSet();
                    if (!itemIds.All(id => scriptItemIds.Contains(id)))
                        throw new ArgumentException("One or more item IDs do not belong to this script.");

                    for (int i = 0; i < itemIds.Count; i++)
                        script.Items.First(si => si.Id == itemIds[i]).OrderPosition = i + 1;

                    Save();
                    _logger.LogInformation("Reordered items in script {ScriptId}", scriptId);
                    return Task.FromResult(true);
                }
            }
            catch (Exception ex) { _logger.LogError(ex, "Error reordering items in script {ScriptId}", scriptId); throw; }
        }

        /// <summary>
        /// Returns false only when the script does not exist. A cycle or an invalid item throws
        /// instead, and ExecuteScriptAsync relies on its own catch for those throws.
        /// </summary>
        public Task<bool> ValidateScriptAsync(int id)
        {
            try
            {
                lock (_store.ScriptLock)
                {
                    var script = FindScript(id);
                    if (script == null) return Task.FromResult(false);
                    // Cycle detection walks the whole embedded tree from this script, but the item
                    // validation below covers only this script's own items.
                    if (HasCircularReference(id, new HashSet<int>()))
                        throw new InvalidOperationException($"Script '{script.Name}' contains circular references.");
                    foreach (var item in script.Items) ValidateScriptItem(item);
                    _logger.LogInformation("Validated script: {ScriptName} (ID: {ScriptId})", script.Name, script.Id);
                    return Task.FromResult(true);
                }
            }
            catch (Exception ex) { _logger.LogError(ex, "Error validating script with ID {ScriptId}", id); throw; }
        }

        public async Task<ScriptExecutionSummary> ExecuteScriptAsync(int id, bool dryRun = false, string? connectionName = null)
        {
            // The counter goes up before anything can fail and comes down in the finally below, so
            // HasActiveScriptExecution sees this run for its whole length.
            Interlocked.Increment(ref _directExecutionCount);
            var handle = new ScriptExecutionHandle(singleStepMode: false);
            // If another run already holds this id, TryAdd fails and this run keeps an
            // unregistered handle. Stop and Continue cannot reach it, and the finally disposes it
            // instead of releasing an entry it does not own.
            var registered = _runningExecutions.TryAdd(id, handle);
            var cancellationToken = handle.Cancellation.Token;
            try
            {
            var summary = new ScriptExecutionSummary
            {
                ScriptId = id,
                StartTime = DateTime.UtcNow,
                Status = ScriptExecutionStatus.Running,
                ItemResults = new List<ScriptItemExecutionResult>()
            };
            try
            {
                List<ScriptItem> orderedItems;
                string scriptName;
                // Only the name and a sorted snapshot of the item list are taken under the lock.
                // Later additions, removals or reorders of the script do not change which items
                // this run executes.
                lock (_store.ScriptLock)
                {
                    var script = FindScript(id);
                    if (script == null)
                    {
                        summary.Status = ScriptExecutionStatus.Failed;
                        summary.ErrorMessage = $"Script with ID {id} not found.";
                        return summary;
                    }
                    scriptName = script.Name;
                    orderedItems = (script.Items ?? new()).OrderBy(i => i.OrderPosition).ToList();
                }
                summary.ScriptName = scriptName;
                summary.TotalItems = orderedItems.Count;

                // ValidateScriptAsync takes the lock again. A circular reference or an invalid
                // item makes it throw, and the catch below turns that into a Failed summary
                // carrying the exception message. A false result here means the script was deleted
                // after the snapshot.
                if (!await ValidateScriptAsync(id))
                {
                    summary.Status = ScriptExecutionStatus.Failed;
                    summary.ErrorMessage = "Script validation failed.";
                    return summary;
                }

                foreach (var item in orderedItems)
                {
                    // Cancellation is checked between items; Delay items also observe the token
                    // while they wait.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        summary.Status = ScriptExecutionStatus.Cancelled;
                        summary.ErrorMessage = $"Execution stopped before item {item.OrderPosition}";
                        break;
                    }
                    var itemResult = await ExecuteScriptItemAsync(item, dryRun, connectionName, cancellationToken);
                    summary.ItemResults.Add(itemResult);
                    if (itemResult.Status == ScriptItemExecutionStatus.Failed)
                    {
                        // A failure seen after cancellation was requested, such as a Delay
                        // interrupted by Stop, is reported as Cancelled rather than Failed.
                        summary.Status = cancellationToken.IsCancellationRequested ? ScriptExecutionStatus.Cancelled : ScriptExecutionStatus.Failed;
                        summary.ErrorMessage = $"Execution failed at item {item.OrderPosition}: {itemResult.ErrorMessage}";
                        break;
                    }
                    summary.CompletedItems++;
                }

                summary.EndTime = DateTime.UtcNow;
                summary.TotalDuration = summary.EndTime - summary.StartTime;
                // Status is still Running only if no break changed it, so an empty script
                // completes with zero items.
                if (summary.Status == ScriptExecutionStatus.Running) summary.Status = ScriptExecutionStatus.Completed;
                _logger.LogInformation("Executed script: {ScriptName} (ID: {ScriptId}) - Status: {Status}", scriptName, id, summary.Status);
                return summary;
            }
            catch (Exception ex)
            {
                summary.Status = ScriptExecutionStatus.Failed;
                summary.ErrorMessage = ex.Message;
                summary.EndTime = DateTime.UtcNow;
                summary.TotalDuration = summary.EndTime - summary.StartTime;
                _logger.LogError(ex, "Error executing script with ID {ScriptId}", id);
                return summary;
            }
            }
            finally
            {
                // ReleaseExecutionHandle confirms the entry still refers to this handle, because
                // StopControlledExecutionAsync may already have removed and disposed it.
                if (registered) ReleaseExecutionHandle(id, handle); else handle.Dispose();
                Interlocked.Decrement(ref _directExecutionCount);
            }
        }

        /// <summary>
        /// Goes through the controlled stop with the injected bus, so it also cancels a direct run
        /// registered under this id and broadcasts ScriptStopped.
        /// </summary>
        public async Task<bool> StopScriptExecutionAsync(int id)
        {
            _logger.LogInformation("Stop request for script execution: {ScriptId}", id);
            return await StopControlledExecutionAsync(id, _trafficBus);
        }

        /// <summary>True while any controlled or direct script execution is running.</summary>
        public bool HasActiveScriptExecution() =>
            !_runningExecutions.IsEmpty || Volatile.Read(ref _directExecutionCount) > 0;

        public Task<bool> StartControlledExecutionAsync(int id, string connectionName, ISecsTrafficBus trafficBus, bool singleStepMode = true)
        {
            try
            {
                var handle = new ScriptExecutionHandle(singleStepMode);
                // The handle is registered before the script is looked up, so concurrent starts
                // for one id race on TryAdd and at most one proceeds; the losing call disposes its
                // unused handle.
                if (!_runningExecutions.TryAdd(id, handle))
                {
                    handle.Dispose();
                    _logger.LogWarning("Script {ScriptId} is already running", id);
                    return Task.FromResult(false);
                }

                Script? script;
                // The lock covers only the lookup; the background task later reads Name from this
                // captured object.
                lock (_store.ScriptLock) script = FindScript(id);
                if (script == null)
                {
                    // The entry just added is removed again so the id is free for a later start.
                    if (_runningExecutions.TryRemove(id, out var removed)) removed.Dispose();
                    _logger.LogError("Script {ScriptId} not found", id);
                    return Task.FromResult(false);
                }

                // Fire-and-forget: true is returned as soon as the task is queued. From here
                // ExecuteScriptWithUpdatesAsync owns the handle and releases it in its finally,
                // and results reach callers only as traffic-bus events.
                _ = Task.Run(async () => { await ExecuteScriptWithUpdatesAsync(id, script.Name, connectionName, trafficBus, handle); });
                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error starting controlled execution for script {ScriptId}", id);
                return Task.FromResult(false);
            }
        }

        public async Task<bool> StopControlledExecutionAsync(int id, ISecsTrafficBus trafficBus)
        {
            try
            {
                // Removing the entry first means the running task's ReleaseExecutionHandle later
                // finds no matching entry and leaves the handle alone. Cancel trips the token that
                // the run's awaits and checks observe, and the step waiter is cancelled before
                // disposal. Returns false when nothing is registered for the id.
                if (_runningExecutions.TryRemove(id, out var handle))
                {
                    handle.Cancellation.Cancel();
                    handle.CancelStepWaiter();
                    handle.Dispose();
                    // ScriptStopped is sent to all clients with the script id.
                    await trafficBus.Clients.All.SendAsync("ScriptStopped", id);
                    _logger.LogInformation("Stopped controlled execution for script {ScriptId}", id);
                    return true;
                }
                _logger.LogWarning("No running execution found for script {ScriptId}", id);
                return false;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error stopping controlled execution for script {ScriptId}", id);
                return false;
            }
        }

        public Task<bool> ContinueScriptExecutionAsync(int id)
        {
            try
            {
                // Succeeds only when a run is registered for this id and TryContinue on its handle
                // returns true; in every other case it logs a warning and returns false.
                if (_runningExecutions.TryGetValue(id, out var handle) && handle.TryContinue())
                {
                    _logger.LogInformation("Script {ScriptId} continued from single-step pause", id);
                    return Task.FromResult(true);
                }
                _logger.LogWarning("No waiting execution found for script {ScriptId}", id);
                return Task.FromResult(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error continuing script execution for {ScriptId}", id);
                return Task.FromResult(false);
            }
        }

        private async Task ExecuteScriptWithUpdatesAsync(int scriptId, string scriptName, string connectionName, ISecsTrafficBus trafficBus, ScriptExecutionHandle handle)
        {
            var cancellationToken = handle.Cancellation.Token;
            try
            {
                _logger.LogInformation("Starting controlled execution for script: {ScriptName} (ID: {ScriptId})", scriptName, scriptId);
                // Every bus call passes the run's token. After Stop, these sends can throw
                // OperationCanceledException, which the catch below only logs, without sending
                // ScriptCompleted.
                await trafficBus.Clients.All.SendAsync("ScriptStarted", scriptId, scriptName, cancellationToken);

                // Validation comes before the item snapshot. A cycle or an invalid item throws
                // into the general catch, which sends ScriptCompleted with the exception message.
                if (!await ValidateScriptAsync(scriptId))
                {
                    await trafficBus.Clients.All.SendAsync("ScriptCompleted", scriptId, false, "Script validation failed", cancellationToken);
                    return;
                }

                List<ScriptItem> orderedItems;
                lock (_store.ScriptLock)
                {
                    var script = FindScript(scriptId);
                    // A script deleted after validation yields an empty list instead of a null
                    // dereference.
                    orderedItems = script == null
                        ? new List<ScriptItem>()
                        : (script.Items ?? new()).OrderBy(i => i.OrderPosition).ToList();
                }
                // An empty list combined with a missing script means the script vanished. An
                // existing script with no items skips the loop and is reported as a success.
                if (orderedItems.Count == 0 && FindScript(scriptId) == null)
                {
                    await trafficBus.Clients.All.SendAsync("ScriptCompleted", scriptId, false, "Script not found", cancellationToken);
                    return;
                }

                foreach (var item in orderedItems)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        _logger.LogInformation("Script execution cancelled for {ScriptId}", scriptId);
                        return;
                    }

                    // Steps run one at a time, and SingleStepMode is fixed when the handle is
                    // created.
                    var stepResult = await ExecuteScriptItemWithUpdatesAsync(item, scriptId, connectionName, trafficBus, cancellationToken, handle.SingleStepMode);
                    if (stepResult != null && stepResult.Status == ScriptItemExecutionStatus.Failed)
                    {
                        await trafficBus.Clients.All.SendAsync("ScriptCompleted", scriptId, false, stepResult.ErrorMessage ?? $"Execution failed at step {item.OrderPosition}", cancellationToken);
                        return;
                    }

                    // In single-step mode, check for invalid replies that should stop the script
                    if (handle.SingleStepMode && stepResult != null)
                    {
                        if (stepResult.ReplyStatus == ReplyValidationStatus.S9Error ||
                            stepResult.ReplyStatus == ReplyValidationStatus.Timeout ||
                            stepResult.ReplyStatus == ReplyValidationStatus.Invalid)
                        {
                            await trafficBus.Clients.All.SendAsync("ScriptCompleted", scriptId, false, 
                                $"Script stopped due to invalid reply at step {item.OrderPosition}: {stepResult.ErrorMessage}", cancellationToken);
                            return;
                        }
                    }

                    // In single-step mode, wait for explicit Continue after each outgoing message
                    if (handle.SingleStepMode && item.Type == ScriptItemType.Message && (item.MessageId.HasValue || !string.IsNullOrEmpty(item.TemplateName)))
                    {
                        // A new TaskCompletionSource is parked on the handle for
                        // ContinueScriptExecutionAsync to complete. The token registration turns a
                        // Stop into a cancelled wait, which ends the run quietly. Delay and Script
                        // items do not pause here; nested scripts pause per message inside
                        // ExecuteControlledChildScriptAsync.
                        var tcs = new TaskCompletionSource<bool>();
                        handle.SetStepWaiter(tcs);
                        await trafficBus.Clients.All.SendAsync("ScriptWaitingForUser", scriptId, item.OrderPosition, cancellationToken);
                        using var ctr = cancellationToken.Register(() => tcs.TrySetCanceled());
                        try { await tcs.Task; }
                        catch (OperationCanceledException) { _logger.LogInformation("Script {ScriptId} single-step wait cancelled", scriptId); return; }
                    }
                }

                // Reached only after every item has run; success is sent with a null message.
                await trafficBus.Clients.All.SendAsync("ScriptCompleted", scriptId, true, null, cancellationToken);
                _logger.LogInformation("Completed controlled execution for script: {ScriptName} (ID: {ScriptId})", scriptName, scriptId);
            }
            catch (OperationCanceledException)
            {
                _logger.LogInformation("Script execution was cancelled for {ScriptId}", scriptId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in controlled execution for script {ScriptId}", scriptId);
                await trafficBus.Clients.All.SendAsync("ScriptCompleted", scriptId, false, ex.Message, cancellationToken);
            }
            finally
            {
                // Runs on every exit path, cancellation included. The reference check inside keeps
                // it from removing a handle that a new start registered after a Stop.
                ReleaseExecutionHandle(scriptId, handle);
            }
        }

        /// <summary>
        /// Removes the dictionary entry only if it still points at this exact handle. For example,
        /// Stop removes run A's handle, a new Start registers B under the same id, and then A
        /// finishes: A's release sees B and leaves it untouched.
        /// </summary>
        private static void ReleaseExecutionHandle(int scriptId, ScriptExecutionHandle handle)
        {
            if (_runningExecutions.TryGetValue(scriptId, out var current) && ReferenceEquals(current, handle))
            {
                _runningExecutions.TryRemove(scriptId, out _);
                handle.Dispose();
            }
        }

        /// <summary>
        /// The checks run in a fixed order and the first match wins: empty text, then S9 markers,
        /// then any casing of timeout, then merely containing a capital S and a capital F. So 'S9F7
        /// ...' is S9Error even though it also has S and F, and 'Message sent successfully', which
        /// has neither capital letter, comes back Invalid.
        /// </summary>
        private ReplyValidationStatus ValidateReply(string? response, SECSMessage originalMessage)
        {
            // No response or empty response
            if (string.IsNullOrEmpty(response) || response == "No response received")
            {
                // Empty text counts as a Timeout only when the original message's ExpectsReply is
                // true; otherwise it is NoReplyExpected.
                if (originalMessage.ExpectsReply)
                {
                    return ReplyValidationStatus.Timeout;
                }
                return ReplyValidationStatus.NoReplyExpected;
            }

            // Check for S9F error responses (typically S9Fx where x is a function code)
            // S9F1 - Unrecognized Device ID
            // S9F5 - Unrecognized Function
            // S9F7 - Illegal Data
            // S9F9 - Transaction Timer Timeout
            if (response.Contains("S9F", StringComparison.OrdinalIgnoreCase) ||
                response.Contains("(9,", StringComparison.OrdinalIgnoreCase))
            {
                return ReplyValidationStatus.S9Error;
            }

            // Check for timeout indication
            if (response.Contains("timeout", StringComparison.OrdinalIgnoreCase) ||
                response.Contains("Timeout", StringComparison.OrdinalIgnoreCase))
            {
                return ReplyValidationStatus.Timeout;
            }

            // A response carrying a stream/function pattern is treated as a valid reply
            if (response.Contains("S") && response.Contains("F"))
            {
                return ReplyValidationStatus.Success;
            }

            // If response doesn't match any known patterns, it's invalid
            return ReplyValidationStatus.Invalid;
        }

        /// <summary>
        /// Creates a SECSMessage from a template by instantiating the template structure
        /// </summary>
        private SECSMessage CreateMessageFromTemplate(SECSMessageTemplate template)
        {
            // The name carries a UTC timestamp to the second, which sets repeated instantiations
            // of one template apart by time in the name.
            var message = new SECSMessage
            {
                Name = $"{template.Name}_Script_{DateTime.UtcNow:yyyyMMddHHmmss}",
                StreamNumber = template.StreamNumber,
                FunctionNumber = template.FunctionNumber,
                ExpectsReply = template.FunctionNumber % 2 == 1, // Odd functions typically expect replies
                Value = new List<SECSMessageBody>()
            };

            // A template with no body entries produces a message with an empty Value list.
            if (template.Value != null && template.Value.Count > 0)
            {
                // Find the root templates (ParentId = null)
                var rootTemplates = template.Value.Where(tb => tb.ParentId == null).OrderBy(tb => tb.OrderPosition).ToList();
                
                if (rootTemplates.Count == 0)
                {
                    // If no root found, use all items ordered by OrderPosition
                    rootTemplates = template.Value.OrderBy(tb => tb.OrderPosition).ToList();
                }

                // For "empty list means all" messages, send a single empty List as the body
                if (IsEmptyListMeansAllRequest(template.StreamNumber, template.FunctionNumber))
                {
                    // Prefer a List root, otherwise use the first root
                    var emptyListTemplate = rootTemplates.FirstOrDefault(r => r.DataType == GarnoNex.Secs.Values.SecsValueType.List) ?? rootTemplates.First();
                    // The chosen root keeps its Label and DataType but loses its children. For
                    // example, an S1F3 template whose List root holds three ids is sent as an
                    // empty List. If no root is a List, the first root is used, and its ListValue
                    // is still replaced with an empty list.
                    var emptyListRoot = ConvertTemplateBodyToMessageBody(emptyListTemplate);
                    // Clear any children so the list is sent empty
                    emptyListRoot.ListValue = new List<SECSMessageBody>();
                    emptyListRoot.OrderPosition = 0;
                    message.Value.Add(emptyListRoot);
                }
                else
                {
                    // With several roots and at least one List among them, every non-List root is
                    // skipped and all List roots are kept. A single root, or several roots with no
                    // List, are all converted. For example, roots [U4, List, ASCII] send only the
                    // List.
                    foreach (var rootTemplate in rootTemplates)
                    {
                        // If there are multiple templates at same level, prioritize the List type
                        if (rootTemplates.Count > 1 && rootTemplate.DataType != GarnoNex.Secs.Values.SecsValueType.List)
                        {
                            // Skip non-List types if there's a List type available
                            if (rootTemplates.Any(r => r.DataType == GarnoNex.Secs.Values.SecsValueType.List))
                                continue;
                        }
                        message.Value.Add(ConvertTemplateBodyToMessageBody(rootTemplate));
                    }
                }
            }

            // Save the message temporarily so it can be used by the service
            return _store.AddMessage(message);
        }

        /// <summary>
        /// Determines if a message type uses an empty List to mean "all" (e.g. S1F11, S1F3, S2F13)
        /// </summary>
        private static bool IsEmptyListMeansAllRequest(byte stream, byte function)
        {
            // Matches exact stream/function pairs only, so any other pair, including the replies
            // to these four, returns false.
            return (stream, function) switch
            {
                (1, 3) => true,   // SelectedEquipmentStatusRequest
                (1, 11) => true,  // StatusVariableNameListRequest
                (2, 13) => true,  // EquipmentConstantRequest
                (2, 29) => true,  // EquipmentConstantNameListRequest
                _ => false
            };
        }

        /// <summary>
        /// Converts a SECSMessageTemplateBody to a SECSMessageBody
        /// </summary>
        private SECSMessageBody ConvertTemplateBodyToMessageBody(SECSMessageTemplateBody templateBody)
        {
            // Only structure and default values are copied; a template supplies no data, so each
            // scalar goes out as zero or empty. A null label becomes an empty string.
            var messageBody = new SECSMessageBody
            {
                Label = templateBody.Label ?? string.Empty,
                DataType = templateBody.DataType,
                OrderPosition = templateBody.OrderPosition
            };

            // Set default values based on data type
            switch (templateBody.DataType)
            {
                case GarnoNex.Secs.Values.SecsValueType.ASCII:
                    messageBody.StringValue = string.Empty;
                    break;
                case GarnoNex.Secs.Values.SecsValueType.Boolean:
                    messageBody.IntValue = 0;
                    break;
                case GarnoNex.Secs.Values.SecsValueType.I1:
                case GarnoNex.Secs.Values.SecsValueType.I2:
                case GarnoNex.Secs.Values.SecsValueType.I4:
                case GarnoNex.Secs.Values.SecsValueType.I8:
                case GarnoNex.Secs.Values.SecsValueType.U1:
                case GarnoNex.Secs.Values.SecsValueType.U2:
                case GarnoNex.Secs.Values.SecsValueType.U4:
                case GarnoNex.Secs.Values.SecsValueType.U8:
                    messageBody.IntValue = 0;
                    messageBody.Int64Value = null;
                    messageBody.UInt64Value = null;
                    break;
                case GarnoNex.Secs.Values.SecsValueType.F4:
                case GarnoNex.Secs.Values.SecsValueType.F8:
                    messageBody.DoubleValue = 0.0;
                    break;
                case GarnoNex.Secs.Values.SecsValueType.B:
                    // Binary gets one zero byte rather than an empty array.
                    messageBody.BinaryValue = new byte[] { 0 };
                    break;
                case GarnoNex.Secs.Values.SecsValueType.List:
                    messageBody.ListValue = new List<SECSMessageBody>();
                    // Children are converted recursively in OrderPosition order, so nested Lists
                    // keep their shape. A DataType that this switch does not list leaves every
                    // value field unset.
                    if (templateBody.List != null)
                    {
                        foreach (var childTemplate in templateBody.List.OrderBy(tb => tb.OrderPosition))
                        {
                            messageBody.ListValue.Add(ConvertTemplateBodyToMessageBody(childTemplate));
                        }
                    }
                    break;
            }

            return messageBody;
        }

        /// <summary>
        /// Runs one item and reports it over the bus: ScriptItemStarted first, then
        /// ScriptItemCompleted on each return path. Both events use the item's own ScriptId, so
        /// steps of a nested script carry the child's id. ownerScriptId is used to find the owner's
        /// handle for nested scripts. OperationCanceledException is rethrown after it is reported;
        /// any other exception becomes a Failed result.
        /// </summary>
        private async Task<ScriptItemExecutionResult> ExecuteScriptItemWithUpdatesAsync(ScriptItem item, int ownerScriptId, string connectionName, ISecsTrafficBus trafficBus, CancellationToken cancellationToken, bool singleStepMode = true)
        {
            var result = new ScriptItemExecutionResult
            {
                ItemId = item.Id,
                OrderPosition = item.OrderPosition,
                Type = item.Type,
                StartTime = DateTime.UtcNow,
                Status = ScriptItemExecutionStatus.Running
            };

            // Send step started notification
            await trafficBus.Clients.All.SendAsync("ScriptItemStarted", item.ScriptId, item.Id, item.OrderPosition, cancellationToken);

            try
            {
                // A Message item with neither a MessageId nor a TemplateName falls through to the
                // final else and fails as incomplete.
                if (item.Type == ScriptItemType.Message && (item.MessageId.HasValue || !string.IsNullOrEmpty(item.TemplateName)))
                {
                    // A missing connection name falls back to the first connected device. The
                    // substitution is local to this call, so each message item repeats the lookup.
                    if (string.IsNullOrEmpty(connectionName))
                    {
                        var devices = _secsService.GetConnectedDevices();
                        if (devices.Any())
                        {
                            connectionName = devices.First();
                        }
                        else
                        {
                            result.Status = ScriptItemExecutionStatus.Failed;
                            result.ErrorMessage = "No SECS connection available";
                            result.ReplyStatus = ReplyValidationStatus.Invalid;
                            result.EndTime = DateTime.UtcNow;
                            result.Duration = result.EndTime - result.StartTime;
                            await EmitScriptItemCompletedAsync(trafficBus, item, result, cancellationToken);
                            await trafficBus.Clients.All.SendAsync("ScriptCompleted", item.ScriptId, false, "No SECS connection available", cancellationToken);
                            return result;
                        }
                    }

                    SECSMessage? message = null;
                    int? tempMessageId = null;
                    bool isTemplateMessage = false;

                    // If MessageId is set, use the stored message
                    if (item.MessageId.HasValue)
                    {
                        // MessageId wins when both are set, which matches the validation rule that
                        // forbids having both.
                        message = _store.GetMessageById(item.MessageId.Value);
                    }
                    // If TemplateName is set, instantiate the template as a live message
                    else if (!string.IsNullOrEmpty(item.TemplateName))
                    {
                        var template = _store.GetTemplateByName(item.TemplateName);
                        if (template != null)
                        {
                            // The template is stored as a real message so SendMessageAsync can
                            // address it by id; it is deleted again after the send.
                            message = CreateMessageFromTemplate(template);
                            tempMessageId = message.Id;
                            isTemplateMessage = true;
                        }
                        else
                        {
                            result.Status = ScriptItemExecutionStatus.Failed;
                            result.ErrorMessage = $"Template '{item.TemplateName}' not found";
                            result.ReplyStatus = ReplyValidationStatus.Invalid;
                            result.EndTime = DateTime.UtcNow;
                            result.Duration = result.EndTime - result.StartTime;
                            await EmitScriptItemCompletedAsync(trafficBus, item, result, cancellationToken);
                            return result;
                        }
                    }

                    if (message == null)
                    {
                        result.Status = ScriptItemExecutionStatus.Failed;
                        result.ErrorMessage = "Message not found";
                        result.ReplyStatus = ReplyValidationStatus.Invalid;
                        result.EndTime = DateTime.UtcNow;
                        result.Duration = result.EndTime - result.StartTime;
                        await EmitScriptItemCompletedAsync(trafficBus, item, result, cancellationToken);
                        return result;
                    }

                    // A template item has a null MessageId, so the temporary message's id is used.
                    // tempMessageId is always set on that path, because a missing template has
                    // already returned above.
                    int messageId = item.MessageId ?? tempMessageId!.Value;
                    // No token is passed to the send, so a Stop does not interrupt a send that is
                    // already in progress.
                    var secsResult = await _secsService.SendMessageAsync(connectionName, messageId, default);

                    string? extractedTid = null;
                    if (!string.IsNullOrEmpty(secsResult.Response))
                    {
                        // The transaction id is read from 'tid=<digits>' in the response text,
                        // ignoring case; 'S1F2 tid=42' gives 42. Without one, a random number from
                        // 1000000 to 9999998 is shown instead.
                        var match = System.Text.RegularExpressions.Regex.Match(secsResult.Response, @"tid=(\d+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        if (match.Success)
                        {
                            extractedTid = match.Groups[1].Value;
                        }
                    }
                    string currentTid = extractedTid ?? _tidRandom.Next(1000000, 9999999).ToString();

                    string templateIndicator = isTemplateMessage ? $"[Template: {item.TemplateName}]" : "";
                    // The Tx line is built from stream, function and name with a fixed '<LIST />'
                    // suffix, and the TID is appended after a '|' separator.
                    var tx_message = $"S{message.StreamNumber}F{message.FunctionNumber} ({message.Name}){templateIndicator} <LIST />";
                    await trafficBus.Clients.All.SendAsync("MessageSent", "Tx", $"{tx_message}|TID:{currentTid}", DateTime.Now.ToString("HH:mm:ss.fff"), cancellationToken);

                    if (secsResult.Success)
                    {
                        // ValidateReply runs on every successful send, but the branches below
                        // replace its result when the response is empty or the fixed 'Message sent
                        // successfully' text. That text would come back Invalid; here it becomes
                        // Success when a reply is expected, or NoReplyExpected when not.
                        result.ReplyStatus = ValidateReply(secsResult.Response, message);

                        if (!string.IsNullOrEmpty(secsResult.Response) && secsResult.Response != "Message sent successfully")
                        {
                            await trafficBus.Clients.All.SendAsync("MessageSent", "Rx", secsResult.Response, DateTime.Now.ToString("HH:mm:ss.fff"), cancellationToken);
                            if (result.ReplyStatus == ReplyValidationStatus.S9Error)
                            {
                                await trafficBus.Clients.All.SendAsync("MessageSent", "Error", $"S9 Error detected in reply: {secsResult.Response}", DateTime.Now.ToString("HH:mm:ss.fff"), cancellationToken);
                            }
                            else if (result.ReplyStatus == ReplyValidationStatus.Timeout)
                            {
                                await trafficBus.Clients.All.SendAsync("MessageSent", "Error", "Timeout: No reply received", DateTime.Now.ToString("HH:mm:ss.fff"), cancellationToken);
                            }
                        }
                        else if (message.ExpectsReply)
                        {
                            // With no real reply text, a placeholder reply using function + 1 is
                            // shown. For example, S1F3 shows 'S1F4 <LIST><ASC /></LIST>' with the
                            // same TID as the Tx line.
                            var defaultReply = $"S{message.StreamNumber}F{message.FunctionNumber + 1} <LIST><ASC /></LIST>";
                            await trafficBus.Clients.All.SendAsync("MessageSent", "Rx", $"{defaultReply}|TID:{currentTid}", DateTime.Now.ToString("HH:mm:ss.fff"), cancellationToken);
                            result.ReplyStatus = ReplyValidationStatus.Success;
                        }
                        else
                        {
                            result.ReplyStatus = ReplyValidationStatus.NoReplyExpected;
                        }

                        // Only Success and NoReplyExpected count as Completed. S9Error, Timeout
                        // and Invalid all make the step Failed, which ends the calling run.
                        result.Status = result.ReplyStatus == ReplyValidationStatus.Success ||
                                       result.ReplyStatus == ReplyValidationStatus.NoReplyExpected
                            ? ScriptItemExecutionStatus.Completed
                            : ScriptItemExecutionStatus.Failed;

                        if (result.Status == ScriptItemExecutionStatus.Failed)
                        {
                            result.ErrorMessage = $"Reply validation failed: {result.ReplyStatus}";
                        }
                    }
                    else
                    {
                        result.Status = ScriptItemExecutionStatus.Failed;
                        result.ErrorMessage = $"Failed to send message: {secsResult.ErrorMessage}";
                        result.ReplyStatus = ReplyValidationStatus.Invalid;
                        await trafficBus.Clients.All.SendAsync("ScriptCompleted", item.ScriptId, false, result.ErrorMessage, cancellationToken);
                    }

                    // Clean up temporary message if it was created from a template
                    if (isTemplateMessage && tempMessageId.HasValue)
                    {
                        try
                        {
                            // A failed deletion is only logged, so cleanup does not change the
                            // step's outcome.
                            _store.DeleteMessage(tempMessageId.Value);
                        }
                        catch (Exception ex)
                        {
                            _logger.LogWarning(ex, "Failed to clean up temporary message {MessageId}", tempMessageId.Value);
                        }
                    }
                }
                else if (item.Type == ScriptItemType.Delay && item.DelayMs.HasValue)
                {
                    await trafficBus.Clients.All.SendAsync("MessageSent", "Info", $"Waiting {item.DelayMs}ms...", DateTime.Now.ToString("HH:mm:ss.fff"), cancellationToken);
                    // The run's token cancels this wait; the resulting OperationCanceledException
                    // is reported by the catch below and then rethrown.
                    await Task.Delay(item.DelayMs.Value, cancellationToken);
                    await trafficBus.Clients.All.SendAsync("MessageSent", "Info", "Delay completed", DateTime.Now.ToString("HH:mm:ss.fff"), cancellationToken);
                    result.Status = ScriptItemExecutionStatus.Completed;
                    result.ReplyStatus = ReplyValidationStatus.NoReplyExpected;
                }
                else if (item.Type == ScriptItemType.Script && item.ChildScriptId.HasValue)
                {
                    var childName = item.ChildScript?.Name ?? $"Script {item.ChildScriptId}";
                    await trafficBus.Clients.All.SendAsync("MessageSent", "Info", $"Executing nested script '{childName}'...", DateTime.Now.ToString("HH:mm:ss.fff"), cancellationToken);
                    // The owner's handle is looked up by id so nested message steps pause on the
                    // same waiter that ContinueScriptExecutionAsync completes. If the owner is no
                    // longer registered, for example after a Stop, the child runs without pausing.
                    ScriptExecutionHandle? ownerHandle = _runningExecutions.TryGetValue(ownerScriptId, out var registeredHandle)
                        ? registeredHandle
                        : null;
                    var childFailure = await ExecuteControlledChildScriptAsync(item.ChildScriptId.Value, ownerScriptId, connectionName, trafficBus, cancellationToken, ownerHandle);
                    if (childFailure != null)
                    {
                        result.Status = ScriptItemExecutionStatus.Failed;
                        result.ErrorMessage = childFailure;
                    }
                    else
                    {
                        result.Status = ScriptItemExecutionStatus.Completed;
                        result.ReplyStatus = ReplyValidationStatus.NoReplyExpected;
                    }
                }
                else
                {
                    // Also covers a Delay item with no DelayMs and a Script item with no
                    // ChildScriptId.
                    result.Status = ScriptItemExecutionStatus.Failed;
                    result.ErrorMessage = $"Unsupported or incomplete script item type: {item.Type}";
                }

                result.EndTime = DateTime.UtcNow;
                result.Duration = result.EndTime - result.StartTime;

                await EmitScriptItemCompletedAsync(trafficBus, item, result, cancellationToken);
                return result;
            }
            catch (OperationCanceledException)
            {
                result.Status = ScriptItemExecutionStatus.Failed;
                result.ErrorMessage = "Operation cancelled";
                result.EndTime = DateTime.UtcNow;
                result.Duration = result.EndTime - result.StartTime;
                await EmitScriptItemCompletedAsync(trafficBus, item, result, cancellationToken);
                // Rethrown so the caller's loop ends. For a top-level step,
                // ExecuteScriptWithUpdatesAsync logs it as a cancellation and sends no
                // ScriptCompleted; for a nested step it passes up through the parent item first.
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error executing script item {ItemId}", item.Id);
                result.Status = ScriptItemExecutionStatus.Failed;
                result.ErrorMessage = ex.Message;
                result.EndTime = DateTime.UtcNow;
                result.Duration = result.EndTime - result.StartTime;
                await EmitScriptItemCompletedAsync(trafficBus, item, result, cancellationToken);
                await trafficBus.Clients.All.SendAsync("ScriptCompleted", item.ScriptId, false, $"Error executing item: {ex.Message}", cancellationToken);
                return result;
            }
        }

        /// <summary>
        /// Clients get a boolean that is true only for Completed, together with the error text,
        /// instead of the status value itself.
        /// </summary>
        private static async Task EmitScriptItemCompletedAsync(ISecsTrafficBus trafficBus, ScriptItem item, ScriptItemExecutionResult result, CancellationToken cancellationToken)
        {
            await trafficBus.Clients.All.SendAsync(
                "ScriptItemCompleted",
                item.ScriptId,
                item.Id,
                item.OrderPosition,
                result.Status == ScriptItemExecutionStatus.Completed,
                result.ErrorMessage,
                cancellationToken);
        }

        /// <summary>
        /// Runs a nested script on the owning script's live execution channel.
        /// Returns null on success or an error message on failure.
        /// Nested script single-step pauses are shared so the owner script can step through nested scripts.
        /// </summary>
        private async Task<string?> ExecuteControlledChildScriptAsync(int childScriptId, int ownerScriptId, string connectionName, ISecsTrafficBus trafficBus, CancellationToken cancellationToken, ScriptExecutionHandle? ownerHandle)
        {
            // Single-step mode follows the owner's handle; without a handle the child never
            // pauses.
            bool singleStepMode = ownerHandle?.SingleStepMode ?? false;

            List<ScriptItem> childItems;
            // The child is hydrated under the lock, which also sorts its stored items and resolves
            // child names for its own nested items. The snapshot keeps later edits from changing
            // which steps run.
            lock (_store.ScriptLock)
            {
                var child = FindScript(childScriptId);
                if (child == null)
                {
                    return $"Child script with ID {childScriptId} was not found.";
                }

                HydrateItems(child);
                childItems = (child.Items ?? new List<ScriptItem>()).OrderBy(i => i.OrderPosition).ToList();
            }

            foreach (var childItem in childItems)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return "Nested script execution was cancelled.";
                }

                // Each child step goes back through the item executor with the owner's id, so
                // grandchild scripts recurse along the same path and also find the owner's handle.
                // Cycles are not rechecked here; the owner's ValidateScriptAsync walked the whole
                // tree before the run began.
                var childResult = await ExecuteScriptItemWithUpdatesAsync(
                    childItem, ownerScriptId, connectionName, trafficBus, cancellationToken, singleStepMode);

                // The first failing step ends the child, and its error text becomes the parent
                // item's error.
                if (childResult == null || childResult.Status == ScriptItemExecutionStatus.Failed)
                {
                    return childResult?.ErrorMessage ?? $"Nested script failed at step {childItem.OrderPosition}.";
                }

                if (singleStepMode && (childResult.ReplyStatus == ReplyValidationStatus.S9Error ||
                                         childResult.ReplyStatus == ReplyValidationStatus.Timeout ||
                                         childResult.ReplyStatus == ReplyValidationStatus.Invalid))
                {
                    return $"Nested script stopped due to invalid reply at step {childItem.OrderPosition}: {childResult.ErrorMessage}";
                }

                // Reuse the owning script's single-step channel so nested messages pause/continue correctly
                if (singleStepMode && childItem.Type == ScriptItemType.Message &&
                    (childItem.MessageId.HasValue || !string.IsNullOrEmpty(childItem.TemplateName)))
                {
                    // ScriptWaitingForUser uses ownerScriptId, and the waiter sits on the owner's
                    // handle, so a Continue for the owner also resumes nested steps. The reported
                    // position is the child item's own OrderPosition.
                    var tcs = new TaskCompletionSource<bool>();
                    ownerHandle?.SetStepWaiter(tcs);
                    await trafficBus.Clients.All.SendAsync("ScriptWaitingForUser", ownerScriptId, childItem.OrderPosition, cancellationToken);
                    using var ctr = cancellationToken.Register(() => tcs.TrySetCanceled());
                    try
                    {
                        await tcs.Task;
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation during a pause comes back as an error string, so the parent
                        // item is marked Failed instead of rethrowing.
                        return "Nested script execution was cancelled.";
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// A candidate is kept when it is not the parent and a walk of its embedded tree, with the
        /// parent pre-marked as visited, neither reaches the parent nor loops. For parent 1, a
        /// script 2 that embeds 1 is excluded because the walk reaches 1, while a script 3 that
        /// embeds nothing is kept. A script with an internal cycle of its own is excluded too.
        /// </summary>
        public Task<IEnumerable<ScriptDto>> GetAvailableChildScriptsAsync(int parentScriptId)
        {
            try
            {
                lock (_store.ScriptLock)
                {
                    var availableScripts = _store.ScriptsLive.ToList();
                    var recursionFreeScripts = new List<Script>();

                    foreach (var script in availableScripts)
                    {
                        if (script.Id != parentScriptId)
                        {
                            var visited = new HashSet<int> { parentScriptId };
                            if (!HasCircularReference(script.Id, visited))
                            {
                                recursionFreeScripts.Add(script);
                            }
                        }
                    }

                    return Task.FromResult(recursionFreeScripts.ToDto());
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting available child scripts for parent {ParentScriptId}", parentScriptId);
                throw;
            }
        }

        public Task<ScriptDependencyInfo> GetScriptDependenciesAsync(int id)
        {
            try
            {
                lock (_store.ScriptLock)
                {
                    var script = FindScript(id);
                    if (script == null) throw new ArgumentException($"Script with ID {id} not found.");
                    HydrateItems(script);

                    var dependencyInfo = new ScriptDependencyInfo { ScriptId = id, ScriptName = script.Name };

                    // Who embeds this script
                    var embeddedIn = _store.ScriptsLive
                        .SelectMany(s => (s.Items ?? new()).Select(si => new { Script = s, Item = si }))
                        .Where(x => x.Item.ChildScriptId == id)
                        .ToList();

                    // Counts are per item, so a parent that embeds this script twice appears once
                    // with ReferenceCount 2.
                    dependencyInfo.ReferencedByScripts = embeddedIn
                        .GroupBy(x => new { x.Script.Id, x.Script.Name })
                        .Select(g => new ScriptReference { ScriptId = g.Key.Id, ScriptName = g.Key.Name, ReferenceCount = g.Count() })
                        .ToList();

                    // What this script embeds
                    dependencyInfo.ReferencesScripts = (script.Items ?? new())
                        .Where(i => i.ChildScriptId.HasValue)
                        .GroupBy(i => new { Id = i.ChildScriptId!.Value, Name = i.ChildScript?.Name ?? string.Empty })
                        .Select(g => new ScriptReference { ScriptId = g.Key.Id, ScriptName = g.Key.Name, ReferenceCount = g.Count() })
                        .ToList();

                    // Message references come only from MessageId, so template-based message items
                    // are not counted. Names come from the hydration above.
                    dependencyInfo.ReferencesMessages = (script.Items ?? new())
                        .Where(i => i.MessageId.HasValue)
                        .GroupBy(i => new { Id = i.MessageId!.Value, Name = i.Message?.Name ?? string.Empty })
                        .Select(g => new MessageReference { MessageId = g.Key.Id, MessageName = g.Key.Name, ReferenceCount = g.Count() })
                        .ToList();

                    // Reports whether a cycle can be reached from this script without throwing,
                    // unlike ValidateScriptAsync.
                    dependencyInfo.HasCircularReferences = HasCircularReference(id, new HashSet<int>());

                    return Task.FromResult(dependencyInfo);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting dependencies for script {ScriptId}", id);
                throw;
            }
        }

        /// <summary>
        /// Applies the same check as DeleteScriptAsync but answers without throwing; for an unknown
        /// id it returns true.
        /// </summary>
        public Task<bool> CanDeleteScriptAsync(int id)
        {
            try
            {
                lock (_store.ScriptLock)
                {
                    var isReferenced = AllItems().Any(si => si.ChildScriptId == id);
                    return Task.FromResult(!isReferenced);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error checking if script {ScriptId} can be deleted", id);
                throw;
            }
        }

        // ---- helpers ---------------------------------------------------------------

        /// <summary>Populate the navigation properties on a single item.</summary>
        private void HydrateSingle(ScriptItem item)
        {
            // Performs the same lookups as HydrateItems for one item, without reordering anything.
            item.Message     = item.MessageId.HasValue ? _store.GetMessageById(item.MessageId.Value) : null;
            item.Template    = string.IsNullOrEmpty(item.TemplateName) ? null : _store.GetTemplateByName(item.TemplateName);
            item.ChildScript = item.ChildScriptId.HasValue ? FindScript(item.ChildScriptId.Value) : null;
        }

        /// <summary>Validates a create-item DTO against the message/template/script lookups. Caller holds the lock.</summary>
        private void ValidateScriptItem(CreateScriptItemDto item)
        {
            // Types not listed here pass with no checks. Child scripts must exist in ScriptsLive,
            // which is why the caller holds the lock.
            switch (item.Type)
            {
                case ScriptItemType.Message:
                    if (!item.MessageId.HasValue && string.IsNullOrEmpty(item.TemplateName))
                        throw new ArgumentException("Either MessageId or TemplateName is required for Message items.");
                    if (item.MessageId.HasValue && !string.IsNullOrEmpty(item.TemplateName))
                        throw new ArgumentException("Message items cannot have both MessageId and TemplateName.");
                    if (item.MessageId.HasValue && !_store.MessageExists(item.MessageId.Value))
                        throw new ArgumentException($"Message with ID {item.MessageId} does not exist.");
                    if (!string.IsNullOrEmpty(item.TemplateName) && !_store.TemplateExists(item.TemplateName))
                        throw new ArgumentException($"Template with name '{item.TemplateName}' does not exist.");
                    break;
                case ScriptItemType.Script:
                    if (!item.ChildScriptId.HasValue) throw new ArgumentException("ChildScriptId is required for Script items.");
                    if (FindScript(item.ChildScriptId.Value) == null) throw new ArgumentException($"Script with ID {item.ChildScriptId} does not exist.");
                    break;
                case ScriptItemType.Delay:
                    // DelayMs must be at least 1: a value of 0 or less is rejected.
                    if (!item.DelayMs.HasValue || item.DelayMs <= 0) throw new ArgumentException("DelayMs must be positive for Delay items.");
                    break;
            }
        }

        /// <summary>
        /// Copies a stored item's fields into a create DTO so stored and new items follow the same
        /// rules; OrderPosition is not checked.
        /// </summary>
        private void ValidateScriptItem(ScriptItem item)
        {
            var createItemDto = new CreateScriptItemDto
            {
                Type = item.Type,
                MessageId = item.MessageId,
                TemplateName = item.TemplateName,
                ChildScriptId = item.ChildScriptId,
                DelayMs = item.DelayMs
            };

            ValidateScriptItem(createItemDto);
        }

        /// <summary>
        /// Depth-first walk over ChildScriptId links. Each branch gets its own copy of the visited
        /// set, so only scripts on the current path count as a cycle. For example, if 1 embeds 2
        /// and 3 and both embed 4, the paths 1-2-4 and 1-3-4 never revisit a script, so the shared
        /// child is not flagged; 4 embedding 1 would be. A missing script ends its branch as
        /// acyclic.
        /// </summary>
        private bool HasCircularReference(int scriptId, HashSet<int> visitedScripts)
        {
            if (visitedScripts.Contains(scriptId)) return true;
            visitedScripts.Add(scriptId);

            var script = FindScript(scriptId);
            if (script == null) return false;

            foreach (var childId in (script.Items ?? new List<ScriptItem>()).Where(si => si.ChildScriptId.HasValue)
                                                .Select(si => si.ChildScriptId!.Value).Distinct().ToList())
            {
                if (HasCircularReference(childId, new HashSet<int>(visitedScripts))) return true;
            }
            return false;
        }

        /// <summary>
        /// Makes room at fromPosition by moving every item at or after it down by one, so 2 and 3
        /// become 3 and 4; the caller adds the new item afterwards.
        /// </summary>
        private void ShiftItemsDown(Script script, int fromPosition)
        {
            foreach (var si in script.Items.Where(si => si.OrderPosition >= fromPosition))
                si.OrderPosition++;
        }

        /// <summary>
        /// Closes the gap left at fromPosition after a removal, so 3 and 4 become 2 and 3.
        /// </summary>
        private void ShiftItemsUp(Script script, int fromPosition)
        {
            foreach (var si in script.Items.Where(si => si.OrderPosition > fromPosition))
                si.OrderPosition--;
        }

        /// <summary>
        /// Moves one item and shifts the items between its old and new positions one step the other
        /// way. Moving 2 to 4 in 1..5 turns items 3 and 4 into 2 and 3; moving 4 to 2 turns items 2
        /// and 3 into 3 and 4. The strict bound on the old position keeps the moving item out of
        /// the shift. A target past the last position is used as given.
        /// </summary>
        private void ReorderSingleItem(Script script, int itemId, int newPosition)
        {
            var item = script.Items.FirstOrDefault(si => si.Id == itemId);
            if (item == null) return;

            var oldPosition = item.OrderPosition;
            if (newPosition > oldPosition)
            {
                foreach (var si in script.Items.Where(si => si.OrderPosition > oldPosition && si.OrderPosition <= newPosition))
                    si.OrderPosition--;
            }
            else if (newPosition < oldPosition)
            {
                foreach (var si in script.Items.Where(si => si.OrderPosition >= newPosition && si.OrderPosition < oldPosition))
                    si.OrderPosition++;
            }
            item.OrderPosition = newPosition;
        }

        /// <summary>
        /// Used by ExecuteScriptAsync. A dry run marks each item Completed without sending, waiting
        /// or recursing, so nested scripts are never visited. Exceptions, including a cancelled
        /// Delay, become a Failed result instead of propagating.
        /// </summary>
        private async Task<ScriptItemExecutionResult> ExecuteScriptItemAsync(ScriptItem item, bool dryRun, string? connectionName, CancellationToken cancellationToken)
        {
            var result = new ScriptItemExecutionResult
            {
                ItemId = item.Id,
                OrderPosition = item.OrderPosition,
                Type = item.Type,
                StartTime = DateTime.UtcNow,
                Status = ScriptItemExecutionStatus.Running
            };

            try
            {
                if (dryRun)
                {
                    result.Result = $"Dry run - would execute {item.Type}";
                    result.Status = ScriptItemExecutionStatus.Completed;
                }
                else
                {
                    switch (item.Type)
                    {
                        case ScriptItemType.Message:
                            // Template-only message items go to the traffic-bus executor with
                            // single-step off, so they also emit item events on the injected bus.
                            // An empty connection name there makes it pick the first connected
                            // device.
                            if (!item.MessageId.HasValue && !string.IsNullOrEmpty(item.TemplateName))
                                return await ExecuteScriptItemWithUpdatesAsync(item, item.ScriptId, connectionName ?? string.Empty, _trafficBus, cancellationToken, singleStepMode: false);
                            if (item.MessageId.HasValue)
                            {
                                if (string.IsNullOrEmpty(connectionName))
                                {
                                    var connectedDevices = _secsService.GetConnectedDevices();
                                    _logger.LogInformation("Checking for available connections. Found {Count} devices: [{Devices}]",
                                        connectedDevices.Count, string.Join(", ", connectedDevices));
                                    
                                    if (connectedDevices.Any())
                                    {
                                        connectionName = connectedDevices.First();
                                        _logger.LogInformation("No connection name provided, using first available connection: {ConnectionName}", connectionName);
                                    }
                                    else
                                    {
                                        result.Status = ScriptItemExecutionStatus.Failed;
                                        result.ErrorMessage = "No SECS connection available. Please connect to a device first.";
                                        _logger.LogError("Script execution failed: No SECS connections available");
                                        return result;
                                    }
                                }

                                _logger.LogInformation("Sending SECS message ID {MessageId} via connection {ConnectionName}",
                                    item.MessageId.Value, connectionName);
                                
                                // Sent with no cancellation token, so a Stop takes effect only
                                // after the send returns.
                                var secsResult = await _secsService.SendMessageAsync(connectionName, item.MessageId.Value, default);
                                
                                _logger.LogInformation("SECS message send result - Success: {Success}, Response: {Response}, Error: {Error}",
                                    secsResult.Success, secsResult.Response, secsResult.ErrorMessage);
                                
                                if (secsResult.Success)
                                {
                                    // ResponseTime may be null, in which case the time prints
                                    // empty, as in '(Time: ms)'.
                                    result.Result = $"Successfully sent SECS message ID {item.MessageId} via {connectionName}. " +
                                                   $"Response: {secsResult.Response} " +
                                                   $"(Time: {secsResult.ResponseTime?.TotalMilliseconds:F0}ms)";
                                    result.Status = ScriptItemExecutionStatus.Completed;
                                    _logger.LogInformation("Script item completed successfully: {Result}", result.Result);
                                }
                                else
                                {
                                    result.Status = ScriptItemExecutionStatus.Failed;
                                    result.ErrorMessage = $"Failed to send SECS message ID {item.MessageId} via {connectionName}: {secsResult.ErrorMessage}";
                                    _logger.LogError("Script item failed: {ErrorMessage}", result.ErrorMessage);
                                }
                            }
                            else
                            {
                                result.Status = ScriptItemExecutionStatus.Failed;
                                result.ErrorMessage = "MessageId is null";
                            }
                            break;

                        case ScriptItemType.Script:
                            if (item.ChildScriptId.HasValue)
                            {
                                _logger.LogInformation("Executing child script ID {ChildScriptId}", item.ChildScriptId.Value);
                                // The child runs as its own ExecuteScriptAsync call, with a handle
                                // under the child's id and a separate token. A stop for the parent
                                // id does not reach it, and the parent sees the cancellation only
                                // after the child returns. If the child id is already registered,
                                // the child runs unregistered.
                                var childResult = await ExecuteScriptAsync(item.ChildScriptId.Value, dryRun, connectionName);
                                if (childResult.Status == ScriptExecutionStatus.Completed)
                                {
                                    result.Result = $"Successfully executed child script ID {item.ChildScriptId}";
                                    result.Status = ScriptItemExecutionStatus.Completed;
                                }
                                else
                                {
                                    result.Status = ScriptItemExecutionStatus.Failed;
                                    result.ErrorMessage = $"Child script execution failed: {childResult.ErrorMessage}";
                                }
                            }
                            else
                            {
                                result.Status = ScriptItemExecutionStatus.Failed;
                                result.ErrorMessage = "ChildScriptId is null";
                            }
                            break;

                        case ScriptItemType.Delay:
                            if (item.DelayMs.HasValue && item.DelayMs.Value > 0)
                            {
                                _logger.LogInformation("Delaying execution for {DelayMs}ms", item.DelayMs.Value);
                                // Cancellation throws here and is caught below as Failed;
                                // ExecuteScriptAsync then reports the run as Cancelled because the
                                // token is set.
                                await Task.Delay(item.DelayMs.Value, cancellationToken);
                                result.Result = $"Delayed for {item.DelayMs}ms";
                                result.Status = ScriptItemExecutionStatus.Completed;
                            }
                            else
                            {
                                result.Status = ScriptItemExecutionStatus.Failed;
                                result.ErrorMessage = "Invalid or missing delay value";
                            }
                            break;

                        default:
                            result.Status = ScriptItemExecutionStatus.Failed;
                            result.ErrorMessage = $"Unknown script item type: {item.Type}";
                            break;
                    }
                }

                result.EndTime = DateTime.UtcNow;
                result.Duration = result.EndTime - result.StartTime;
                return result;
            }
            catch (Exception ex)
            {
                result.Status = ScriptItemExecutionStatus.Failed;
                result.ErrorMessage = ex.Message;
                result.EndTime = DateTime.UtcNow;
                result.Duration = result.EndTime - result.StartTime;
                _logger.LogError(ex, "Error executing script item {ItemId}", item.Id);
                return result;
            }
        }
    }
}

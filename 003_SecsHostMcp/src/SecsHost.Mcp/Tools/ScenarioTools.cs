/*
 * Exposes three MCP tools that list, run and stop scripts held by the IScriptService, each behind
 * the McpLicenseGate check. Every tool asks the gate first and returns its denial text unchanged
 * when there is one. Run and stop then look the script up by trimmed, case-insensitive name in the
 * full script list, and call the service with that script's id. Runs target the HostSession's
 * connection name. Results come back as indented camelCase JSON with null properties left out.
 */
using System.ComponentModel;
using System.Text.Json;
using FactoryHostBackEnd.Interfaces;
using GarnoNex.Secs;
using GarnoNex.Secs.Sml;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;
using SecsHost.Mcp.Session;
using SecsHost.Mcp.Licensing;

namespace SecsHost.Mcp.Tools;

[McpServerToolType]
public sealed class ScenarioTools
{
    /// <summary>
    /// Null properties are omitted, so a missing error message or duration drops out of the output
    /// instead of appearing as null.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
    };

    private readonly IScriptService _scripts;
    private readonly HostSession _session;
    private readonly McpLicenseGate _gate;

    public ScenarioTools(IScriptService scripts, HostSession session, McpLicenseGate gate)
    {
        _scripts = scripts ?? throw new ArgumentNullException(nameof(scripts));
        _session = session ?? throw new ArgumentNullException(nameof(session));
        _gate = gate ?? throw new ArgumentNullException(nameof(gate));
    }

    [McpServerTool(Name = "list_scripts")]
    [Description("List scripts known to the SecsHost script engine (name, id, item count). Licensed-tier.")]
    public async Task<string> ListScripts()
    {
        // A non-null string is the ready-made denial response, and nothing else runs when access
        // is refused.
        var deny = _gate.TryDeny();
        if (deny is not null)
            return deny;

        var scripts = await _scripts.GetAllScriptsAsync().ConfigureAwait(false);
        // Scripts with no item collection report an item count of zero.
        var list = scripts.Select(s => new
        {
            id = s.Id,
            name = s.Name,
            description = s.Description,
            itemCount = s.Items?.Count ?? 0
        }).ToList();

        return JsonSerializer.Serialize(new { success = true, count = list.Count, scripts = list }, JsonOptions);
    }

    [McpServerTool(Name = "run_script")]
    [Description(
        "Execute a SecsHost script by name on the current MCP HSMS connection. " +
        "Returns the execution summary (status, item results, errors). Licensed-tier.")]
    public async Task<string> RunScript([Description("Exact script name as stored in SecsHost.")] string name)
    {
        var deny = _gate.TryDeny();
        if (deny is not null)
            return deny;

        // Blank or whitespace-only names are rejected before the script list is fetched.
        if (string.IsNullOrWhiteSpace(name))
            return JsonSerializer.Serialize(new { success = false, error = "name is required" }, JsonOptions);

        var scripts = await _scripts.GetAllScriptsAsync().ConfigureAwait(false);
        // Matching ignores case and surrounding spaces in the request; if several scripts share a
        // name, the first one in the list wins.
        var script = scripts.FirstOrDefault(s =>
            string.Equals(s.Name, name.Trim(), StringComparison.OrdinalIgnoreCase));

        if (script is null)
        {
            // Lists every available name, so the caller can retry with a valid one.
            return JsonSerializer.Serialize(new
            {
                success = false,
                error = $"Script '{name}' not found.",
                available = scripts.Select(s => s.Name).ToList()
            }, JsonOptions);
        }

        // Runs for real rather than as a dry run, on the session's connection, and waits for the
        // execution summary.
        var summary = await _scripts.ExecuteScriptAsync(
            script.Id,
            dryRun: false,
            _session.ConnectionName).ConfigureAwait(false);

        // Item types and statuses are sent as enum names, not numbers.
        var itemResults = summary.ItemResults.Select(i => new
        {
            itemId = i.ItemId,
            orderPosition = i.OrderPosition,
            type = i.Type.ToString(),
            status = i.Status.ToString(),
            result = i.Result,
            errorMessage = i.ErrorMessage,
            durationMs = i.Duration?.TotalMilliseconds
        }).ToList();

        // Cancelled counts as success along with Completed; every other status reports false.
        return JsonSerializer.Serialize(new
        {
            success = summary.Status is ScriptExecutionStatus.Completed or ScriptExecutionStatus.Cancelled,
            scriptId = summary.ScriptId,
            scriptName = summary.ScriptName,
            status = summary.Status.ToString(),
            errorMessage = summary.ErrorMessage,
            totalItems = summary.TotalItems,
            completedItems = summary.CompletedItems,
            totalDurationMs = summary.TotalDuration?.TotalMilliseconds,
            items = itemResults
        }, JsonOptions);
    }

    [McpServerTool(Name = "stop_script")]
    [Description("Request stop of a running SecsHost script by name. Licensed-tier.")]
    public async Task<string> StopScript([Description("Exact script name as stored in SecsHost.")] string name)
    {
        var deny = _gate.TryDeny();
        if (deny is not null)
            return deny;

        if (string.IsNullOrWhiteSpace(name))
            return JsonSerializer.Serialize(new { success = false, error = "name is required" }, JsonOptions);

        var scripts = await _scripts.GetAllScriptsAsync().ConfigureAwait(false);
        var script = scripts.FirstOrDefault(s =>
            string.Equals(s.Name, name.Trim(), StringComparison.OrdinalIgnoreCase));

        if (script is null)
        {
            return JsonSerializer.Serialize(new
            {
                success = false,
                error = $"Script '{name}' not found."
            }, JsonOptions);
        }

        // The service's boolean is reported as both success and requested, and a false result
        // carries no further reason.
        var stopped = await _scripts.StopScriptExecutionAsync(script.Id).ConfigureAwait(false);

        return JsonSerializer.Serialize(new
        {
            success = stopped,
            scriptId = script.Id,
            scriptName = script.Name,
            requested = stopped
        }, JsonOptions);
    }
}

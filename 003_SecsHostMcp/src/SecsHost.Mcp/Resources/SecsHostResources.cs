/*
 * Exposes two MCP resources: a stored script looked up by name, and the decoded SECS trace buffer.
 * The script resource runs the license gate first and passes its JSON denial back unchanged; the
 * trace resource is not gated. Both return JSON text, including the not-found error.
 */
using System.ComponentModel;
using System.Text.Json;
using FactoryHostBackEnd.Interfaces;
using ModelContextProtocol.Server;
using SecsHost.Mcp.Licensing;
using SecsHost.Mcp.Session;

namespace SecsHost.Mcp.Resources;

[McpServerResourceType]
public sealed class SecsHostResources
{
    private readonly IScriptService _scripts;
    private readonly TraceBuffer _trace;
    private readonly McpLicenseGate _gate;

    public SecsHostResources(
        IScriptService scripts,
        TraceBuffer trace,
        McpLicenseGate gate)
    {
        _scripts = scripts ?? throw new ArgumentNullException(nameof(scripts));
        _trace = trace ?? throw new ArgumentNullException(nameof(trace));
        _gate = gate ?? throw new ArgumentNullException(nameof(gate));
    }

    [McpServerResource(
        UriTemplate = "secshost://scripts/{name}",
        Name = "script_body",
        MimeType = "application/json"
    )]
    [Description("Persisted SecsHost script document (items) by name. Licensed-tier.")]
    public async Task<string> GetScriptBody(string name)
    {
        // The gate runs before any script lookup, so a denied caller triggers no script-service
        // call.
        var deny = _gate.TryDeny();
        if (deny is not null)
            return deny;

        // The name match is case-insensitive over the full script list; with duplicate names the
        // first one returned wins. Its Id then loads the full document.
        var summary = (await _scripts.GetAllScriptsAsync().ConfigureAwait(false))
            .FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));

        if (summary is null)
            return JsonSerializer.Serialize(new { ok = false, error = $"Script '{name}' not found." });

        var script = await _scripts.GetScriptByIdAsync(summary.Id).ConfigureAwait(false);

        return JsonSerializer.Serialize(script, new JsonSerializerOptions { WriteIndented = true });
    }

    [McpServerResource(
        UriTemplate = "secshost://trace",
        Name = "trace",
        MimeType = "application/json"
    )]
    [Description("Decoded SECS traffic ring buffer (same data as get_trace). Free.")]
    public string GetTrace()
    {
        var entries = _trace.GetTrace();

        // The count comes from the same snapshot that is serialized, so count and entries always
        // agree.
        return JsonSerializer.Serialize(
            new { count = entries.Count, nextSequence = _trace.NextSequence, entries },
            new JsonSerializerOptions { WriteIndented = true, PropertyNamingPolicy = JsonNamingPolicy.CamelCase });
    }
}

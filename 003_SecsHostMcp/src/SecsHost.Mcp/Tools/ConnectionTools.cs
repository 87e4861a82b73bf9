/*
 * Exposes connect, disconnect and connection status as MCP tools, each returning an indented
 * camelCase JSON string that carries the session's status snapshot. Before connecting, Connect
 * asks the desktop host through DesktopHostLink to yield the link. It refuses when the host
 * declines for any reason other than "no-active-connection". An exception from the session's
 * Connect is returned as an error object instead of propagating to the MCP caller.
 */
using System.ComponentModel;
using System.Text.Json;
using ModelContextProtocol.Server;
using SecsHost.Mcp.Session;

namespace SecsHost.Mcp.Tools;

/// <summary>
/// Free MCP tools over <see cref="HostSession"/>: connect, disconnect and connection status.
/// </summary>
[McpServerToolType]
public sealed class ConnectionTools
{
    private readonly HostSession _session;
    private readonly DesktopHostLink _desktopHost;

    public ConnectionTools(HostSession session, DesktopHostLink desktopHost)
    {
        // A null session throws at construction, so the tool methods never check it again.
        _session = session ?? throw new ArgumentNullException(nameof(session));
        _desktopHost = desktopHost;
    }

    [McpServerTool(Name = "connect")]
    [Description("Connect to the equipment over HSMS and wait for SELECTED (T3 stays at its engine value). Returns the connection status. Free.")]
    public async Task<string> Connect(
        [Description("Equipment IP address, e.g. 127.0.0.1.")] string ip,
        [Description("HSMS port, 1–65535.")] int port,
        [Description("HSMS device (session) id.")] int deviceId,
        [Description("\"active\" (host connects) or \"passive\" (host listens).")] string mode = "active",
        [Description("Bound in ms for the post-connect S1F11 name probe only (not T3).")] int nameProbeTimeoutMs = HostSession.DefaultNameProbeTimeoutMs)
    {
        // Only one process may own the link: a running desktop host is asked to yield it first.
        var yield = await _desktopHost.RequestYieldAsync().ConfigureAwait(false);
        // A null answer (no desktop host running) fails the property pattern, so the connect goes
        // ahead. A refusal whose reason is "no-active-connection" is let through as well.
        if (yield is { Yielded: false } && yield.Reason != "no-active-connection")
        {
            return JsonSerializer.Serialize(new { success = false, error = $"The desktop host keeps the HSMS link ({yield.Reason}).", status = _session.SnapshotStatus() }, JsonOptions);
        }

        try
        {
            _session.Connect(ip, port, deviceId, mode, nameProbeTimeoutMs);
        }
        catch (Exception ex)
        {
            // The exception message becomes the error field, and the caller still gets the status
            // as it stands after the failed attempt.
            return JsonSerializer.Serialize(new { success = false, error = ex.Message, status = _session.SnapshotStatus() }, JsonOptions);
        }

        return JsonSerializer.Serialize(new { success = true, status = _session.SnapshotStatus() }, JsonOptions);
    }

    [McpServerTool(Name = "disconnect")]
    [Description("Disconnect (HSMS separate) the MCP connection. Free.")]
    public string Disconnect()
    {
        // The session's own boolean result is reported as success, together with the status after
        // the attempt.
        var ok = _session.Disconnect();
        return JsonSerializer.Serialize(new { success = ok, status = _session.SnapshotStatus() }, JsonOptions);
    }

    [McpServerTool(Name = "get_connection_status")]
    [Description("Return the MCP connection status: SELECTED or not, endpoint, device id, mode and HSMS timer settings. Free.")]
    public string GetConnectionStatus()
        => JsonSerializer.Serialize(_session.SnapshotStatus(), JsonOptions);

    /// <summary>
    /// CamelCase renames the snapshot's members, while the anonymous wrapper keys (success, error,
    /// status) are already lower-case.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };
}

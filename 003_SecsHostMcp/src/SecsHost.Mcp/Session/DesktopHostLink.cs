using SecsHost.ControlIpc;

namespace SecsHost.Mcp.Session;

/// <summary>
/// The MCP server's side of the HSMS link ownership pipe with the desktop host: reports
/// <see cref="HostSession"/>'s state whenever it changes, asks a running desktop host to yield
/// before a connect, and disconnects the session when the desktop host reclaims the link.
/// With no desktop host running, the MCP works alone.
/// </summary>
public sealed class DesktopHostLink : IDisposable
{
    private readonly HostSession _session;
    private readonly SecsHostControlPipeClient _pipe;

    public DesktopHostLink(HostSession session, string pipeName = ControlPipeEndpoint.DefaultPipeName)
    {
        _session = session;
        _pipe = new SecsHostControlPipeClient(ReleaseAsync, pipeName);
        _session.ConnectionStateChanged += (_, _) => _ = _pipe.ReportStatusAsync(_session.IsConnected,
            _session.Parameter is { } p ? $"{p.IPAddress}:{p.Port}" : null);
    }

    /// <summary>The desktop host's answer, or null when no desktop host is running.</summary>
    public Task<RequestYieldResultPayload?> RequestYieldAsync() => _pipe.RequestYieldAsync();

    private Task<bool> ReleaseAsync()
    {
        if (_session.IsConnected)
        {
            _session.Disconnect();
        }
        return Task.FromResult(!_session.IsConnected);
    }

    public void Dispose() => _pipe.Dispose();
}

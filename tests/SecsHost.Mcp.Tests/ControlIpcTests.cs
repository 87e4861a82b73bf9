// HSMS link ownership over the control pipe: the desktop host's server and the MCP's side
// (DesktopHostLink, the connect tool) in one process, on a pipe name of the test's own.
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using FactoryHostBackEnd.Interfaces;
using GarnoNex.SECSHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using SecsEquipmentStub;
using SecsHost.ControlIpc;
using SecsHost.Mcp.Session;
using SecsHost.Mcp.Tools;

namespace SecsHost.Mcp.Tests;

public sealed class ControlIpcTests : IDisposable
{
    /// <summary>
    /// A pipe name that is new for each test instance, so no other test's server answers on it.
    /// </summary>
    private readonly string _pipeName = "secshost-test-" + Guid.NewGuid().ToString("N");
    private readonly EquipmentStub _equipment = new();
    private readonly int _port;
    private readonly HostSession _session;
    private readonly string _dataHome = Directory.CreateTempSubdirectory("secshost-ipc-").FullName;

    public ControlIpcTests()
    {
        // Binds port 0 to learn a free loopback port, then releases it so the equipment stub can
        // listen there.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        _port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _equipment.Start(_port);
        // A read-only store in a temporary data directory: a user's store is never touched.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
        var backEnd = Bootstrap.BuildServiceProvider(sharedStoreReadOnly: true);
        _session = new HostSession(backEnd.GetRequiredService<ISecService>(), NullLogger<HostSession>.Instance);
    }

    public void Dispose()
    {
        // The session is disconnected before the stub stops, and the temporary data directory is
        // then deleted with everything in it.
        _session.Disconnect();
        _equipment.Dispose();
        Directory.Delete(_dataHome, recursive: true);
    }

    private async Task<JsonElement> ConnectTool(DesktopHostLink link)
        => JsonDocument.Parse(await new ConnectionTools(_session, link).Connect("127.0.0.1", _port, 0)).RootElement;

    [Fact]
    public async Task Desktop_host_answers_yield_sees_the_status_and_reclaims_the_link()
    {
        var answer = new RequestYieldResultPayload { Ok = true, Yielded = false, Reason = "user-declined" };
        int yieldRequests = 0;
        // The yield handler reads the captured answer variable on each call, so reassigning answer
        // below changes what the next connect attempt is told. The handler also counts the
        // requests.
        using var server = new SecsHostControlPipeServer(
            _ => Task.FromResult(new ControlStatusPayload()),
            _ => { yieldRequests++; return Task.FromResult(answer); },
            _pipeName);
        server.Start();
        using var link = new DesktopHostLink(_session, _pipeName);

        // The desktop host declines the yield, so the connect tool reports failure with the host's
        // reason and the session stays unconnected.
        var refused = await ConnectTool(link);
        Assert.False(refused.GetProperty("success").GetBoolean());
        Assert.Contains("user-declined", refused.GetProperty("error").GetString());
        Assert.False(_session.IsConnected);

        answer = new RequestYieldResultPayload { Ok = true, Yielded = true, ConnectionName = "EQ" };
        Assert.True((await ConnectTool(link)).GetProperty("success").GetBoolean());
        // Each connect attempt asked for a yield: one was declined and one was granted.
        Assert.Equal(2, yieldRequests);
        // The MCP's status reaches the server asynchronously over the pipe, so the test polls for
        // up to 5 s.
        SpinWait.SpinUntil(() => server.LastMcpStatus.IsSelected, 5000);
        Assert.Equal((true, $"127.0.0.1:{_port}"), server.LastMcpStatus);
        Assert.True(server.IsClientConnected);

        // The reclaim push is answered with "released" and leaves the session disconnected, and
        // the status change then follows over the pipe.
        Assert.Equal("released", await server.PushReclaimRequestedAsync("user-reclaim", CancellationToken.None));
        Assert.False(_session.IsConnected);
        SpinWait.SpinUntil(() => !server.LastMcpStatus.IsSelected, 5000);
        Assert.False(server.LastMcpStatus.IsSelected);
    }
}

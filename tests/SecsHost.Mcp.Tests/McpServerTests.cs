// Drives the MCP server as an MCP client does: its own process (Program.cs) over stdio, on the
// real back end, against the equipment stand-in on 127.0.0.1; each test has a temporary data folder.
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using GarnoNex.SECSHost.Helpers;
using GarnoNex.SECSHost.Licensing;
using ModelContextProtocol.Client;
using ModelContextProtocol.Protocol;
using SecsEquipmentStub;

namespace SecsHost.Mcp.Tests;

public sealed class McpServerTests : IAsyncLifetime
{
    private const string Sample = SampleScriptSeed.SampleScriptName;
    private readonly EquipmentStub _equipment = new();
    private readonly string _dataHome = Directory.CreateTempSubdirectory("secshost-mcp-").FullName;
    private int _port;
    private McpClient _client = null!;

    public async Task InitializeAsync()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        _port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _equipment.Start(_port);
        _client = await StartServerAsync(_dataHome);
    }

    public async Task DisposeAsync()
    {
        await _client.DisposeAsync();
        _equipment.Dispose();
        Directory.Delete(_dataHome, recursive: true);
    }

    [Fact]
    public async Task ToolsListNamesEveryTool()
    {
        var names = (await _client.ListToolsAsync()).Select(t => t.Name).Order();
        Assert.Equal(new[] { "configure_event_reports", "connect", "disconnect", "enable_alarms", "establish_communications",
            "get_connection_status", "get_license_status", "get_trace", "install_mcp_license", "list_scripts", "run_compliance_probe",
            "run_script", "send_remote_command", "send_secs_message", "stop_script" }, names);
    }

    [Fact]
    public async Task ConnectStatusDisconnect()
    {
        // Port 0 has no equipment to reach, so this connect fails; the tool reports that as
        // success false in its JSON rather than failing the call.
        Assert.False((await Call("connect", new() { ["ip"] = "127.0.0.1", ["port"] = 0, ["deviceId"] = 0 })).GetProperty("success").GetBoolean());
        Assert.True((await Connect()).GetProperty("success").GetBoolean());
        Assert.Equal("Selected", (await Call("get_connection_status")).GetProperty("selectedState").GetString());
        Assert.True((await Call("disconnect")).GetProperty("success").GetBoolean());
        Assert.False((await Call("get_connection_status")).GetProperty("isConnected").GetBoolean());
    }

    [Fact]
    public async Task SendSecsMessageAnswersTheReplyOrTheParseError()
    {
        await Connect();
        // "S1F1 W." asks for a reply; the reply SML names the stub's model in an A item.
        Assert.Contains("<A \"STUB-EQ\">", (await Call("send_secs_message", new() { ["sml"] = "S1F1 W." })).GetProperty("replySml").GetString());
        // The list opened by "<L" is never closed and the text is nine characters long; the error
        // text is expected to cite position 9.
        var bad = await Call("send_secs_message", new() { ["sml"] = "S1F1 W <L" });
        Assert.False(bad.GetProperty("success").GetBoolean());
        Assert.Contains("position 9", bad.GetProperty("error").GetString());
    }

    [Fact]
    public async Task TraceToolAndResourceShowTheTraffic()
    {
        await Connect();
        await Call("send_secs_message", new() { ["sml"] = "S1F1 W." });
        // Because the comparison covers the whole sequence, this server's trace must hold exactly
        // this request and its reply, in that order.
        var entries = (await Call("get_trace")).GetProperty("entries").EnumerateArray();
        Assert.Equal(new[] { "Tx S1F1", "Rx S1F2" }, entries.Select(e => $"{e.GetProperty("direction")} {e.GetProperty("sxFy")}"));
        var resource = await _client.ReadResourceAsync("secshost://trace");
        Assert.Contains("S1F2", ((TextResourceContents)resource.Contents[0]).Text);
    }

    [Fact]
    public async Task LicenceIsOnTrialAndAnInvalidFileIsRefused()
    {
        // A fresh data folder holds no licence, so the MCP licence reads as Trial.
        Assert.Equal("Trial", (await Call("get_license_status")).GetProperty("mcp").GetProperty("mode").GetString());
        var file = Path.Combine(_dataHome, "forged.clic");
        File.WriteAllText(file, "not a licence");
        // Installing a file that is not a licence fails, and the mode it reports stays Trial.
        var install = await Call("install_mcp_license", new() { ["path"] = file });
        Assert.False(install.GetProperty("success").GetBoolean());
        Assert.Equal("Trial", install.GetProperty("mode").GetString());
    }

    [Fact]
    public async Task ExpiredTrialDeniesLicensedToolsOnly()
    {
        // The folder sits inside _dataHome, so DisposeAsync removes it together with the rest.
        var home = Path.Combine(_dataHome, "expired");
        // The trial record is tied to this machine's security ID; the test assumes the machine has
        // one.
        var id = MachineIdentity.GetPreferredSecurityId()!;
        // First run 31 days ago and last seen a day ago: past the 30-day trial, yet with the
        // last-seen time still in the past.
        DateTime first = DateTime.UtcNow.AddDays(-31), last = DateTime.UtcNow.AddDays(-1);
        Directory.CreateDirectory(Path.Combine(home, "GarnoNex", "SECSHost"));
        // The integrity value is computed by the service itself, so the record's only fault is its
        // age.
        File.WriteAllText(Path.Combine(home, "GarnoNex", "SECSHost", "mcp-trial.json"), JsonSerializer.Serialize(new
        {
            securityId = id, firstRunUtc = first, lastSeenUtc = last,
            integrity = McpLicenseService.ComputeTrialIntegrity(id, first, last)
        }));
        // A second server on the expired folder; await using ends it when the test ends, while
        // _client keeps running on its own folder.
        await using var client = await StartServerAsync(home);
        Assert.Contains("ended after 30 days", (await Call("get_license_status", client: client)).GetProperty("mcp").GetProperty("detail").GetString());
        // Licensed tools answer with mode Expired instead of doing their work.
        Assert.Equal("Expired", (await Call("list_scripts", client: client)).GetProperty("mode").GetString());
        Assert.Equal("Expired", (await Call("run_compliance_probe", new() { ["area"] = "comms" }, client)).GetProperty("mode").GetString());
        // send_secs_message is not licence-gated: it still runs and reports NotSelected, because
        // this second server never connected.
        Assert.Equal("NotSelected", (await Call("send_secs_message", new() { ["sml"] = "S1F1 W." }, client)).GetProperty("connectionState").GetString());
    }

    [Fact]
    public async Task ScriptsListRunStopAndResource()
    {
        await Connect();
        Assert.Equal(Sample, (await Call("list_scripts")).GetProperty("scripts")[0].GetProperty("name").GetString());
        // The first run is awaited and completes.
        Assert.Equal("Completed", (await Call("run_script", new() { ["name"] = Sample })).GetProperty("status").GetString());
        // The second run is not awaited; the test relies on the sample still running 700 ms later,
        // so the stop cancels it mid-run.
        var run = Call("run_script", new() { ["name"] = Sample });
        await Task.Delay(700);
        Assert.True((await Call("stop_script", new() { ["name"] = Sample })).GetProperty("success").GetBoolean());
        Assert.Equal("Cancelled", (await run).GetProperty("status").GetString());
        // The script name is escaped because it becomes a URI path segment.
        var body = await _client.ReadResourceAsync($"secshost://scripts/{Uri.EscapeDataString(Sample)}");
        Assert.Contains("S1F13", ((TextResourceContents)body.Contents[0]).Text);
    }

    [Fact]
    public async Task GemToolsDriveTheEquipment()
    {
        await Connect();
        // COMMACK 0 is the SEMI E30 "accepted" answer to S1F13.
        Assert.Equal(0, (await Call("establish_communications")).GetProperty("commAck").GetInt32());
        // Defines report 7 over VIDs 1 and 2, links it to CEID 2001, and enables CEID 2001: three
        // steps, each expected to return ack 0.
        var plan = """{"dataId":0,"reports":[{"rptid":7,"vids":[1,2]}],"links":[{"ceid":2001,"rptids":[7]}],"enableCeids":[2001]}""";
        var steps = (await Call("configure_event_reports", new() { ["plan"] = plan })).GetProperty("steps").EnumerateArray();
        Assert.Equal(new[] { 0, 0, 0 }, steps.Select(s => s.GetProperty("ackCode").GetInt32()));
        // Report 7 is already defined: the equipment refuses (DRACK 3) and the tool reports no success.
        Assert.False((await Call("configure_event_reports", new() { ["plan"] = plan })).GetProperty("success").GetBoolean());
        // Called with no arguments, the tool reports which form of request it used.
        Assert.Equal("wildcard-alid-empty", (await Call("enable_alarms")).GetProperty("mode").GetString());
        // The remote command's parameters go in as a JSON object string; HCACK 0 means the command
        // was accepted.
        var command = await Call("send_remote_command", new() { ["rcmd"] = "START", ["parameters"] = """{"PPID":"A"}""" });
        Assert.Equal(0, command.GetProperty("hcack").GetInt32());
    }

    [Fact]
    public async Task ComplianceProbesPassForCommsEventsAndAlarms()
    {
        await Connect();
        foreach (var area in new[] { "comms", "events", "alarms" })
        {
            // The area is passed as the failure message, so a failing probe names its area.
            Assert.True((await Call("run_compliance_probe", new() { ["area"] = area })).GetProperty("ok").GetBoolean(), area);
        }
    }

    private Task<JsonElement> Connect() => Call("connect", new() { ["ip"] = "127.0.0.1", ["port"] = _port, ["deviceId"] = 0 });

    /// <summary>
    /// Every tool returns JSON in its first text block; the optional client lets a test call a
    /// second server, such as the one on the expired trial folder.
    /// </summary>
    private async Task<JsonElement> Call(string tool, Dictionary<string, object?>? args = null, McpClient? client = null)
    {
        var result = await (client ?? _client).CallToolAsync(tool, args);
        return JsonDocument.Parse(((TextContentBlock)result.Content[0]).Text).RootElement;
    }

    /// <summary>
    /// Each call starts a new server process from the DLL in the test output folder, with
    /// XDG_DATA_HOME pointing at the given folder.
    /// </summary>
    private static Task<McpClient> StartServerAsync(string dataHome) => McpClient.CreateAsync(new StdioClientTransport(new()
    {
        Command = "dotnet",
        Arguments = [Path.Combine(AppContext.BaseDirectory, "SecsHost.Mcp.dll")],
        EnvironmentVariables = new Dictionary<string, string?> { ["XDG_DATA_HOME"] = dataHome }
    }));
}

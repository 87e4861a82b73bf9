/*
 * Runs MetaControllerClient against an in-process MetaControllerStubServer and checks the agent
 * record the server ends up holding; HttpClients hands out a new HttpClient for every name. The
 * call order matters: the success reported before RegisterAsync is refused and not counted, so the
 * later success and failure each give a count of 1.
 */
using MetaControllerStub;
using Microsoft.Extensions.Logging.Abstractions;
using SyleRen.Core.Services;

public class MetaControllerClientTests
{
    private sealed class HttpClients : IHttpClientFactory
    {
        public HttpClient CreateClient(string name) => new();
    }

    [Fact]
    public async Task ClientRegistersAndReportsToTheMetaController()
    {
        using var server = new MetaControllerStubServer();
        var client = new MetaControllerClient(NullLogger<MetaControllerClient>.Instance, new HttpClients(), new MetaControllerAgentConfig
        {
            AgentId = "alarm-agent",
            DisplayName = "Alarm Agent",
            SupportedIntents = ["EquipmentAlarm", "maintenance"],
            MetaControllerUrl = server.BaseUrl
        });

        await client.RecordSuccessAsync(10); // not registered yet: the server refuses, the client carries on
        await client.RegisterAsync();
        await client.ReportHealthAsync(false);
        await client.RecordSuccessAsync(40);
        await client.RecordFailureAsync(60);
        await client.SetProcessingAsync(true);

        var agent = server.Agents["alarm-agent"];
        Assert.Equal(("Alarm Agent", Environment.ProcessId), (agent.DisplayName, agent.ProcessId!.Value));
        Assert.Equal([1, 2], agent.SupportedIntents);
        // The server keeps the last health report, false, and the last processing flag, true.
        Assert.Equal((false, true, 1, 1), (agent.IsHealthy, agent.IsProcessing, agent.SuccessCount, agent.FailureCount));
    }
}

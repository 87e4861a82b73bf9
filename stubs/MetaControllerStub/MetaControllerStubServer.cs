// STAND-IN: the SyleRen Meta Controller server can't be had here. This is a small HTTP
// server on 127.0.0.1 that answers the endpoints SyleRen.Core's MetaControllerClient calls
// (agent registration, health, request metrics, processing state, process id), keeping
// per-agent state computed from what it is sent.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MetaControllerStub;

/// <summary>What the stand-in knows about one registered agent.</summary>
public sealed class AgentRecord
{
    public string AgentId { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public List<int> SupportedIntents { get; set; } = new();
    public bool IsHealthy { get; set; }
    public bool IsProcessing { get; set; }
    public int? ProcessId { get; set; }
    public int SuccessCount { get; set; }
    public int FailureCount { get; set; }
}

/// <summary>The stand-in server; port 0 picks a free port.</summary>
public sealed class MetaControllerStubServer : IDisposable
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private readonly HttpListener _listener = new();
    private readonly ConcurrentDictionary<string, AgentRecord> _agents = new(StringComparer.OrdinalIgnoreCase);

    public string BaseUrl { get; }
    public IReadOnlyDictionary<string, AgentRecord> Agents => _agents;

    public MetaControllerStubServer(int port = 0)
    {
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        BaseUrl = $"http://127.0.0.1:{port}";
        _listener.Prefixes.Add(BaseUrl + "/");
        _listener.Start();
        _ = Task.Run(AcceptLoopAsync);
    }

    private async Task AcceptLoopAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; } // listener stopped
            _ = Task.Run(() => Handle(context));
        }
    }

    private void Handle(HttpListenerContext context)
    {
        var (status, reply) = (400, (object?)new { error = "bad request" });
        try
        {
            var path = context.Request.Url!.AbsolutePath.Trim('/').Split('/');
            var body = context.Request.HasEntityBody
                ? JsonNode.Parse(context.Request.InputStream) as JsonObject
                : null;
            (status, reply) = (context.Request.HttpMethod, path) switch
            {
                ("POST", ["api", "routing", "agents", "register"]) => Register(body),
                ("POST", ["api", "routing", "agents", var id, "health"]) =>
                    Update(id, a => a.IsHealthy = Field<bool>(body, "isHealthy")),
                ("POST", ["api", "agents", var id, "metrics", "success"]) =>
                    Update(id, a => a.SuccessCount++),
                ("POST", ["api", "agents", var id, "metrics", "failure"]) =>
                    Update(id, a => a.FailureCount++),
                ("POST", ["api", "agents", var id, "metrics", "processing"]) =>
                    Update(id, a => a.IsProcessing = Field<bool>(body, "isProcessing")),
                ("POST", ["api", "agents", var id, "metrics", "processid"]) =>
                    Update(id, a => a.ProcessId = Field<int>(body, "processId")),
                _ => (404, new { error = "no such endpoint" })
            };
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException or FormatException)
        {
            (status, reply) = (400, new { error = ex.Message });
        }

        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        JsonSerializer.Serialize(context.Response.OutputStream, reply, Json);
        context.Response.Close();
    }

    private static T Field<T>(JsonObject? body, string name) =>
        body?[name] is JsonValue value ? value.GetValue<T>() : throw new FormatException($"{name} is required");

    private (int, object?) Register(JsonObject? capability)
    {
        var agentId = (string?)capability?["agentId"];
        if (string.IsNullOrWhiteSpace(agentId))
            return (400, new { error = "agentId is required" });

        var record = new AgentRecord
        {
            AgentId = agentId,
            DisplayName = (string?)capability!["displayName"] ?? agentId,
            SupportedIntents = capability["supportedIntents"]?.AsArray().Select(i => (int)i!).ToList() ?? new(),
            IsHealthy = (bool?)capability["isAvailable"] ?? true
        };
        _agents[agentId] = record;
        return (200, new { registered = true, agentId, agentCount = _agents.Count });
    }

    private (int, object?) Update(string agentId, Action<AgentRecord> change)
    {
        if (!_agents.TryGetValue(agentId, out var record))
            return (404, new { error = $"agent '{agentId}' is not registered" });
        lock (record)
            change(record);
        return (200, record);
    }

    public void Dispose() => _listener.Close();
}

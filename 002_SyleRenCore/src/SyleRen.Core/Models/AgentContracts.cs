using SyleRen.Core.Agents.PEV;

namespace SyleRen.Core.Models;

/// <summary>
/// A request handed to an agent, with who asked and its context.
/// </summary>
public class AgentContext
{
    public string ContextId { get; set; } = Guid.NewGuid().ToString();
    public string UserId { get; set; } = string.Empty;
    public AgentRequest Request { get; set; } = new();
    public Dictionary<string, object?> Metadata { get; set; } = new();
}

/// <summary>
/// The operation an agent is asked to carry out.
/// </summary>
public class AgentRequest
{
    public string Operation { get; set; } = string.Empty;
    public Dictionary<string, object?> Parameters { get; set; } = new();
}

/// <summary>
/// An agent's answer to an <see cref="AgentContext"/>.
/// </summary>
public class AgentResponse
{
    public string RequestId { get; set; } = string.Empty;
    public bool Success { get; set; }
    public List<string> Errors { get; set; } = new();
    public AgentResponseData? Data { get; set; }
    public AgentMetadata? Metadata { get; set; }
    public AgentDiagnostics Diagnostics { get; set; } = new();
}

/// <summary>
/// Diagnostic figures recorded while a response was produced.
/// </summary>
public class AgentDiagnostics
{
    public Dictionary<string, object> Metrics { get; set; } = new();
}

/// <summary>
/// The payload of an <see cref="AgentResponse"/>.
/// </summary>
public class AgentResponseData
{
    public string Type { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
    public string Summary { get; set; } = string.Empty;
    public List<Artifact> Artifacts { get; set; } = new();
}

/// <summary>
/// Which agent answered, and how long it took.
/// </summary>
public class AgentMetadata
{
    public string AgentId { get; set; } = string.Empty;
    public string AgentVersion { get; set; } = string.Empty;
    public DateTime Timestamp { get; set; }
    public TimeSpan ProcessingTime { get; set; }
}

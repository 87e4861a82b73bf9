namespace SyleRen.Core.Agents
{
    /// <summary>
    /// One request an agent handled, kept in its episodic memory.
    /// </summary>
    public class AgentActivity
    {
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;
        public string Operation { get; set; } = string.Empty;
        public string UserId { get; set; } = string.Empty;
        public object? Input { get; set; }
        public object? Output { get; set; }
        public bool Success { get; set; }
        public TimeSpan Duration { get; set; }
        public Dictionary<string, string> Context { get; set; } = new();
    }

    /// <summary>
    /// What an agent can do (each agent fills in its own).
    /// </summary>
    public class AgentCapabilities { }

    /// <summary>
    /// Settings an agent is initialized with.
    /// </summary>
    public class AgentConfiguration
    {
        public string AgentId { get; set; } = string.Empty;
        public string AgentName { get; set; } = string.Empty;
        public SecurityContext SecurityContext { get; set; } = new();
    }

    /// <summary>
    /// Credentials an agent presents to the security service.
    /// </summary>
    public class SecurityContext
    {
        public string Token { get; set; } = string.Empty;
    }

    /// <summary>
    /// A user's feedback on one agent response.
    /// </summary>
    public class AgentFeedback
    {
        public string RequestId { get; set; } = string.Empty;
        public FeedbackType Type { get; set; }
        public int Rating { get; set; }
    }

    /// <summary>
    /// Health of an agent and of the services it depends on.
    /// </summary>
    public class AgentHealthStatus
    {
        public AgentStatus Status { get; set; }
        public bool IsHealthy { get; set; }
        public DateTime LastActivity { get; set; }
        public Dictionary<string, ServiceHealthInfo> DependentServices { get; set; } = new();
        public Dictionary<string, object> Metrics { get; set; } = new();
        public List<string> Issues { get; set; } = new();
    }

    /// <summary>
    /// Outcome of <see cref="IApplicationAgent.InitializeAsync"/>.
    /// </summary>
    public class AgentInitializationResult
    {
        public bool Success { get; set; }
        public string Message { get; set; } = string.Empty;
        public List<string> Errors { get; set; } = new();
        public AgentCapabilities? Capabilities { get; set; }
    }

    /// <summary>
    /// Outcome of checking an incoming request.
    /// </summary>
    public class RequestValidationResult
    {
        public bool IsValid { get; set; }
        public List<string> Errors { get; set; } = new();
    }

    /// <summary>
    /// Health of one infrastructure service an agent depends on.
    /// </summary>
    public class ServiceHealthInfo
    {
        public string ServiceName { get; set; } = string.Empty;
        public bool IsAvailable { get; set; }
        public DateTime LastChecked { get; set; }
        public string Message { get; set; } = string.Empty;
    }
}

using SyleRen.Core.Models;

namespace SyleRen.Core.Agents
{
    /// <summary>
    /// Base interface for all semiconductor manufacturing application agents
    /// </summary>
    public interface IApplicationAgent
    {
        /// <summary>
        /// Unique identifier for this agent instance
        /// </summary>
        string AgentId { get; }
        
        /// <summary>
        /// Human-readable name of the agent
        /// </summary>
        string AgentName { get; }
        
        /// <summary>
        /// Type of agent (Alarm, Recipe, Hardware, etc.)
        /// </summary>
        AgentType Type { get; }
        
        /// <summary>
        /// Current status of the agent
        /// </summary>
        AgentStatus Status { get; }
        
        /// <summary>
        /// Agent version for compatibility tracking
        /// </summary>
        string Version { get; }
        
        /// <summary>
        /// Initializes the agent with configuration
        /// </summary>
        Task<AgentInitializationResult> InitializeAsync(AgentConfiguration configuration, CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Starts the agent for active operation
        /// </summary>
        Task StartAsync(CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Stops the agent gracefully
        /// </summary>
        Task StopAsync(CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Gets current health status of the agent
        /// </summary>
        Task<AgentHealthStatus> GetHealthAsync(CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Processes a request from the main AI assistant or other agents
        /// </summary>
        Task<AgentResponse> ProcessRequestAsync(AgentContext request, CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Gets capabilities supported by this agent
        /// </summary>
        Task<AgentCapabilities> GetCapabilitiesAsync(CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Registers user feedback for continuous learning
        /// </summary>
        Task RecordFeedbackAsync(AgentFeedback feedback, CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Gets activity history for this agent
        /// </summary>
        Task<IEnumerable<AgentActivity>> GetActivityHistoryAsync(int limit = 100, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Types of application agents in the semiconductor manufacturing domain
    /// </summary>
    public enum AgentType
    {
        /// <summary>
        /// This AgentType is separate from SyleRen.Core.Interfaces.AgentType, which has other
        /// members in another order. Alarm is 0 here but 2 there, so convert between them by name,
        /// not by integer cast.
        /// </summary>
        Alarm,              // Alarm management and troubleshooting
        Recipe,             // Recipe optimization and management
        Hardware,           // Hardware diagnostics and intervention
        SECSGEM,            // SECS/GEM communication handling
        DataAnalytics,      // Data analysis and reporting
        MaterialTracking,   // Wafer and material tracking
        IO,                 // I/O and external integrations
        MaterialRecovery,   // Material recovery procedures
        Configuration,      // System configuration management
        ShiftHandoff,       // Shift handoff processing
        Maintenance,        // Preventive maintenance scheduling
        Training,           // Operator training and competency
        /// <summary>
        /// Members take values from 0 in declaration order, so HardwareService is 12. Add new
        /// members at the end so any stored numeric values keep their meaning.
        /// </summary>
        HardwareService     // Physical hardware service agent (PLC/C# interface)
    }

    /// <summary>
    /// Status of an application agent
    /// </summary>
    public enum AgentStatus
    {
        /// <summary>
        /// Uninitialized is 0, the enum's default, so a status that was never assigned reads as
        /// Uninitialized.
        /// </summary>
        Uninitialized,      // Agent not yet initialized
        Initializing,       // Agent is starting up
        Ready,              // Agent is ready for operation
        Running,            // Agent is actively processing
        Paused,             // Agent is temporarily paused
        Error,              // Agent encountered an error
        ShuttingDown,       // Agent is shutting down
        Stopped             // Agent is stopped
    }

    /// <summary>
    /// Types of feedback from users
    /// </summary>
    public enum FeedbackType
    {
        /// <summary>
        /// Positive is 0 and therefore the default, so feedback whose type is never set reads as
        /// Positive rather than as a report.
        /// </summary>
        Positive,           // Positive feedback (thumbs up, good suggestion)
        Negative,           // Negative feedback (thumbs down, incorrect suggestion)
        Correction,         // User provided correction
        Suggestion,         // User provided improvement suggestion
        Report              // Issue report
    }
}

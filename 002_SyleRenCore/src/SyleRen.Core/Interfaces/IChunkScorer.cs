namespace SyleRen.Core.Interfaces;

/// <summary>
/// Agent-specific chunk scorer to replace manual scoring algorithms
/// </summary>
public interface IChunkScorer
{
    string ScorerId { get; }
    /// <summary>
    /// This AgentType is the one declared in this file, not SyleRen.Core.Agents.AgentType. Code
    /// importing both namespaces must qualify the name.
    /// </summary>
    AgentType TargetAgent { get; }
    string Description { get; }

    /// <summary>
    /// Score a chunk (0-10+, higher = better match for this agent type)
    /// </summary>
    int ScoreChunk(string chunkText);

    /// <summary>
    /// Get binary decision: should this chunk be included?
    /// </summary>
    bool IsMatch(string chunkText, int threshold = 6);

    /// <summary>
    /// Minimum score threshold for inclusion (agent-specific tuning)
    /// </summary>
    int DefaultThreshold { get; }

    /// <summary>
    /// Detect primary category (for category-based agents)
    /// For example, "cvd", "pvd", "etch", "cmp", "pm_procedures", etc.
    /// </summary>
    string? DetectPrimaryCategory(string chunkText);

    /// <summary>
    /// Detect all matching categories (for multi-category agents)
    /// </summary>
    Dictionary<string, int> DetectAllCategories(string chunkText);

    /// <summary>
    /// Available categories this scorer can detect
    /// </summary>
    IReadOnlyList<string> AvailableCategories { get; }

    /// <summary>
    /// Detailed scoring breakdown (with reasons and weights)
    /// </summary>
    ChunkScoreBreakdown GetScoreBreakdown(string chunkText);

    /// <summary>
    /// Extract entities (equipment codes, part numbers, etc.)
    /// </summary>
    Dictionary<string, List<string>> ExtractEntities(string chunkText);
}

/// <summary>
/// Agent types for scoring context
/// </summary>
public enum AgentType
{
    /// <summary>
    /// Unknown is 0 and the default. Members differ from SyleRen.Core.Agents.AgentType in both set
    /// and order; for example, Alarm is 2 here and 0 there, and General and MultiAgent have no
    /// counterpart. Convert by name.
    /// </summary>
    Unknown,
    Maintenance,     // Troubleshooting + corrective + preventive maintenance
    Alarm,           // Alarm/fault codes
    Training,        // Operator training + KPI + certification
    Recipe,          // Process recipe parameters
    SecsGem,         // SECS/GEM communication
    IO,              // Digital I/O, sensors, actuators
    Hardware,        // Hardware specs, board IDs
    MaterialTracking,// Wafer traceability, lot tracking
    ShiftHandoff,    // Shift summary, ACK, reports
    DataAnalytics,   // Charts, trends, correlations
    Configuration,   // Settings, SOP, changelog
    General,         // General purpose
    MultiAgent       // Spans multiple agent types
}

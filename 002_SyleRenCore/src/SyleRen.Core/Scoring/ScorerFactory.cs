/*
 * Builds the domain scorers and wraps scorer code from Constants behind IChunkScorer so
 * ChunkDisambiguator can treat them uniformly. Every factory method starts from CreateAllScorers,
 * which returns fresh adapter instances on each call; CreateScorers and GetScorer filter that list
 * and CreateDisambiguator passes it straight into the disambiguator. The adapters forward scoring
 * and category calls to their static counterparts, build what the Alarm side lacks (its breakdown
 * and category map) and return empty entity maps.
 */
using SyleRen.Core.Interfaces;

namespace SyleRen.Core.Scoring;

/// <summary>
/// Factory for creating pre-configured chunk scorers.
/// </summary>
public static class ScorerFactory
{
    /// <summary>
    /// Creates all domain scorers.
    /// </summary>
    public static List<IChunkScorer> CreateAllScorers()
    {
        // Eleven adapters and none for General, which the disambiguator reaches only through its
        // fallback; this list order is the tie order for equal scores after sorting in Classify.
        return new List<IChunkScorer>
        {
            new MaintenanceChunkScorerAdapter(),
            new AlarmChunkScorerAdapter(),
            new TrainingChunkScorerAdapter(),
            new RecipeChunkScorerAdapter(),
            new SecsGemChunkScorerAdapter(),
            new IOChunkScorerAdapter(),
            new HardwareChunkScorerAdapter(),
            new MaterialTrackingChunkScorerAdapter(),
            new ShiftHandoffChunkScorerAdapter(),
            new DataAnalyticsChunkScorerAdapter(),
            new ConfigurationChunkScorerAdapter()
        };
    }
    
    /// <summary>
    /// Creates scorers for specific agent types only.
    /// </summary>
    public static List<IChunkScorer> CreateScorers(params AgentType[] agentTypes)
    {
        // Filters the full list, so asking only for a type without an adapter, such as General, or
        // passing no arguments yields an empty list, which ChunkDisambiguator rejects.
        return CreateAllScorers()
            .Where(s => agentTypes.Contains(s.TargetAgent))
            .ToList();
    }
    
    /// <summary>
    /// Creates a disambiguator with all standard scorers.
    /// </summary>
    public static ChunkDisambiguator CreateDisambiguator(DisambiguationOptions? options = null)
    {
        // Each disambiguator gets its own freshly built scorer set, sharing no instances with
        // another.
        return new ChunkDisambiguator(CreateAllScorers(), options);
    }
    
    /// <summary>
    /// Gets a specific scorer by ID.
    /// </summary>
    public static IChunkScorer? GetScorer(string scorerId)
    {
        // Matching ignores case, so "alarm" finds the Alarm adapter, and an unknown id returns
        // null; all eleven adapters are built for each lookup.
        return CreateAllScorers()
            .FirstOrDefault(s => s.ScorerId.Equals(scorerId, StringComparison.OrdinalIgnoreCase));
    }
}

/// <summary>
/// Adapter wrapping MaintenanceChunkScorer to implement IChunkScorer.
/// </summary>
public class MaintenanceChunkScorerAdapter : IChunkScorer
{
    public string ScorerId => "Maintenance";
    public AgentType TargetAgent => AgentType.Maintenance;
    public string Description => "Identifies maintenance procedures, PM schedules, calibration, and equipment service content";
    /// <summary>
    /// ChunkDisambiguator uses this value for matching and confidence; the IsMatch method's own
    /// default of 6 agrees with it but is not consulted there.
    /// </summary>
    public int DefaultThreshold => 6;
    
    /// <summary>
    /// A new array is built on every access.
    /// </summary>
    public IReadOnlyList<string> AvailableCategories => new[]
    {
        "Preventive Maintenance", "Corrective Maintenance", "Calibration", "Qualification",
        "Configuration", "Consumables", "Cleaning", "Safety/LOTO", "Upgrades",
        "Pump/Vacuum", "Robot/Handler", "Thermal"
    };
    
    public int ScoreChunk(string chunkText)
    {
        return Constants.MaintenanceChunkScorer.ScoreChunk(chunkText);
    }
    
    public bool IsMatch(string chunkText, int threshold = 6)
    {
        return Constants.MaintenanceChunkScorer.IsMaintenanceChunk(chunkText, threshold);
    }
    
    public string? DetectPrimaryCategory(string chunkText)
    {
        return Constants.MaintenanceChunkScorer.DetectMaintenanceCategory(chunkText);
    }
    
    public Dictionary<string, int> DetectAllCategories(string chunkText)
    {
        return Constants.MaintenanceChunkScorer.DetectAllMaintenanceCategories(chunkText);
    }
    
    public ChunkScoreBreakdown GetScoreBreakdown(string chunkText)
    {
        var breakdown = Constants.MaintenanceChunkScorer.GetScoreBreakdown(chunkText);
        // Copies the static breakdown field by field, with its Categories becoming AllCategories;
        // the high-confidence list is what Step 3 of HandleMultipleMatches counts.
        return new ChunkScoreBreakdown
        {
            ScorerId = ScorerId,
            TargetAgent = TargetAgent,
            HighConfidenceMatches = breakdown.HighConfidenceMatches,
            MediumConfidenceMatches = breakdown.MediumConfidenceMatches,
            LowConfidenceMatches = breakdown.LowConfidenceMatches,
            NegativeMatches = breakdown.NegativeMatches,
            HighConfidenceScore = breakdown.HighConfidenceScore,
            MediumConfidenceScore = breakdown.MediumConfidenceScore,
            LowConfidenceScore = breakdown.LowConfidenceScore,
            NegativeScore = breakdown.NegativeScore,
            StructuralBonus = breakdown.StructuralBonus,
            TotalScore = breakdown.TotalScore,
            PrimaryCategory = breakdown.PrimaryCategory,
            AllCategories = breakdown.Categories
        };
    }
    
    public Dictionary<string, List<string>> ExtractEntities(string chunkText)
    {
        // Empty map: entity counts for this scorer are always 0, so they never decide the entity
        // step and add nothing to ExtractedEntities.
        return new Dictionary<string, List<string>>();
    }
}

/// <summary>
/// Adapter for AlarmChunkScorer.
/// </summary>
public class AlarmChunkScorerAdapter : IChunkScorer
{
    public string ScorerId => "Alarm";
    public AgentType TargetAgent => AgentType.Alarm;
    public string Description => "Identifies alarm codes, error messages, troubleshooting, and fault diagnostics";
    public int DefaultThreshold => 6;
    
    public IReadOnlyList<string> AvailableCategories => new[]
    {
        "Process Alarms", "Equipment Alarms", "Safety Alarms", "Interlock Alarms",
        "Communication Alarms", "Sensor Alarms", "Vacuum Alarms", "Temperature Alarms",
        "Pressure Alarms", "Gas Alarms", "Robot Alarms", "Handler Alarms"
    };
    
    public int ScoreChunk(string chunkText)
    {
        return Constants.AlarmChunkScorer.ScoreChunk(chunkText);
    }
    
    public bool IsMatch(string chunkText, int threshold = 6)
    {
        return Constants.AlarmChunkScorer.IsAlarmChunk(chunkText, threshold);
    }
    
    public string? DetectPrimaryCategory(string chunkText)
    {
        return Constants.AlarmChunkScorer.DetectAlarmCategory(chunkText);
    }
    
    public Dictionary<string, int> DetectAllCategories(string chunkText)
    {
        // Use primary category detection
        var primary = DetectPrimaryCategory(chunkText);
        // Wraps the single primary category with a nominal count of 1, or returns an empty map
        // when none is detected, so AggregateCategories records at most one category for Alarm.
        return primary != null ? new Dictionary<string, int> { { primary, 1 } } : new();
    }
    
    public ChunkScoreBreakdown GetScoreBreakdown(string chunkText)
    {
        var score = ScoreChunk(chunkText);
        // Only TotalScore and PrimaryCategory carry data; the empty match lists give Alarm a
        // high-confidence count of 0 in Step 3, so a rival breakdown with three or more such terms
        // wins that step. Component scores keep their defaults.
        return new ChunkScoreBreakdown
        {
            ScorerId = ScorerId,
            TargetAgent = TargetAgent,
            TotalScore = score,
            PrimaryCategory = DetectPrimaryCategory(chunkText),
            HighConfidenceMatches = new List<string>(),
            MediumConfidenceMatches = new List<string>(),
            LowConfidenceMatches = new List<string>(),
            NegativeMatches = new List<string>()
        };
    }
    
    public Dictionary<string, List<string>> ExtractEntities(string chunkText)
    {
        // Empty like the maintenance adapter, so Alarm contributes no entities.
        return new Dictionary<string, List<string>>();
    }
}

/*
 * Puts nine static chunk scorers behind the IChunkScorer interface so code holding that interface
 * can score text for any agent the same way. Each adapter forwards ScoreChunk and IsMatch to its
 * static scorer and supplies fixed metadata: an id, a target agent, a description, a default
 * threshold of 6 and a list of category names. Only the SecsGem adapter also forwards category
 * detection and a full score breakdown; the others return null, empty collections, or a breakdown
 * holding just the total. The adapters keep no fields of their own, so their methods need no
 * particular call order.
 */
using SyleRen.Core.Constants;
using SyleRen.Core.Interfaces;
using SyleRen.Core.Models;

namespace SyleRen.Core.Scoring;

/// <summary>
/// Adapter for TrainingChunkScorer to implement IChunkScorer interface
/// </summary>
public class TrainingChunkScorerAdapter : IChunkScorer
{
    /// <summary>
    /// Fixed key for this adapter, copied into each breakdown it builds alongside TargetAgent.
    /// </summary>
    public string ScorerId => "Training";
    public AgentType TargetAgent => AgentType.Training;
    public string Description => "Identifies training materials, procedures, best practices, and educational content";
    /// <summary>
    /// Reported to callers only; nothing in this class reads it, and IsMatch carries its own
    /// literal default.
    /// </summary>
    public int DefaultThreshold => 6;

    /// <summary>
    /// The expression body builds a new array on every read, so a caller that casts and edits the
    /// list does not affect later reads. The names are informational only; the detection methods
    /// below never return them for this scorer.
    /// </summary>
    public IReadOnlyList<string> AvailableCategories => new[]
    {
        "Operator Training", "Maintenance Training", "Safety Training", "Process Training",
        "Equipment Training", "Software Training", "Certification", "Qualification",
        "Best Practices", "Procedures"
    };

    /// <summary>
    /// Delegates to the static TrainingChunkScorer; the adapter adds no weighting or caching of its
    /// own.
    /// </summary>
    public int ScoreChunk(string chunkText) => TrainingChunkScorer.ScoreChunk(chunkText);

    /// <summary>
    /// The default of 6 is bound at the call site: a call through an IChunkScorer reference uses
    /// the default declared on the interface instead, and editing DefaultThreshold does not move
    /// this value.
    /// </summary>
    public bool IsMatch(string chunkText, int threshold = 6) => 
        TrainingChunkScorer.IsTrainingChunk(chunkText, threshold);

    /// <summary>
    /// Category detection is not forwarded for this scorer, so the primary category is always null
    /// and the category map always empty.
    /// </summary>
    public string? DetectPrimaryCategory(string chunkText) => null;

    public Dictionary<string, int> DetectAllCategories(string chunkText) => 
        new Dictionary<string, int>();

    public ChunkScoreBreakdown GetScoreBreakdown(string chunkText)
    {
        // Scores the text once and fills in only the total. The four match lists are fresh empty
        // lists rather than null, so consumers can enumerate them, while the per-tier scores and
        // bonus are not assigned here.
        var score = ScoreChunk(chunkText);
        return new ChunkScoreBreakdown
        {
            ScorerId = ScorerId,
            TargetAgent = TargetAgent,
            TotalScore = score,
            HighConfidenceMatches = new List<string>(),
            MediumConfidenceMatches = new List<string>(),
            LowConfidenceMatches = new List<string>(),
            NegativeMatches = new List<string>()
        };
    }

    /// <summary>
    /// Entity extraction is not forwarded; each call returns a new empty dictionary whatever the
    /// input.
    /// </summary>
    public Dictionary<string, List<string>> ExtractEntities(string chunkText) => 
        new Dictionary<string, List<string>>();
}

/// <summary>
/// Adapter for RecipeChunkScorer to implement IChunkScorer interface
/// </summary>
public class RecipeChunkScorerAdapter : IChunkScorer
{
    /// <summary>
    /// Same pattern as the Training adapter with the recipe scorer behind it; only ScoreChunk and
    /// IsMatch reach the static class.
    /// </summary>
    public string ScorerId => "Recipe";
    public AgentType TargetAgent => AgentType.Recipe;
    public string Description => "Identifies process recipes, parameters, DOE, and optimization content";
    public int DefaultThreshold => 6;

    public IReadOnlyList<string> AvailableCategories => new[]
    {
        "Process Parameters", "Recipe Development", "Recipe Optimization", "Recipe Qualification",
        "Process Window", "Endpoint Detection", "Recipe Management", "Etch Process",
        "Deposition Process", "Thermal Process", "Implant Process", "Litho Process", "CMP Process"
    };

    public int ScoreChunk(string chunkText) => RecipeChunkScorer.ScoreChunk(chunkText);

    /// <summary>
    /// Calls the static scorer's own threshold check rather than comparing ScoreChunk against the
    /// threshold here, so any boundary rule, such as whether a score of exactly 6 matches, lives in
    /// RecipeChunkScorer.
    /// </summary>
    public bool IsMatch(string chunkText, int threshold = 6) => 
        RecipeChunkScorer.IsRecipeChunk(chunkText, threshold);

    public string? DetectPrimaryCategory(string chunkText) => null;

    public Dictionary<string, int> DetectAllCategories(string chunkText) => 
        new Dictionary<string, int>();

    public ChunkScoreBreakdown GetScoreBreakdown(string chunkText)
    {
        // Total-only breakdown: per-tier scores, categories and match contents stay unfilled even
        // when the score is high.
        var score = ScoreChunk(chunkText);
        return new ChunkScoreBreakdown
        {
            ScorerId = ScorerId,
            TargetAgent = TargetAgent,
            TotalScore = score,
            HighConfidenceMatches = new List<string>(),
            MediumConfidenceMatches = new List<string>(),
            LowConfidenceMatches = new List<string>(),
            NegativeMatches = new List<string>()
        };
    }

    public Dictionary<string, List<string>> ExtractEntities(string chunkText) => 
        new Dictionary<string, List<string>>();
}

/// <summary>
/// Adapter for SecsGemChunkScorer to implement IChunkScorer interface
/// </summary>
public class SecsGemChunkScorerAdapter : IChunkScorer
{
    /// <summary>
    /// Of the adapters in this file, only this one forwards category detection and the detailed
    /// breakdown to its static scorer.
    /// </summary>
    public string ScorerId => "SecsGem";
    public AgentType TargetAgent => AgentType.SecsGem;
    public string Description => "Identifies SECS/GEM protocol, E30/E87/E90/E94, host communication, and automation content";
    public int DefaultThreshold => 6;

    /// <summary>
    /// These thirteen names describe the area covered. The categories that DetectPrimaryCategory
    /// and DetectAllCategories return come from SecsGemChunkScorer, and this list is not checked
    /// against them.
    /// </summary>
    public IReadOnlyList<string> AvailableCategories => new[]
    {
        "SECS Protocol", "GEM Standard", "E30 GCS", "E87 CMS", "E90 Substrate Tracking",
        "E94 Control Job", "E157 Trace Data", "Host Communication", "Equipment Constants",
        "Status Variables", "Collection Events", "Alarms", "Remote Commands"
    };

    public int ScoreChunk(string chunkText) => SecsGemChunkScorer.ScoreChunk(chunkText);

    public bool IsMatch(string chunkText, int threshold = 6) => 
        SecsGemChunkScorer.IsSecsGemChunk(chunkText, threshold);

    /// <summary>
    /// Forwarded directly, so the result is decided by SecsGemChunkScorer, including what comes
    /// back for text with no SECS/GEM match.
    /// </summary>
    public string? DetectPrimaryCategory(string chunkText) => 
        SecsGemChunkScorer.DetectSecsGemCategory(chunkText);

    /// <summary>
    /// Map of category to value as produced by the static scorer; the adapter returns it without
    /// change.
    /// </summary>
    public Dictionary<string, int> DetectAllCategories(string chunkText) => 
        SecsGemChunkScorer.DetectAllSecsGemCategories(chunkText);

    public ChunkScoreBreakdown GetScoreBreakdown(string chunkText)
    {
        // One call yields every figure, so TotalScore comes from the breakdown rather than a
        // second ScoreChunk pass. Each field keeps its name except the static result's Categories,
        // which lands in AllCategories; ScorerId and TargetAgent come from this adapter.
        var breakdown = SecsGemChunkScorer.GetScoreBreakdown(chunkText);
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

    /// <summary>
    /// Even this adapter does not forward entity extraction; the result is always a new, empty
    /// dictionary.
    /// </summary>
    public Dictionary<string, List<string>> ExtractEntities(string chunkText) => 
        new Dictionary<string, List<string>>();
}

/// <summary>
/// Adapter for IOChunkScorer to implement IChunkScorer interface
/// </summary>
public class IOChunkScorerAdapter : IChunkScorer
{
    /// <summary>
    /// Total-score-only adapter like Training. Scoring and matching reach IOChunkScorer, while the
    /// category and entity methods return null or empty results.
    /// </summary>
    public string ScorerId => "IO";
    public AgentType TargetAgent => AgentType.IO;
    public string Description => "Identifies I/O signals, interlocks, sensors, and digital/analog control";
    public int DefaultThreshold => 6;

    public IReadOnlyList<string> AvailableCategories => new[]
    {
        "Digital I/O", "Analog I/O", "Interlocks", "Sensors", "Actuators",
        "Safety Signals", "Process Signals", "Equipment Signals"
    };

    public int ScoreChunk(string chunkText) => IOChunkScorer.ScoreChunk(chunkText);

    /// <summary>
    /// Forwards the threshold untouched to IsIOChunk; a caller passing DefaultThreshold gets the
    /// same result as one relying on the default of 6.
    /// </summary>
    public bool IsMatch(string chunkText, int threshold = 6) => 
        IOChunkScorer.IsIOChunk(chunkText, threshold);

    public string? DetectPrimaryCategory(string chunkText) => null;

    public Dictionary<string, int> DetectAllCategories(string chunkText) => 
        new Dictionary<string, int>();

    public ChunkScoreBreakdown GetScoreBreakdown(string chunkText)
    {
        // Empty match lists here mean the detail was not collected, not that nothing matched;
        // TotalScore alone reflects the text.
        var score = ScoreChunk(chunkText);
        return new ChunkScoreBreakdown
        {
            ScorerId = ScorerId,
            TargetAgent = TargetAgent,
            TotalScore = score,
            HighConfidenceMatches = new List<string>(),
            MediumConfidenceMatches = new List<string>(),
            LowConfidenceMatches = new List<string>(),
            NegativeMatches = new List<string>()
        };
    }

    public Dictionary<string, List<string>> ExtractEntities(string chunkText) => 
        new Dictionary<string, List<string>>();
}

/// <summary>
/// Adapter for HardwareServiceChunkScorer to implement IChunkScorer interface
/// </summary>
public class HardwareChunkScorerAdapter : IChunkScorer
{
    /// <summary>
    /// The id is "Hardware" while the wrapped class is HardwareServiceChunkScorer; the id is what
    /// appears in breakdowns.
    /// </summary>
    public string ScorerId => "Hardware";
    public AgentType TargetAgent => AgentType.Hardware;
    public string Description => "Identifies hardware components, assemblies, parts, and mechanical systems";
    public int DefaultThreshold => 6;

    public IReadOnlyList<string> AvailableCategories => new[]
    {
        "Mechanical Components", "Electrical Components", "Pneumatic Systems", "Vacuum Systems",
        "Thermal Systems", "Motion Systems", "Assemblies", "Parts"
    };

    /// <summary>
    /// Scores via HardwareServiceChunkScorer, whose own check IsHardwareServiceChunk drives IsMatch
    /// below.
    /// </summary>
    public int ScoreChunk(string chunkText) => HardwareServiceChunkScorer.ScoreChunk(chunkText);

    public bool IsMatch(string chunkText, int threshold = 6) => 
        HardwareServiceChunkScorer.IsHardwareServiceChunk(chunkText, threshold);

    public string? DetectPrimaryCategory(string chunkText) => null;

    public Dictionary<string, int> DetectAllCategories(string chunkText) => 
        new Dictionary<string, int>();

    public ChunkScoreBreakdown GetScoreBreakdown(string chunkText)
    {
        var score = ScoreChunk(chunkText);
        return new ChunkScoreBreakdown
        {
            ScorerId = ScorerId,
            TargetAgent = TargetAgent,
            TotalScore = score,
            HighConfidenceMatches = new List<string>(),
            MediumConfidenceMatches = new List<string>(),
            LowConfidenceMatches = new List<string>(),
            NegativeMatches = new List<string>()
        };
    }

    public Dictionary<string, List<string>> ExtractEntities(string chunkText) => 
        new Dictionary<string, List<string>>();
}

/// <summary>
/// Adapter for MaterialTrackingChunkScorer to implement IChunkScorer interface
/// </summary>
public class MaterialTrackingChunkScorerAdapter : IChunkScorer
{
    /// <summary>
    /// Material-tracking counterpart of the other total-only adapters; its category list is
    /// descriptive and never returned by detection.
    /// </summary>
    public string ScorerId => "MaterialTracking";
    public AgentType TargetAgent => AgentType.MaterialTracking;
    public string Description => "Identifies wafer tracking, lot management, carrier handling, and material flow";
    public int DefaultThreshold => 6;

    public IReadOnlyList<string> AvailableCategories => new[]
    {
        "Wafer Tracking", "Lot Management", "Carrier Handling", "FOUP Management",
        "Substrate Tracking", "Material Flow", "WIP Tracking", "Inventory"
    };

    public int ScoreChunk(string chunkText) => MaterialTrackingChunkScorer.ScoreChunk(chunkText);

    /// <summary>
    /// The threshold check runs in MaterialTrackingChunkScorer; the adapter adds no extra
    /// condition.
    /// </summary>
    public bool IsMatch(string chunkText, int threshold = 6) => 
        MaterialTrackingChunkScorer.IsMaterialTrackingChunk(chunkText, threshold);

    public string? DetectPrimaryCategory(string chunkText) => null;

    public Dictionary<string, int> DetectAllCategories(string chunkText) => 
        new Dictionary<string, int>();

    public ChunkScoreBreakdown GetScoreBreakdown(string chunkText)
    {
        // The breakdown carries ScorerId "MaterialTracking" and the total, with no tier scores set
        // here.
        var score = ScoreChunk(chunkText);
        return new ChunkScoreBreakdown
        {
            ScorerId = ScorerId,
            TargetAgent = TargetAgent,
            TotalScore = score,
            HighConfidenceMatches = new List<string>(),
            MediumConfidenceMatches = new List<string>(),
            LowConfidenceMatches = new List<string>(),
            NegativeMatches = new List<string>()
        };
    }

    public Dictionary<string, List<string>> ExtractEntities(string chunkText) => 
        new Dictionary<string, List<string>>();
}

/// <summary>
/// Adapter for ShiftHandoffChunkScorer to implement IChunkScorer interface
/// </summary>
public class ShiftHandoffChunkScorerAdapter : IChunkScorer
{
    /// <summary>
    /// Wraps ShiftHandoffChunkScorer; ScorerId and TargetAgent share the name ShiftHandoff, and
    /// both are copied into the breakdown.
    /// </summary>
    public string ScorerId => "ShiftHandoff";
    public AgentType TargetAgent => AgentType.ShiftHandoff;
    public string Description => "Identifies shift logs, handoff notes, operational status, and communication";
    public int DefaultThreshold => 6;

    public IReadOnlyList<string> AvailableCategories => new[]
    {
        "Shift Log", "Handoff Notes", "Equipment Status", "Production Status",
        "Issues", "Action Items", "Communication", "Operator Notes"
    };

    public int ScoreChunk(string chunkText) => ShiftHandoffChunkScorer.ScoreChunk(chunkText);

    /// <summary>
    /// Delegates to IsShiftHandoffChunk with the given threshold; with no argument it uses 6.
    /// </summary>
    public bool IsMatch(string chunkText, int threshold = 6) => 
        ShiftHandoffChunkScorer.IsShiftHandoffChunk(chunkText, threshold);

    public string? DetectPrimaryCategory(string chunkText) => null;

    public Dictionary<string, int> DetectAllCategories(string chunkText) => 
        new Dictionary<string, int>();

    public ChunkScoreBreakdown GetScoreBreakdown(string chunkText)
    {
        var score = ScoreChunk(chunkText);
        return new ChunkScoreBreakdown
        {
            ScorerId = ScorerId,
            TargetAgent = TargetAgent,
            TotalScore = score,
            HighConfidenceMatches = new List<string>(),
            MediumConfidenceMatches = new List<string>(),
            LowConfidenceMatches = new List<string>(),
            NegativeMatches = new List<string>()
        };
    }

    public Dictionary<string, List<string>> ExtractEntities(string chunkText) => 
        new Dictionary<string, List<string>>();
}

/// <summary>
/// Adapter for DataAnalyticsChunkScorer to implement IChunkScorer interface
/// </summary>
public class DataAnalyticsChunkScorerAdapter : IChunkScorer
{
    /// <summary>
    /// Wraps DataAnalyticsChunkScorer with the same total-only shape as the Training adapter.
    /// </summary>
    public string ScorerId => "DataAnalytics";
    public AgentType TargetAgent => AgentType.DataAnalytics;
    public string Description => "Identifies metrics, KPIs, analytics, reports, and data analysis content";
    public int DefaultThreshold => 6;

    /// <summary>
    /// Ten descriptive names, rebuilt on each read like the other adapters' lists.
    /// </summary>
    public IReadOnlyList<string> AvailableCategories => new[]
    {
        "KPIs", "Metrics", "Reports", "Analytics", "Trending", "Performance",
        "Yield", "OEE", "Utilization", "Quality"
    };

    public int ScoreChunk(string chunkText) => DataAnalyticsChunkScorer.ScoreChunk(chunkText);

    /// <summary>
    /// Delegates the threshold comparison unchanged to IsDataAnalyticsChunk.
    /// </summary>
    public bool IsMatch(string chunkText, int threshold = 6) => 
        DataAnalyticsChunkScorer.IsDataAnalyticsChunk(chunkText, threshold);

    public string? DetectPrimaryCategory(string chunkText) => null;

    public Dictionary<string, int> DetectAllCategories(string chunkText) => 
        new Dictionary<string, int>();

    public ChunkScoreBreakdown GetScoreBreakdown(string chunkText)
    {
        var score = ScoreChunk(chunkText);
        return new ChunkScoreBreakdown
        {
            ScorerId = ScorerId,
            TargetAgent = TargetAgent,
            TotalScore = score,
            HighConfidenceMatches = new List<string>(),
            MediumConfidenceMatches = new List<string>(),
            LowConfidenceMatches = new List<string>(),
            NegativeMatches = new List<string>()
        };
    }

    public Dictionary<string, List<string>> ExtractEntities(string chunkText) => 
        new Dictionary<string, List<string>>();
}

/// <summary>
/// Adapter for ConfigurationChunkScorer to implement IChunkScorer interface
/// </summary>
public class ConfigurationChunkScorerAdapter : IChunkScorer
{
    /// <summary>
    /// Wraps ConfigurationChunkScorer. Scoring and matching are forwarded, while the category and
    /// entity methods return null or empty results.
    /// </summary>
    public string ScorerId => "Configuration";
    public AgentType TargetAgent => AgentType.Configuration;
    public string Description => "Identifies configuration settings, parameters, setup, and system configuration";
    public int DefaultThreshold => 6;

    public IReadOnlyList<string> AvailableCategories => new[]
    {
        "System Configuration", "Equipment Configuration", "Software Configuration",
        "Network Configuration", "Parameter Settings", "Setup", "Initialization"
    };

    public int ScoreChunk(string chunkText) => ConfigurationChunkScorer.ScoreChunk(chunkText);

    /// <summary>
    /// Delegates to IsConfigurationChunk; as elsewhere, the literal default of 6 is independent of
    /// DefaultThreshold.
    /// </summary>
    public bool IsMatch(string chunkText, int threshold = 6) => 
        ConfigurationChunkScorer.IsConfigurationChunk(chunkText, threshold);

    public string? DetectPrimaryCategory(string chunkText) => null;

    public Dictionary<string, int> DetectAllCategories(string chunkText) => 
        new Dictionary<string, int>();

    public ChunkScoreBreakdown GetScoreBreakdown(string chunkText)
    {
        // Fills the total and three empty match lists. NegativeMatches is not assigned in this
        // initializer, so its value is whatever ChunkScoreBreakdown gives it by default.
        var score = ScoreChunk(chunkText);
        return new ChunkScoreBreakdown
        {
            ScorerId = ScorerId,
            TargetAgent = TargetAgent,
            TotalScore = score,
            HighConfidenceMatches = new List<string>(),
            MediumConfidenceMatches = new List<string>(),
            LowConfidenceMatches = new List<string>()
        };
    }

    /// <summary>
    /// Returns a new empty dictionary on each call; no entities are extracted.
    /// </summary>
    public Dictionary<string, List<string>> ExtractEntities(string chunkText) => 
        new Dictionary<string, List<string>>();
}

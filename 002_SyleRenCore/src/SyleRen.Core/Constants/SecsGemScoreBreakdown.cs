/*
 * Holds the result of scoring one chunk as SECS/GEM content: per-tier scores, matched terms,
 * structural flags and category counts. TotalScore is stored rather than derived from the tier
 * scores, so IsSecsGem and ToString reflect whatever value was assigned.
 */
using System.Collections.Generic;

namespace SyleRen.Core.Constants;

/// <summary>
/// Result of SECS/GEM chunk scoring with detailed breakdown.
/// Mirrors ShiftHandoffScoreBreakdown structure for consistency.
/// </summary>
public class SecsGemScoreBreakdown
{
    public int HighConfidenceScore { get; set; }
    public int MediumConfidenceScore { get; set; }
    public int LowConfidenceScore { get; set; }
    /// <summary>
    /// ToString prints this without a leading plus, unlike the other tiers, so a value such as -6
    /// reads correctly.
    /// </summary>
    public int NegativeScore { get; set; }
    public int StructuralBonus { get; set; }
    public int TotalScore { get; set; }

    public List<string> HighConfidenceMatches { get; set; } = new();
    public List<string> MediumConfidenceMatches { get; set; } = new();
    public List<string> LowConfidenceMatches { get; set; } = new();
    public List<string> NegativeMatches { get; set; } = new();
    public List<string> StreamFunctions { get; set; } = new();

    public bool HasSemiStandards { get; set; }
    public bool HasDataItemIds { get; set; }
    public bool HasGemStates { get; set; }
    public bool HasSecsDataTypes { get; set; }
    public bool HasMessageStructure { get; set; }

    public Dictionary<string, int> Categories { get; set; } = new();
    public string? PrimaryCategory { get; set; }

    /// <summary>
    /// With the default threshold of 6, a TotalScore of 6 counts as SECS/GEM and 5 does not.
    /// </summary>
    public bool IsSecsGem(int threshold = 6) => TotalScore >= threshold;

    public override string ToString()
    {
        // An empty list shows as None; otherwise entries are comma-joined.
        var streamFuncs = StreamFunctions.Count > 0 ? string.Join(", ", StreamFunctions) : "None";
        // Always uses IsSecsGem's default threshold, and a null PrimaryCategory prints as General
        // SECS/GEM.
        return $@"
SECS/GEM Score Breakdown:
─────────────────────────────
High Confidence: +{HighConfidenceScore} ({HighConfidenceMatches.Count} matches)
Medium Confidence: +{MediumConfidenceScore} ({MediumConfidenceMatches.Count} matches)
Low Confidence: +{LowConfidenceScore} ({LowConfidenceMatches.Count} matches)
Negative: {NegativeScore} ({NegativeMatches.Count} matches)
Structural Bonus: +{StructuralBonus}
─────────────────────────────
Stream/Functions Found: {streamFuncs}
TOTAL SCORE: {TotalScore}
IS SECS/GEM: {IsSecsGem()}
PRIMARY CATEGORY: {PrimaryCategory ?? "General SECS/GEM"}
";
    }
}

using SyleRen.Core.Interfaces;

namespace SyleRen.Core.Scoring;

/// <summary>
/// Rich result from multi-chunk type classification.
/// </summary>
public class ChunkClassificationResult
{
    /// <summary>
    /// The ChunkId that was classified.
    /// </summary>
    public string ChunkId { get; set; }
    
    /// <summary>
    /// The chunk text that was classified.
    /// </summary>
    public string ChunkText { get; set; } = string.Empty;
    
    /// <summary>
    /// The winning scorer ID.
    /// </summary>
    public string WinningScorerId { get; set; }
    
    /// <summary>
    /// The target agent for the winning scorer.
    /// </summary>
    public AgentType WinningAgent { get; set; }
    
    /// <summary>
    /// The winning score.
    /// </summary>
    public int WinningScore { get; set; }
    
    /// <summary>
    /// Confidence in the classification (0.0 - 1.0).
    /// </summary>
    public double Confidence { get; set; }
    
    /// <summary>
    /// The primary category detected.
    /// </summary>
    public string? PrimaryCategory { get; set; }
    
    /// <summary>
    /// All scorer results (sorted by score descending).
    /// </summary>
    public List<ScorerResult> AllScores { get; set; } = new();
    
    /// <summary>
    /// Method used for disambiguation.
    /// </summary>
    public DisambiguationMethod Method { get; set; }
    
    /// <summary>
    /// Whether there was a conflict (multiple scorers above threshold).
    /// </summary>
    public bool HadConflict { get; set; }
    
    /// <summary>
    /// Margin between winner and runner-up.
    /// </summary>
    public int WinningMargin { get; set; }

    /// <summary>
    /// Whether the winning margin is clear (> 5).
    /// </summary>
    public bool IsClearWin => WinningMargin > 5;
    
    /// <summary>
    /// Scorers that matched above their threshold.
    /// </summary>
    public List<ScorerResult> MatchingScorers { get; set; } = new();
    
    /// <summary>
    /// Suggested secondary agents (for multi-agent execution).
    /// </summary>
    public List<AgentType> SecondaryAgents { get; set; } = new();
    
    /// <summary>
    /// Whether multi-agent execution was triggered.
    /// </summary>
    public bool IsMultiAgent { get; set; }
    
    /// <summary>
    /// Extracted entities from the chunk.
    /// </summary>
    public Dictionary<string, List<string>> ExtractedEntities { get; set; } = new();
    
    /// <summary>
    /// All categories detected.
    /// </summary>
    public Dictionary<string, List<string>> AllCategories { get; set; } = new();
    
    /// <summary>
    /// When the classification occurred.
    /// </summary>
    public DateTime ClassifiedAt { get; set; } = DateTime.UtcNow;
    
    /// <summary>
    /// Processing time in milliseconds.
    /// </summary>
    public double ProcessingTimeMs { get; set; }

    /// <summary>
    /// Whether this chunk was successfully classified.
    /// </summary>
    public bool IsClassified => WinningAgent != AgentType.Unknown;

    /// <summary>
    /// Whether this classification has high confidence.
    /// </summary>
    public bool IsHighConfidence => Confidence >= 0.7;

    /// <summary>
    /// Gets the runner-up scorer result, if any.
    /// </summary>
    public ScorerResult? GetRunnerUp()
    {
        // This relies on AllScores being sorted by score descending. It returns null with fewer
        // than two results.
        return AllScores.Count > 1 ? AllScores[1] : null;
    }
    
    /// <summary>
    /// Returns a formatted summary string.
    /// </summary>
    public override string ToString()
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine("═══════════════════════════════════════════════════════════════");
        sb.AppendLine("CHUNK CLASSIFICATION RESULT");
        sb.AppendLine("═══════════════════════════════════════════════════════════════");
        sb.AppendLine($"Winner: {WinningAgent} ({WinningScorerId})");
        // P1 scales by 100. For example, 0.873 prints as about 87.3 %, with the exact spacing
        // depending on culture.
        sb.AppendLine($"Score: {WinningScore} | Confidence: {Confidence:P1}");
        // A null category prints as "General".
        sb.AppendLine($"Category: {PrimaryCategory ?? "General"}");
        sb.AppendLine($"Method: {Method} | Clear Win: {IsClearWin}");
        sb.AppendLine($"Margin: {WinningMargin} | Conflict: {HadConflict}");
        
        // Secondary agents are printed only when IsMultiAgent is set, even if the list has
        // entries.
        if (IsMultiAgent)
        {
            sb.AppendLine($"Multi-Agent: {string.Join(", ", SecondaryAgents)}");
        }
        
        sb.AppendLine("───────────────────────────────────────────────────────────────");
        sb.AppendLine("ALL SCORES:");
        // Only the top five results are listed, and the icon shows the stored IsMatch flag.
        foreach (var score in AllScores.Take(5))
        {
            var icon = score.IsMatch ? "✓" : "✗";
            // P0 rounds to whole percent. For example, 0.456 prints as about 46 %.
            sb.AppendLine($"  {icon} {score.ScorerId}: {score.Score} ({score.Confidence:P0})");
        }
        
        return sb.ToString();
    }
}

/// <summary>
/// Result from a single scorer.
/// </summary>
public class ScorerResult
{
    /// <summary>
    /// The scorer ID.
    /// </summary>
    public string ScorerId { get; set; } = string.Empty;
    
    /// <summary>
    /// The agent this scorer targets.
    /// </summary>
    public AgentType Agent { get; set; }
    
    /// <summary>
    /// The score achieved.
    /// </summary>
    public int Score { get; set; }
    
    /// <summary>
    /// Confidence level (0.0 - 1.0).
    /// </summary>
    public double Confidence { get; set; }
    
    /// <summary>
    /// Whether this is a match (above threshold).
    /// </summary>
    public bool IsMatch { get; set; }

    /// <summary>
    /// The primary category detected.
    /// </summary>
    public string? PrimaryCategory { get; set; }

    /// <summary>
    /// All categories detected by this scorer.
    /// </summary>
    public Dictionary<string, int> AllCategories { get; set; } = new();
    
    /// <summary>
    /// Entities extracted from the chunk.
    /// </summary>
    public Dictionary<string, List<string>> Entities { get; set; } = new();
    
    /// <summary>
    /// Detailed breakdown of the score.
    /// </summary>
    public ChunkScoreBreakdown? Breakdown { get; set; }
}

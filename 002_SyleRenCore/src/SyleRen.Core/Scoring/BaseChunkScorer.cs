using System.Text.RegularExpressions;
using SyleRen.Core.Interfaces;

namespace SyleRen.Core.Scoring;

/// <summary>
/// Base implementation for chunk scorers with common scoring infrastructure.
/// </summary>
public abstract class BaseChunkScorer : IChunkScorer
{
    /// <inheritdoc/>
    public abstract string ScorerId { get; }
    
    /// <inheritdoc/>
    public abstract AgentType TargetAgent { get; }
    
    /// <inheritdoc/>
    public abstract string Description { get; }
    
    /// <inheritdoc/>
    public virtual int DefaultThreshold => 6;
    
    /// <inheritdoc/>
    public IReadOnlyList<string> AvailableCategories => CategoryKeywords.Keys.ToList();
    
    /// <summary>
    /// High confidence indicators per scorer.
    /// </summary>
    protected abstract string[] HighConfidenceIndicators { get; }
    
    /// <summary>
    /// Medium confidence indicators per scorer.
    /// </summary>
    protected abstract string[] MediumConfidenceIndicators { get; }
    
    /// <summary>
    /// Low confidence indicators per scorer.
    /// </summary>
    protected abstract string[] LowConfidenceIndicators { get; }
    
    /// <summary>
    /// Negative indicators per scorer.
    /// </summary>
    protected abstract string[] NegativeIndicators { get; }
    
    /// <summary>
    /// Category keywords per scorer.
    /// </summary>
    protected abstract Dictionary<string, string[]> CategoryKeywords { get; }
    
    /// <summary>
    /// Calculates structural bonus based on patterns.
    /// </summary>
    protected virtual int CalculateStructuralBonus(string chunkText, string lowerText) => 0;
    
    /// <summary>
    /// Extracts entities from chunk text.
    /// </summary>
    public virtual Dictionary<string, List<string>> ExtractEntities(string chunkText)
    {
        return new Dictionary<string, List<string>>();
    }

    /// <summary>
    /// Scores a chunk against this scorer's indicators.
    /// </summary>
    public int ScoreChunk(string chunkText)
    {
        // Null, empty or whitespace-only text scores 0 and never matches a positive threshold.
        if (string.IsNullOrWhiteSpace(chunkText))
            return 0;

        // Lowercased once here. Indicators are lowercased per comparison, so their casing does not
        // matter.
        var lowerText = chunkText.ToLowerInvariant();
        var score = 0;

        // High confidence (4 points each)
        score += ScoreIndicators(lowerText, HighConfidenceIndicators, 4);
        
        // Medium confidence (2 points each)
        score += ScoreIndicators(lowerText, MediumConfidenceIndicators, 2);
        
        // Low confidence (1 point each)
        score += ScoreIndicators(lowerText, LowConfidenceIndicators, 1);
        
        // Negative indicators (-3 points each)
        score += ScoreIndicators(lowerText, NegativeIndicators, -3);
        
        // Structural patterns bonus
        score += CalculateStructuralBonus(chunkText, lowerText);

        return score;
    }

    /// <summary>
    /// Determines if a chunk matches this scorer.
    /// </summary>
    public bool IsMatch(string chunkText, int threshold = 6)
    {
        // An explicit 6 is read as "no threshold given" and replaced by DefaultThreshold, so a
        // caller cannot force 6 on a scorer that overrides it. For example, with DefaultThreshold
        // 8, IsMatch(text, 6) compares against 8.
        var minThreshold = threshold == 6 ? DefaultThreshold : threshold;
        return ScoreChunk(chunkText) >= minThreshold;
    }

    /// <summary>
    /// Detects the primary category for a chunk.
    /// </summary>
    public string? DetectPrimaryCategory(string chunkText)
    {
        if (string.IsNullOrWhiteSpace(chunkText))
            return null;

        var lowerText = chunkText.ToLowerInvariant();
        string? bestCategory = null;
        var bestCount = 0;

        foreach (var (category, keywords) in CategoryKeywords)
        {
            // Plain substring matching with no word boundary, unlike the indicators. The strict >
            // below means that on a tie, the category enumerated first keeps the win.
            var matchCount = keywords.Count(kw => lowerText.Contains(kw.ToLower()));
            
            if (matchCount > bestCount)
            {
                bestCount = matchCount;
                bestCategory = category;
            }
        }

        // Require at least 2 keyword matches to assign a category
        if (bestCount < 2)
            return null;

        return bestCategory;
    }

    /// <summary>
    /// Detects all matching categories for a chunk.
    /// </summary>
    public Dictionary<string, int> DetectAllCategories(string chunkText)
    {
        var results = new Dictionary<string, int>();
        
        if (string.IsNullOrWhiteSpace(chunkText))
            return results;

        var lowerText = chunkText.ToLowerInvariant();

        foreach (var (category, keywords) in CategoryKeywords)
        {
            var matchCount = keywords.Count(kw => lowerText.Contains(kw.ToLower()));
            // A category with a single hit appears here even though DetectPrimaryCategory needs
            // two.
            if (matchCount >= 1) // At least 1 match to be considered
            {
                results[category] = matchCount;
            }
        }

        return results;
    }
    
    /// <inheritdoc/>
    public ChunkScoreBreakdown GetScoreBreakdown(string chunkText)
    {
        // Blank input returns only the ids, and every score and match field keeps its default.
        if (string.IsNullOrWhiteSpace(chunkText))
        {
            return new ChunkScoreBreakdown
            {
                ScorerId = ScorerId,
                TargetAgent = TargetAgent
            };
        }

        var lowerText = chunkText.ToLowerInvariant();

        var breakdown = new ChunkScoreBreakdown
        {
            ScorerId = ScorerId,
            TargetAgent = TargetAgent
        };

        // Find matches
        breakdown.HighConfidenceMatches = FindMatches(lowerText, HighConfidenceIndicators);
        breakdown.MediumConfidenceMatches = FindMatches(lowerText, MediumConfidenceIndicators);
        breakdown.LowConfidenceMatches = FindMatches(lowerText, LowConfidenceIndicators);
        breakdown.NegativeMatches = FindMatches(lowerText, NegativeIndicators);

        // Calculate scores
        breakdown.HighConfidenceScore = breakdown.HighConfidenceMatches.Count * 4;
        breakdown.MediumConfidenceScore = breakdown.MediumConfidenceMatches.Count * 2;
        breakdown.LowConfidenceScore = breakdown.LowConfidenceMatches.Count * 1;
        breakdown.NegativeScore = breakdown.NegativeMatches.Count * -3;
        breakdown.StructuralBonus = CalculateStructuralBonus(chunkText, lowerText);
        // This must equal ScoreChunk. The 4/2/1/-3 weights are repeated above, so a weight changed
        // in one place must also change in the other.
        breakdown.TotalScore = breakdown.HighConfidenceScore + 
                              breakdown.MediumConfidenceScore + 
                              breakdown.LowConfidenceScore + 
                              breakdown.NegativeScore + 
                              breakdown.StructuralBonus;

        // Detect categories and entities
        breakdown.PrimaryCategory = DetectPrimaryCategory(chunkText);
        breakdown.AllCategories = DetectAllCategories(chunkText);
        breakdown.Entities = ExtractEntities(chunkText);

        return breakdown;
    }

    /// <summary>
    /// Scores indicators against text with word boundary awareness.
    /// </summary>
    protected int ScoreIndicators(string lowerText, string[] indicators, int scorePerMatch)
    {
        var score = 0;
        foreach (var indicator in indicators)
        {
            // First try simple contains for multi-word indicators (spaces)
            if (indicator.Contains(' '))
            {
                // A multi-word indicator is a plain substring test with no boundary check. Each
                // indicator adds its weight at most once, however often it occurs. For example,
                // one high, two medium and one negative match give 4+4-3=5, which is below the
                // default 6.
                if (lowerText.Contains(indicator.ToLowerInvariant()))
                {
                    score += scorePerMatch;
                }
            }
            // For single-word indicators, use word boundary checking
            else if (ContainsWord(lowerText, indicator.ToLowerInvariant()))
            {
                score += scorePerMatch;
            }
        }
        return score;
    }

    /// <summary>
    /// Finds which indicators matched in the text.
    /// </summary>
    protected List<string> FindMatches(string lowerText, string[] indicators)
    {
        return indicators.Where(i => 
            i.Contains(' ') 
                ? lowerText.Contains(i.ToLower())
                : ContainsWord(lowerText, i.ToLower())
        ).ToList();
    }

    /// <summary>
    /// Checks if text contains a word with word boundary awareness.
    /// Avoids matching substrings like "telecom" for "tel" or "sets" for "set".
    /// </summary>
    protected static bool ContainsWord(string text, string word)
    {
        var index = 0;
        while ((index = text.IndexOf(word, index, StringComparison.OrdinalIgnoreCase)) >= 0)
        {
            // Check word boundary before
            var beforeBoundary = index == 0 || !char.IsLetterOrDigit(text[index - 1]);
            
            // Check word boundary after
            var afterBoundary = index + word.Length >= text.Length || 
                                !char.IsLetterOrDigit(text[index + word.Length]);
            
            if (beforeBoundary && afterBoundary)
            {
                return true;
            }
            
            // A rejected occurrence is skipped by its full length. Only letters and digits count
            // as word characters, so "set" matches in "set-up" but not in "sets".
            index += word.Length;
        }
        return false;
    }

    /// <summary>
    /// Extracts pattern matches from text.
    /// </summary>
    protected static List<string> ExtractPatternMatches(string text, Regex pattern)
    {
        var matches = new List<string>();
        foreach (Match match in pattern.Matches(text))
        {
            // Duplicates are dropped with case-sensitive equality, and the first-occurrence order
            // is kept.
            if (!matches.Contains(match.Value))
            {
                matches.Add(match.Value);
            }
        }
        return matches;
    }
}

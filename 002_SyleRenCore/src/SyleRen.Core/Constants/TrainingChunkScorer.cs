using System;
using System.Text.RegularExpressions;

namespace SyleRen.Core.Constants;

/// <summary>
/// Scores chunks based on whether they contain training/instructional content.
///
/// This is a lightweight pre-filter before expensive LLM classification.
/// </summary>
public static class TrainingChunkScorer
{
    /// <summary>
    /// High confidence terms (+3 points each)
    /// </summary>
    private static readonly string[] HighConfidenceIndicators = {
        // Explicit training language
        "you will learn", "learning objective", "by the end of this", "after completing this",
        "will be able to", "this lesson", "this module", "this course",
        // Training document language
        "training manual", "training guide", "quiz", "test", "exam", "assessment",
        "certification", "competency", "OJT checklist", "CBT", "new hire", "onboarding"
    };

    /// <summary>
    /// Medium confidence terms (+2 points each) - instructional language
    /// </summary>
    private static readonly string[] MediumConfidenceIndicators = {
        "learn", "teach", "train", "educate", "instruct", "understand", "explain",
        "describe", "demonstrate", "practice", "exercise", "example", "scenario",
        "objective", "goal", "skill", "competent", "mentor", "coach", "shadow",
        "observe", "how to", "how do i", "how do you", "how can i",
        "what is the procedure", "what are the steps"
    };

    /// <summary>
    /// Low confidence terms (+1 point each) - procedural content with instructional context
    /// </summary>
    private static readonly string[] LowConfidenceIndicators = {
        "step", "procedure", "guide", "remember", "note", "important", "tip",
        "safety", "hazard", "caution", "warning", "adjust", "adjusting", "adjustment"
    };

    /// <summary>
    /// Negative indicators (-2 penalty each) - maintenance/operational content
    /// </summary>
    private static readonly string[] NegativeIndicators = {
        "work order", "job plan", "scheduled maintenance", "PM due", "calibration due", "replace immediately",
        "part number", "consumable", "rebuild", "overhaul",
        "production data", "yield", "wafer count", "lot"
    };

    /// <summary>
    /// Score a chunk for training relevance.
    /// Higher scores indicate the chunk is more likely to be training content.
    ///
    /// Scoring:
    /// - High confidence terms: +3 each
    /// - Medium confidence terms: +2 each
    /// - Low confidence terms: +1 each
    /// - Negative indicators: -2 each
    /// </summary>
    /// <param name="chunkText">The text chunk to score.</param>
    /// <returns>Composite score indicating training relevance.</returns>
    public static int ScoreChunk(string chunkText)
    {
        // Null, empty or whitespace text scores 0, which is below the default threshold of 5.
        if (string.IsNullOrWhiteSpace(chunkText))
        {
            return 0;
        }

        // The IgnoreCase option, not this lowercasing, is what lets mixed-case indicators such as
        // "CBT", "OJT checklist" and "PM due" match.
        var lowerText = chunkText.ToLowerInvariant();
        var score = 0;

        // High confidence indicators
        foreach (var indicator in HighConfidenceIndicators)
        {
            // The \b boundaries stop "test" from matching "testing" and "lot" from matching
            // "pilot". Regex.Escape keeps characters such as '-' literal. Phrases are still
            // checked on their own, so "you will learn" scores 3 here and 2 more through "learn"
            // in the medium tier.
            var pattern = $@"\b{Regex.Escape(indicator)}\b";
            if (Regex.IsMatch(lowerText, pattern, RegexOptions.IgnoreCase))
            {
                // Each indicator adds at most once per chunk, however often it appears. For
                // example, "This lesson has a quiz on each step" scores "this lesson" 3 + "quiz" 3
                // + "step" 1 = 7.
                score += 3;
            }
        }

        // Medium confidence indicators
        foreach (var indicator in MediumConfidenceIndicators)
        {
            var pattern = $@"\b{Regex.Escape(indicator)}\b";
            if (Regex.IsMatch(lowerText, pattern, RegexOptions.IgnoreCase))
            {
                score += 2;
            }
        }

        // Low confidence indicators
        foreach (var indicator in LowConfidenceIndicators)
        {
            var pattern = $@"\b{Regex.Escape(indicator)}\b";
            if (Regex.IsMatch(lowerText, pattern, RegexOptions.IgnoreCase))
            {
                score += 1;
            }
        }

        // Negative indicators
        foreach (var indicator in NegativeIndicators)
        {
            var pattern = $@"\b{Regex.Escape(indicator)}\b";
            if (Regex.IsMatch(lowerText, pattern, RegexOptions.IgnoreCase))
            {
                // The score can go below zero. If all 14 negative indicators match, the penalty is
                // -28.
                score -= 2;
            }
        }

        return score;
    }

    /// <summary>
    /// Quick check if chunk is likely training content.
    /// </summary>
    /// <param name="chunkText">Text to check.</param>
    /// <param name="threshold">Score threshold for classification.</param>
    /// <returns>True if score meets or exceeds threshold.</returns>
    public static bool IsTrainingChunk(string chunkText, int threshold = 5)
    {
        // The threshold is inclusive, so a chunk scoring exactly 5 counts as training by default.
        return ScoreChunk(chunkText) >= threshold;
    }
}

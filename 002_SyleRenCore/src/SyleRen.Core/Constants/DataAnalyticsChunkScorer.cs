/*
 * Scores a chunk for data-analytics content with the same pipeline as the alarm scorer: weighted
 * keyword lists, each entry counted once, then regex bonuses. Statistical figures such as "Cpk =
 * 1.33" add 5 plus one per match, and two or more percentages add 3. IsDataAnalyticsChunk only
 * compares the total with a threshold. All members are static and keep no mutable state, so calls
 * do not affect each other.
 */
using System.Text.RegularExpressions;

namespace SyleRen.Core.Constants;

/// <summary>
/// Scores chunks for data analytics content: KPIs, metrics, trends, SPC and reports.
/// Same weights as the other domain scorers: high +4, medium +2, low +1, negative -3, plus structural bonuses.
/// </summary>
public static class DataAnalyticsChunkScorer
{
    // Percentages: "92.5%", "OEE 78 %"
    private static readonly Regex PercentagePattern = new(
        @"\b\d{1,3}(\.\d+)?\s?%",
        RegexOptions.Compiled);

    // Statistical figures: "Cpk = 1.33", "sigma: 0.02", "mean 4.5", "R² 0.91"
    private static readonly Regex StatisticPattern = new(
        @"\b(Cpk|Cp|Ppk|sigma|std\s?dev|mean|median|average|R2|R²|UCL|LCL|MTBF|MTTR)\s*[=:]?\s*\d+(\.\d+)?",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    private static readonly string[] HighConfidenceIndicators =
    {
        "KPI", "key performance indicator", "OEE", "overall equipment effectiveness", "MTBF", "MTTR",
        "yield analysis", "yield trend", "trend chart", "control chart", "SPC", "statistical process control",
        "Cpk", "Ppk", "process capability", "pareto", "histogram", "scatter plot", "correlation",
        "regression", "standard deviation", "dashboard", "utilization rate", "throughput rate",
        "data analysis", "root cause analysis", "wafers per hour", "WPH"
    };

    private static readonly string[] MediumConfidenceIndicators =
    {
        "metric", "metrics", "trend", "chart", "graph", "report", "statistics", "statistical",
        "average", "mean", "median", "variance", "sigma", "percentile", "distribution", "outlier",
        "yield", "throughput", "utilization", "availability", "uptime", "downtime", "performance", "baseline"
    };

    private static readonly string[] LowConfidenceIndicators =
    {
        "data", "daily", "weekly", "monthly", "total", "count", "rate", "ratio", "compare", "increase", "decrease"
    };

    // Content that is NOT analytics
    private static readonly string[] NegativeIndicators =
    {
        "you will learn", "this lesson", "quiz", "part number", "torque spec", "remove the cover",
        "stream function", "alarm code", "error code", "handoff notes"
    };

    /// <summary>
    /// Compute a numeric score for a chunk of text to determine if it is data analytics content.
    /// </summary>
    public static int ScoreChunk(string chunkText)
    {
        // Blank input scores 0 before any list or regex is checked.
        if (string.IsNullOrWhiteSpace(chunkText))
            return 0;

        var lowerText = chunkText.ToLowerInvariant();
        var score = 0;

        score += ScoreIndicators(lowerText, HighConfidenceIndicators, 4);
        score += ScoreIndicators(lowerText, MediumConfidenceIndicators, 2);
        score += ScoreIndicators(lowerText, LowConfidenceIndicators, 1);
        // Lesson, parts and alarm or error-code phrases subtract 3 each, so text that the alarm
        // scorer favours is pushed down here and can end below zero.
        score += ScoreIndicators(lowerText, NegativeIndicators, -3);

        // STRONG BONUS for statistical figures
        var statMatches = StatisticPattern.Matches(chunkText);
        // Example: "Cpk = 1.33, mean 4.5" matches twice, adding 7. Cpk is tried before Cp in the
        // alternation, so the match is not cut short. With "cpk" (+4) and "mean" (+2), the chunk
        // scores 13.
        if (statMatches.Count > 0)
            score += 5 + statMatches.Count;

        // BONUS for several percentages (a table of rates)
        if (PercentagePattern.Matches(chunkText).Count >= 2)
            score += 3;

        return score;
    }

    public static bool IsDataAnalyticsChunk(string chunkText, int threshold = 6)
    {
        // Example: "OEE 78% vs 82% target" gets 4 for "oee" and 3 for its two percentages, 7 in
        // all, which clears the default threshold of 6.
        return ScoreChunk(chunkText) >= threshold;
    }

    private static int ScoreIndicators(string lowerText, string[] indicators, int scorePerMatch)
    {
        var score = 0;
        foreach (var indicator in indicators)
        {
            var lowerIndicator = indicator.ToLowerInvariant();
            // Multi-word entries match as substrings and single words need boundaries, so "OEE" is
            // found in "oee 78%" but not inside a longer alphanumeric word.
            if (indicator.Contains(' ') ? lowerText.Contains(lowerIndicator) : ContainsWord(lowerText, lowerIndicator))
                score += scorePerMatch;
        }
        return score;
    }

    private static bool ContainsWord(string text, string word)
    {
        var index = 0;
        while ((index = text.IndexOf(word, index, StringComparison.OrdinalIgnoreCase)) >= 0)
        {
            var validStart = index == 0 || !char.IsLetterOrDigit(text[index - 1]);
            var validEnd = index + word.Length >= text.Length || !char.IsLetterOrDigit(text[index + word.Length]);
            if (validStart && validEnd)
                return true;
            // A rejected hit is skipped by the word's length before searching again, and the loop
            // ends when IndexOf returns -1.
            index += word.Length;
        }
        return false;
    }
}

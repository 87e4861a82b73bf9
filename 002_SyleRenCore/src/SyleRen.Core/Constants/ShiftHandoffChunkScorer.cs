using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SyleRen.Core.Constants;

/// <summary>
/// Scores chunks based on whether they contain shift handoff operational content.
/// Uses keyword density and terminology from industry shift handoff best practices.
///
/// Sources:
/// - Fab shift handoff reports
/// - Pass-down procedures
/// - Equipment status reports
/// - Production shift logs
/// </summary>
public static class ShiftHandoffChunkScorer
{
    /// <summary>
    /// High confidence terms (+4 points each) - Shift handoff specific terminology
    /// </summary>
    private static readonly string[] HighConfidenceIndicators = {
        // Shift handoff explicitly
        "shift handoff", "shift hand-off", "shift turnover", "pass down", "passdown", "pass-down",
        "pass down notes", "shift report", "shift summary", "shift log",
        "incoming shift", "outgoing shift", "relief shift", "end of shift", "start of shift",
        "shift change", "handover notes", "turnover notes", "shift notes",

        // Shift communication
        "next shift", "previous shift", "for your information", "heads up", "be aware",
        "watch out for", "continuing from", "left off at", "picked up from", "shift brief",
        "shift debrief",

        // Equipment status communication
        "equipment status", "tool status", "fab status", "current status", "status summary",
        "status update", "tools running", "tools down", "tools in PM",

        // Issue communication
        "pending items", "action items", "follow up required", "still waiting", "awaiting",
        "outstanding", "needs attention", "requires follow-up", "to be continued", "TBC",
        "carry over"
    };

    /// <summary>
    /// Medium confidence terms (+2 points each)
    /// </summary>
    private static readonly string[] MediumConfidenceIndicators = {
        // Shift terms
        "shift", "handoff", "turnover", "passdown", "briefing", "day shift", "night shift",
        "swing shift", "graveyard", "A shift", "B shift", "C shift", "D shift",

        // Status terms
        "status", "update", "summary", "overview", "report", "running", "down", "idle",
        "offline", "online",

        // Issue terms
        "issue", "problem", "concern", "abnormal", "unusual", "noticed", "observed",
        "encountered", "occurred", "intermittent", "recurring", "escalated",

        // Resolution terms
        "action", "completed", "performed", "attempted", "resolved", "fixed", "cleared",
        "addressed", "pending", "ongoing", "in progress", "waiting",

        // Production terms
        "lot", "batch", "wafer", "WIP", "production", "throughput", "output", "processed",
        "completed lots",

        // Notification
        "FYI", "note", "heads up", "reminder", "important", "attention", "please", "ensure",
        "verify", "check"
    };

    /// <summary>
    /// Low confidence terms (+1 point each)
    /// </summary>
    private static readonly string[] LowConfidenceIndicators = {
        // Time
        "today", "tonight", "yesterday", "tomorrow", "morning", "afternoon", "evening",
        "overnight",

        // General equipment
        "tool", "equipment", "system", "area", "bay", "operator", "engineer", "tech",
        "FSE", "called", "contacted", "notified", "informed"
    };

    /// <summary>
    /// Negative indicators (-3 penalty each) - Content that suggests NOT shift handoff operational
    /// </summary>
    private static readonly string[] NegativeIndicators = {
        "PM procedure", "calibration procedure", "step 1", "LOTO", "work order", "job plan",
        "maintenance task", "alarm code", "error code", "fault code",
        "troubleshooting guide", "TSG", "root cause analysis", "you will learn",
        "this lesson", "this module", "quiz", "test", "certification", "objective",
        "recipe parameter", "process parameter", "setpoint",
        "deposition rate", "etch rate", "uniformity target",
        "S1F1", "S2F41", "HSMS", "SVID", "CEID", "GEM state"
    };

    /// <summary>
    /// Regex pattern for shift indicators.
    /// </summary>
    private static readonly Regex ShiftPattern = new Regex(
        @"\b(day|night|swing|grave|graveyard|[ABC])\s*shift\b",
        RegexOptions.IgnoreCase | RegexOptions.Compiled
    );

    /// <summary>
    /// Regex pattern for timestamp indicators.
    /// </summary>
    private static readonly Regex TimeStampPattern = new Regex(
        @"\b(\d{1,2}:\d{2}\s*(AM|PM)?|\d{4}\s*hrs?)\b",
        RegexOptions.IgnoreCase | RegexOptions.Compiled
    );

    /// <summary>
    /// Regex pattern for tool status indicators.
    /// </summary>
    private static readonly Regex ToolStatusPattern = new Regex(
        @"\b(tool\s*(down|up|running|idle|PM|qual)|down\s*since|up\s*at)\b",
        RegexOptions.IgnoreCase | RegexOptions.Compiled
    );

    /// <summary>
    /// Regex pattern for lot/wafer references.
    /// </summary>
    private static readonly Regex LotPattern = new Regex(
        @"\b(lot|batch|wip)\s*[#:]?\s*[\w-]+\b",
        RegexOptions.IgnoreCase | RegexOptions.Compiled
    );

    /// <summary>
    /// Regex pattern for action items in handoffs.
    /// </summary>
    private static readonly Regex ActionItemPattern = new Regex(
        @"\b(TODO|action|follow\s*up|pending|need\s*to)\s*[:|-]",
        RegexOptions.IgnoreCase | RegexOptions.Compiled
    );

    /// <summary>
    /// Score a chunk for shift handoff identification.
    /// Higher scores indicate the chunk is more likely to be shift handoff operational content.
    ///
    /// Scoring:
    /// - High confidence terms: +4 each
    /// - Medium confidence terms: +2 each
    /// - Low confidence terms: +1 each
    /// - Negative indicators: -3 each
    /// - Pattern matches (shift refs, timestamps, tool status, lots): varied bonuses
    /// </summary>
    /// <param name="chunkText">The text chunk to score.</param>
    /// <returns>Composite score indicating shift handoff relevance.</returns>
    public static int ScoreChunk(string chunkText)
    {
        // Null, empty and whitespace-only text score 0 without running any list or pattern.
        if (string.IsNullOrWhiteSpace(chunkText))
        {
            return 0;
        }

        // Lists are matched against this lowered copy, while the regexes run on the original text
        // with IgnoreCase, so letter case does not change the score.
        var lowerText = chunkText.ToLowerInvariant();
        // The total has no floor; negative indicators can push it below zero, which fails any
        // positive threshold.
        var score = 0;

        // High confidence indicators
        score += ScoreIndicators(lowerText, HighConfidenceIndicators, 4);

        // Medium confidence indicators
        score += ScoreIndicators(lowerText, MediumConfidenceIndicators, 2);

        // Low confidence indicators
        score += ScoreIndicators(lowerText, LowConfidenceIndicators, 1);

        // Negative indicators
        score += ScoreIndicators(lowerText, NegativeIndicators, -3);

        // Pattern matches
        if (ShiftPattern.IsMatch(chunkText))
        {
            // Example: "night shift" alone scores 9: this bonus 5, plus medium "shift" 2 and
            // medium "night shift" 2, already above the default threshold of 6.
            score += 5; // Shift designation is highly specific
        }

        // At least two separate times are required, such as "06:00" and "1400 hrs"; a single
        // timestamp adds nothing.
        if (TimeStampPattern.Matches(chunkText).Count >= 2)
        {
            score += 4; // Multiple timestamps suggest log/handoff
        }

        if (ToolStatusPattern.IsMatch(chunkText))
        {
            score += 4; // Tool status references
        }

        // The "#" or ":" and the spaces are optional, so "lot 42", "lot#A-17" and "WIP: X1" all
        // count.
        if (LotPattern.IsMatch(chunkText))
        {
            score += 3; // Lot references
        }

        // The keyword must be followed, after optional spaces, by ':', '|' or '-', so "Action:
        // call FSE" counts but "action needed" does not.
        if (ActionItemPattern.IsMatch(chunkText))
        {
            score += 4; // Action item patterns
        }

        // Structural signals
        if (HasHandoffStructure(lowerText))
        {
            score += 5;
        }

        if (HasStatusListStructure(lowerText))
        {
            // Needs three different status words, e.g. "running", "idle" and "offline".
            score += 4;
        }

        // Every weight above is repeated in GetScoreBreakdown, which rebuilds the total from its
        // parts; change both together or its TotalScore will disagree with this result.
        return score;
    }

    /// <summary>
    /// Count indicator matches and calculate score contribution.
    /// </summary>
    /// <param name="lowerText">Lowercase text to search in.</param>
    /// <param name="indicators">Array of indicator strings to search for.</param>
    /// <param name="scorePerMatch">Score to add per matched indicator.</param>
    /// <returns>Total score contribution from these indicators.</returns>
    private static int ScoreIndicators(string lowerText, string[] indicators, int scorePerMatch)
    {
        // Each indicator contributes once however often it appears, so "down ... down" adds 2, not
        // 4.
        var score = 0;

        foreach (var indicator in indicators)
        {
            // Terms containing a space match as plain substrings, while single words go through
            // the boundary check, so "lot" is not found inside "slot". Overlapping entries all
            // score: "shift handoff" earns high 4 plus medium "shift" 2 and medium "handoff" 2, a
            // total of 8. "heads up" is in both the high and medium lists, so it alone adds 6.
            if (indicator.Contains(' '))
            {
                // Multi-word term - simple contains for technical terms
                if (lowerText.Contains(indicator.ToLowerInvariant()))
                {
                    score += scorePerMatch;
                }
            }
            else
            {
                // Single-word - boundary check
                if (ContainsWord(lowerText, indicator.ToLowerInvariant()))
                {
                    score += scorePerMatch;
                }
            }
        }

        return score;
    }

    /// <summary>
    /// Check if text contains the specified word with boundary checks.
    /// </summary>
    /// <param name="text">Text to search in.</param>
    /// <param name="word">Word to search for.</param>
    /// <returns>True if word found with word boundaries.</returns>
    private static bool ContainsWord(string text, string word)
    {
        var index = 0;
        // The comparison ignores case as well, so a word still matches if the caller passes text
        // that was not lowered.
        while ((index = text.IndexOf(word, index, StringComparison.OrdinalIgnoreCase)) >= 0)
        {
            var charBeforeIndex = index - 1;
            var charAfterIndex = index + word.Length;
            var charBefore = (charBeforeIndex >= 0) ? text[charBeforeIndex] : ' ';
            var charAfter = (charAfterIndex < text.Length) ? text[charAfterIndex] : ' ';

            // Any character that is not a letter or digit ends a word, so punctuation, '-' and '_'
            // count as boundaries: "down" is found in "tool-down" and "down_time" but not in
            // "download".
            var isBeforeBoundary = (charBeforeIndex < 0) || !char.IsLetterOrDigit(charBefore);
            var isAfterBoundary = (charAfterIndex >= text.Length) || !char.IsLetterOrDigit(charAfter);

            if (isBeforeBoundary && isAfterBoundary)
            {
                return true;
            }

            // A rejected hit resumes the search after that occurrence, so a later standalone one
            // is still found, as in "downstream, down".
            index += word.Length;
        }

        return false;
    }

    /// <summary>
    /// Check for handoff document structure.
    /// </summary>
    /// <param name="lowerText">Lowercase text to check.</param>
    /// <returns>True if handoff structure present.</returns>
    private static bool HasHandoffStructure(string lowerText)
    {
        // Look for common handoff document patterns
        var markers = new[] { "issue", "action", "pending", "status", "completed", "note", "follow up", "fyi" };
        var markerCount = 0;

        foreach (var marker in markers)
        {
            // Markers match as substrings followed by ':' or ' :', and each marker counts once, so
            // two lines starting "issue:" give only one.
            if (lowerText.Contains(marker + ":") || lowerText.Contains(marker + " :"))
            {
                markerCount++;
            }
        }

        // Example: "Issue: pump fault" and "Status: down" make two markers and earn the bonus; one
        // marker alone never does.
        return markerCount >= 2;
    }

    /// <summary>
    /// Check for status list structure (multiple tool status lines).
    /// </summary>
    /// <param name="lowerText">Lowercase text to check.</param>
    /// <returns>True if status list structure present.</returns>
    private static bool HasStatusListStructure(string lowerText)
    {
        var statusWords = new[] { "running", "down", "idle", "pm", "qual", "offline", "online", "waiting" };
        // Status words are found as plain substrings with no word boundary, and each counts once,
        // so three different words are needed.
        return statusWords.Count(s => lowerText.Contains(s)) >= 3;
    }

    /// <summary>
    /// Quick check if chunk is likely shift handoff content.
    /// </summary>
    /// <param name="chunkText">Text to check.</param>
    /// <param name="threshold">Score threshold for classification.</param>
    /// <returns>True if score meets or exceeds threshold.</returns>
    public static bool IsShiftHandoffChunk(string chunkText, int threshold = 6)
    {
        // The default of 6 matches the default in ShiftHandoffScoreBreakdown.IsShiftHandoff, which
        // its ToString uses; change both together.
        return ScoreChunk(chunkText) >= threshold;
    }

    /// <summary>
    /// Category keywords for categorizing shift handoff content.
    /// </summary>
    private static readonly Dictionary<string, string[]> CategoryKeywords = new()
    {
        ["Equipment Status"] = new[] { "tool status", "equipment status", "running", "down", "idle", "PM", "qual", "offline" },
        ["Production Status"] = new[] { "lot", "batch", "WIP", "production", "throughput", "output", "processed", "wafer count" },
        ["Issues & Problems"] = new[] { "issue", "problem", "concern", "abnormal", "intermittent", "recurring", "encountered" },
        ["Actions Taken"] = new[] { "completed", "performed", "fixed", "resolved", "cleared", "addressed", "attempted" },
        ["Pending Items"] = new[] { "pending", "outstanding", "waiting", "follow up", "TBC", "carry over", "ongoing" },
        ["Safety Notes"] = new[] { "safety", "caution", "warning", "hazard", "incident", "near miss", "EHS" },
        ["Escalations"] = new[] { "escalat", "engineer", "FSE", "vendor", "called", "contacted", "support" },
        ["Tool Down/Up"] = new[] { "tool down", "tool up", "down since", "brought up", "came back", "went down" }
    };

    /// <summary>
    /// Detect the primary shift handoff category from chunk content.
    /// </summary>
    /// <param name="chunkText">Text to categorize.</param>
    /// <returns>Category name or null if no clear category.</returns>
    public static string? DetectShiftHandoffCategory(string chunkText)
    {
        if (string.IsNullOrWhiteSpace(chunkText))
        {
            return null;
        }

        var lowerText = chunkText.ToLowerInvariant();
        string? bestCategory = null;
        var bestScore = 0;

        foreach (var kvp in CategoryKeywords)
        {
            var category = kvp.Key;
            var keywords = kvp.Value;

            // Keywords match as substrings, which lets the stem "escalat" cover "escalated" and
            // "escalation"; each keyword counts once however often it appears.
            var matchCount = keywords.Count(kw => lowerText.Contains(kw.ToLowerInvariant()));

            // Strict greater-than keeps the first category reached in enumeration when two
            // categories tie.
            if (matchCount > bestScore)
            {
                bestScore = matchCount;
                bestCategory = category;
            }
        }

        // The best category needs at least two distinct keyword hits; with fewer, null is returned
        // even if some category matched once.
        return bestScore >= 2 ? bestCategory : null;
    }

    /// <summary>
    /// Detect ALL matching shift handoff categories from chunk content.
    /// </summary>
    /// <param name="chunkText">Text to categorize.</param>
    /// <returns>Dictionary of category to match count.</returns>
    public static Dictionary<string, int> DetectAllShiftHandoffCategories(string chunkText)
    {
        // Blank input yields an empty dictionary, never null, so callers can enumerate it
        // directly.
        var result = new Dictionary<string, int>();

        if (string.IsNullOrWhiteSpace(chunkText))
        {
            return result;
        }

        var lowerText = chunkText.ToLowerInvariant();

        foreach (var kvp in CategoryKeywords)
        {
            var category = kvp.Key;
            var keywords = kvp.Value;

            var matchCount = keywords.Count(kw => lowerText.Contains(kw.ToLowerInvariant()));

            // Every category with at least one hit is included; unlike DetectShiftHandoffCategory
            // there is no minimum of two.
            if (matchCount >= 1)
            {
                result[category] = matchCount;
            }
        }

        return result;
    }

    /// <summary>
    /// Extract tool status information from shift handoff chunk.
    /// </summary>
    /// <param name="chunkText">Text to extract from.</param>
    /// <returns>Dictionary of tool ID to status.</returns>
    public static Dictionary<string, string> ExtractToolStatuses(string chunkText)
    {
        var result = new Dictionary<string, string>();

        if (string.IsNullOrWhiteSpace(chunkText))
        {
            return result;
        }

        // IgnoreCase lets the letter run match lowercase too. A tool ID is two or more letters, an
        // optional '-' or '_', then two or three digits, followed by ':' or '-' and a status word,
        // e.g. "ETCH-01: down".
        var statusPattern = new Regex(
            @"([A-Z]{2,}[-_]?\d{2,3})\s*[:\-]\s*(running|down|idle|PM|qual|offline|online|waiting)",
            RegexOptions.IgnoreCase
        );

        var matches = statusPattern.Matches(chunkText);

        foreach (Match m in matches)
        {
            // Upper-casing merges "etch-01" and "ETCH-01" into one key; the status keeps the
            // casing it had in the text.
            var toolId = m.Groups[1].Value.ToUpper();
            var status = m.Groups[2].Value;
            // When a tool appears more than once, the first status in the text wins and later ones
            // are ignored.
            if (!result.ContainsKey(toolId))
            {
                result[toolId] = status;
            }
        }

        return result;
    }

    /// <summary>
    /// Get detailed score breakdown for debugging/analysis.
    /// </summary>
    /// <param name="chunkText">Text to analyze.</param>
    /// <returns>Detailed breakdown of scoring.</returns>
    public static ShiftHandoffScoreBreakdown GetScoreBreakdown(string chunkText)
    {
        // Blank input gives an all-zero breakdown with empty lists and a null PrimaryCategory,
        // which ToString shows as "General Handoff".
        if (string.IsNullOrWhiteSpace(chunkText))
        {
            return new ShiftHandoffScoreBreakdown();
        }

        var lowerText = chunkText.ToLowerInvariant();
        // Each list keeps the indicators that matched, using the same space-versus-word rule and
        // the same weights as ScoreChunk.
        var breakdown = new ShiftHandoffScoreBreakdown();

        // Find matches for each category
        breakdown.HighConfidenceMatches = HighConfidenceIndicators.Where(i =>
            i.Contains(' ') ? lowerText.Contains(i.ToLower()) : ContainsWord(lowerText, i.ToLower())).ToList();

        breakdown.MediumConfidenceMatches = MediumConfidenceIndicators.Where(i =>
            i.Contains(' ') ? lowerText.Contains(i.ToLower()) : ContainsWord(lowerText, i.ToLower())).ToList();

        breakdown.LowConfidenceMatches = LowConfidenceIndicators.Where(i =>
            i.Contains(' ') ? lowerText.Contains(i.ToLower()) : ContainsWord(lowerText, i.ToLower())).ToList();

        breakdown.NegativeMatches = NegativeIndicators.Where(i =>
            i.Contains(' ') ? lowerText.Contains(i.ToLower()) : ContainsWord(lowerText, i.ToLower())).ToList();

        // Calculate scores
        breakdown.HighConfidenceScore = breakdown.HighConfidenceMatches.Count * 4;
        breakdown.MediumConfidenceScore = breakdown.MediumConfidenceMatches.Count * 2;
        breakdown.LowConfidenceScore = breakdown.LowConfidenceMatches.Count * 1;
        breakdown.NegativeScore = breakdown.NegativeMatches.Count * -3;

        // Pattern bonuses
        breakdown.HasShiftReference = ShiftPattern.IsMatch(chunkText);
        breakdown.HasTimestamps = TimeStampPattern.Matches(chunkText).Count >= 2;
        breakdown.HasToolStatus = ToolStatusPattern.IsMatch(chunkText);
        breakdown.HasLotReferences = LotPattern.IsMatch(chunkText);
        breakdown.HasActionItems = ActionItemPattern.IsMatch(chunkText);
        breakdown.HasHandoffStructure = HasHandoffStructure(lowerText);
        breakdown.HasStatusList = HasStatusListStructure(lowerText);

        // Same bonuses as ScoreChunk: 5 shift, 4 timestamps, 4 tool status, 3 lot, 4 action item,
        // 5 handoff structure, 4 status list, at most 29 in all.
        breakdown.StructuralBonus =
            (breakdown.HasShiftReference ? 5 : 0) +
            (breakdown.HasTimestamps ? 4 : 0) +
            (breakdown.HasToolStatus ? 4 : 0) +
            (breakdown.HasLotReferences ? 3 : 0) +
            (breakdown.HasActionItems ? 4 : 0) +
            (breakdown.HasHandoffStructure ? 5 : 0) +
            (breakdown.HasStatusList ? 4 : 0);

        breakdown.TotalScore = breakdown.HighConfidenceScore +
                              breakdown.MediumConfidenceScore +
                              breakdown.LowConfidenceScore +
                              breakdown.NegativeScore +
                              breakdown.StructuralBonus;

        // Categories
        breakdown.Categories = DetectAllShiftHandoffCategories(chunkText);
        // Category detection ignores the score, so a chunk can have a primary category while still
        // falling below the handoff threshold.
        breakdown.PrimaryCategory = DetectShiftHandoffCategory(chunkText);

        // Tool statuses
        breakdown.ToolStatuses = ExtractToolStatuses(chunkText);

        return breakdown;
    }
}

/// <summary>
/// Detailed score breakdown for shift handoff classification debugging.
/// </summary>
public class ShiftHandoffScoreBreakdown
{
    /// <summary>
    /// Score from high confidence indicators.
    /// </summary>
    public int HighConfidenceScore { get; set; }

    /// <summary>
    /// Score from medium confidence indicators.
    /// </summary>
    public int MediumConfidenceScore { get; set; }

    /// <summary>
    /// Score from low confidence indicators.
    /// </summary>
    public int LowConfidenceScore { get; set; }

    /// <summary>
    /// Negative score from matched negative indicators.
    /// </summary>
    public int NegativeScore { get; set; }

    /// <summary>
    /// Bonus from structural pattern matches.
    /// </summary>
    public int StructuralBonus { get; set; }

    /// <summary>
    /// Total combined score.
    /// </summary>
    public int TotalScore { get; set; }

    /// <summary>
    /// List of high confidence indicator matches.
    /// </summary>
    public List<string> HighConfidenceMatches { get; set; } = new();

    /// <summary>
    /// List of medium confidence indicator matches.
    /// </summary>
    public List<string> MediumConfidenceMatches { get; set; } = new();

    /// <summary>
    /// List of low confidence indicator matches.
    /// </summary>
    public List<string> LowConfidenceMatches { get; set; } = new();

    /// <summary>
    /// List of negative indicator matches.
    /// </summary>
    public List<string> NegativeMatches { get; set; } = new();

    /// <summary>
    /// Whether shift reference was found.
    /// </summary>
    public bool HasShiftReference { get; set; }

    /// <summary>
    /// Whether timestamps were found.
    /// </summary>
    public bool HasTimestamps { get; set; }

    /// <summary>
    /// Whether tool status was found.
    /// </summary>
    public bool HasToolStatus { get; set; }

    /// <summary>
    /// Whether lot references were found.
    /// </summary>
    public bool HasLotReferences { get; set; }

    /// <summary>
    /// Whether action items were found.
    /// </summary>
    public bool HasActionItems { get; set; }

    /// <summary>
    /// Whether handoff structure was found.
    /// </summary>
    public bool HasHandoffStructure { get; set; }

    /// <summary>
    /// Whether status list structure was found.
    /// </summary>
    public bool HasStatusList { get; set; }

    /// <summary>
    /// Category to match count mapping.
    /// </summary>
    public Dictionary<string, int> Categories { get; set; } = new();

    /// <summary>
    /// Primary detected category.
    /// </summary>
    public string? PrimaryCategory { get; set; }

    /// <summary>
    /// Tool statuses found.
    /// </summary>
    public Dictionary<string, string> ToolStatuses { get; set; } = new();

    /// <summary>
    /// Check if score meets threshold.
    /// </summary>
    /// <param name="threshold">Score threshold to check.</param>
    /// <returns>True if total score meets or exceeds threshold.</returns>
    public bool IsShiftHandoff(int threshold = 6) => TotalScore >= threshold;

    /// <inheritdoc/>
    public override string ToString()
    {
        // Entries print as "ID:status" joined by commas, e.g. "ETCH-01:down, CVD-12:idle".
        var toolStatusStr = ToolStatuses.Count > 0 ?
            string.Join(", ", ToolStatuses.Select(t => t.Key + ":" + t.Value)) : "None detected";

        // The verbatim string begins with a line break, so the report starts on its own line.
        return $@"
Shift Handoff Score Breakdown:
─────────────────────────────
High Confidence: +{this.HighConfidenceScore} ({this.HighConfidenceMatches.Count} matches)
Medium Confidence: +{this.MediumConfidenceScore} ({this.MediumConfidenceMatches.Count} matches)
Low Confidence: +{this.LowConfidenceScore} ({this.LowConfidenceMatches.Count} matches)
Negative: {this.NegativeScore} ({this.NegativeMatches.Count} matches)
Structural Bonus: +{this.StructuralBonus}
─────────────────────────────
Tool Statuses: {toolStatusStr}
TOTAL SCORE: {this.TotalScore}
IS SHIFT HANDOFF: {this.IsShiftHandoff()}
PRIMARY CATEGORY: {this.PrimaryCategory ?? "General Handoff"}
";
    }
}

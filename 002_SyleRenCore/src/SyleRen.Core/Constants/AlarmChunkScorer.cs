/*
 * Turns a chunk of text into an integer alarm-relevance score and, separately, into an optional
 * alarm category. ScoreChunk adds a fixed weight for each keyword-list entry found in the
 * lower-cased text, then adds regex bonuses for alarm codes and upper-case log state words, plus a
 * bonus when enough table-header words appear. IsAlarmChunk only compares that score with a
 * threshold. DetectAlarmCategory counts keyword hits per category and keeps the best one only with
 * at least two hits. All keyword matching goes through ScoreIndicators and ContainsWord, and the
 * class keeps no mutable state.
 */
using System.Text.RegularExpressions;

namespace SyleRen.Core.Constants;

/// <summary>
/// Scores chunks for alarm content: alarm codes, fault messages, alarm handling and recovery.
/// Same weights as the other domain scorers: high +4, medium +2, low +1, negative -3, plus structural bonuses.
/// </summary>
public static class AlarmChunkScorer
{
    // Alarm/error code tokens: "ALM-1234", "ALID 1001", "E-0042", "error code 0x1F", "alarm 5012"
    private static readonly Regex AlarmCodePattern = new(
        @"\b(ALM[-_]?\d{2,6}|ALID\s*[=:#]?\s*\d+|E[-_]\d{2,6}|(error|fault|alarm)\s+(code\s*)?[#:]?\s*(0x[0-9A-F]+|\d{2,6}))\b",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    // Alarm state words in upper case, as equipment logs print them
    private static readonly Regex AlarmStatePattern = new(
        @"\b(ALARM SET|ALARM CLEAR(ED)?|ALARM ACTIVE|FAULT|ABORTED|INTERLOCK TRIPPED)\b",
        RegexOptions.Compiled);

    /// <summary>
    /// ScoreIndicators lower-cases each entry, so "EMO" and "S5F1" are looked for as "emo" and
    /// "s5f1". Multi-word entries match as plain substrings, while single words need word
    /// boundaries.
    /// </summary>
    private static readonly string[] HighConfidenceIndicators =
    {
        "alarm code", "alarm id", "alarm text", "alarm list", "alarm history", "alarm log",
        "alarm set", "alarm clear", "alarm cleared", "alarm reset", "alarm recovery", "alarm description",
        "error code", "error message", "fault code", "fault message", "fault condition",
        "interlock tripped", "interlock alarm", "abort", "emergency stop", "EMO",
        "possible cause", "probable cause", "corrective action", "recovery procedure",
        "S5F1", "ALID", "ALCD", "ALTX"
    };

    private static readonly string[] MediumConfidenceIndicators =
    {
        "alarm", "alarms", "error", "fault", "warning", "failure", "failed", "timeout", "tripped",
        "out of range", "out of tolerance", "exceeded", "over temperature", "overpressure", "leak",
        "acknowledge", "reset", "clear", "cause", "symptom", "troubleshoot", "diagnose", "recover"
    };

    private static readonly string[] LowConfidenceIndicators =
    {
        "check", "verify", "sensor", "interlock", "limit", "threshold", "status", "stopped",
        "operator", "notify", "message", "code"
    };

    // Content that is NOT alarm handling
    private static readonly string[] NegativeIndicators =
    {
        "you will learn", "this lesson", "quiz", "certification",
        "recipe parameter", "process window", "lot history", "wafer map",
        "shift summary", "handoff notes", "OEE", "trend chart"
    };

    /// <summary>
    /// Every keyword here goes through ContainsWord, multi-word ones included, so "out of
    /// tolerance" must have non-alphanumeric characters on both sides. One phrase can feed two
    /// categories, as "leak" (Vacuum) does inside "gas leak" (Gas).
    /// </summary>
    private static readonly Dictionary<string, string[]> CategoryKeywords = new()
    {
        ["Process Alarms"] = new[] { "process", "recipe", "endpoint", "deposition", "etch", "out of tolerance" },
        ["Equipment Alarms"] = new[] { "equipment", "module", "controller", "power", "motor", "drive" },
        ["Safety Alarms"] = new[] { "safety", "emergency stop", "emo", "smoke", "fire", "door open" },
        ["Interlock Alarms"] = new[] { "interlock", "tripped", "bypass", "door", "cover" },
        ["Communication Alarms"] = new[] { "communication", "host", "hsms", "secs", "timeout", "link" },
        ["Sensor Alarms"] = new[] { "sensor", "signal", "reading", "out of range", "feedback" },
        ["Vacuum Alarms"] = new[] { "vacuum", "pump", "base pressure", "leak", "foreline" },
        ["Temperature Alarms"] = new[] { "temperature", "over temperature", "heater", "thermocouple", "chiller" },
        ["Pressure Alarms"] = new[] { "pressure", "overpressure", "manometer", "gauge", "psi" },
        ["Gas Alarms"] = new[] { "gas", "mfc", "flow", "toxic", "gas leak" },
        ["Robot Alarms"] = new[] { "robot", "arm", "end effector", "teach", "collision" },
        ["Handler Alarms"] = new[] { "handler", "load port", "foup", "carrier", "wafer transfer" }
    };

    /// <summary>
    /// Compute a numeric score for a chunk of text to determine if it is alarm content.
    /// </summary>
    public static int ScoreChunk(string chunkText)
    {
        // Null, empty or whitespace input scores 0 without running any list or regex.
        if (string.IsNullOrWhiteSpace(chunkText))
            return 0;

        var lowerText = chunkText.ToLowerInvariant();
        var score = 0;

        // Each entry adds its weight at most once, however often it occurs. Example: "Alarm code
        // ALM-1234: check sensor" gets 4 ("alarm code") + 2 ("alarm") + 3 ("check", "sensor",
        // "code") = 9 so far.
        score += ScoreIndicators(lowerText, HighConfidenceIndicators, 4);
        score += ScoreIndicators(lowerText, MediumConfidenceIndicators, 2);
        score += ScoreIndicators(lowerText, LowConfidenceIndicators, 1);
        score += ScoreIndicators(lowerText, NegativeIndicators, -3);

        // STRONG BONUS for explicit alarm codes
        var codeMatches = AlarmCodePattern.Matches(chunkText);
        // The regex runs on the original text: one code gives +6 and three give +8. The example
        // above has one match, "ALM-1234", which brings it to 15.
        if (codeMatches.Count > 0)
            score += 5 + codeMatches.Count;

        // This pattern has no IgnoreCase, so only upper-case forms such as "ALARM SET" earn the
        // +3, and the example's "Alarm code" does not.
        if (AlarmStatePattern.IsMatch(chunkText))
            score += 3;

        // BONUS for an alarm table (code / description / cause / action columns)
        if (HasAlarmTableStructure(lowerText))
            score += 4;

        return score;
    }

    /// <summary>
    /// With the default of 6, "alarm code" alone scores 4 + 2 + 1 = 7 and passes, while a chunk
    /// holding only one negative phrase scores -3.
    /// </summary>
    public static bool IsAlarmChunk(string chunkText, int threshold = 6)
    {
        return ScoreChunk(chunkText) >= threshold;
    }

    /// <summary>
    /// Detect the primary alarm category (at least two keyword matches), or null.
    /// </summary>
    public static string? DetectAlarmCategory(string chunkText)
    {
        if (string.IsNullOrWhiteSpace(chunkText))
            return null;

        var lowerText = chunkText.ToLowerInvariant();
        string? bestCategory = null;
        var bestScore = 0;

        // A category replaces the current best only with strictly more hits, so on a tie the one
        // enumerated first is kept. Example: "vacuum pump leak" hits vacuum, pump and leak, giving
        // Vacuum Alarms with 3.
        foreach (var (category, keywords) in CategoryKeywords)
        {
            var matchCount = keywords.Count(k => ContainsWord(lowerText, k));
            if (matchCount > bestScore)
            {
                bestScore = matchCount;
                bestCategory = category;
            }
        }

        // A best of a single hit is treated as no category and returns null.
        return bestScore >= 2 ? bestCategory : null;
    }

    private static bool HasAlarmTableStructure(string lowerText)
    {
        var headers = new[] { "alarm", "code", "description", "cause", "action", "severity", "recovery" };
        // This uses substring Contains, not ContainsWord, so "alarms" or "codes" also count. Any
        // four of the seven words add the +4 bonus.
        return headers.Count(h => lowerText.Contains(h)) >= 4;
    }

    private static int ScoreIndicators(string lowerText, string[] indicators, int scorePerMatch)
    {
        var score = 0;
        foreach (var indicator in indicators)
        {
            var lowerIndicator = indicator.ToLowerInvariant();
            // Single words go through ContainsWord, so "error" is not found inside "errors".
            if (indicator.Contains(' ') ? lowerText.Contains(lowerIndicator) : ContainsWord(lowerText, lowerIndicator))
                score += scorePerMatch;
        }
        return score;
    }

    private static bool ContainsWord(string text, string word)
    {
        var index = 0;
        // A hit counts only if the characters on both sides are not letters or digits. Hyphens and
        // punctuation act as boundaries, so "alm" is found in "alm-1234".
        while ((index = text.IndexOf(word, index, StringComparison.OrdinalIgnoreCase)) >= 0)
        {
            var validStart = index == 0 || !char.IsLetterOrDigit(text[index - 1]);
            var validEnd = index + word.Length >= text.Length || !char.IsLetterOrDigit(text[index + word.Length]);
            if (validStart && validEnd)
                return true;
            // After a rejected hit the search resumes past it. In "alarms alarm" the first "alarm"
            // fails on the "s", the scan restarts at index 5, and the occurrence at 7 is accepted.
            index += word.Length;
        }
        return false;
    }
}

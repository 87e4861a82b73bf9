/*
 * Rates how strongly a text chunk deals with SECS/GEM equipment communication and tags it with
 * topic categories. ScoreChunk adds weighted hits from four term lists to fixed bonuses from
 * regexes. The term lists are matched on a lowercased copy, using word boundaries for single words
 * and plain substrings for phrases, while the regexes run on the original text. IsSecsGemChunk
 * compares that score with a threshold. GetScoreBreakdown recomputes the same pieces one by one
 * and adds category counts from DetectAllSecsGemCategories and DetectSecsGemCategory. All state is
 * static and only read, so the methods need no setup and can be called in any order.
 */
using System.Text.RegularExpressions;

namespace SyleRen.Core.Constants;

public static class SecsGemChunkScorer
{
    // SECS-II stream function pattern (S#F# as standalone token, word-bounded)
    private static readonly Regex StreamFunctionPattern = new(
        @"\bS\d{1,2}F\d{1,3}\b",
        RegexOptions.Compiled);

    // SEMI standard reference pattern (E5, E30, E37, E40, E87, E90, E94, E116, E157)
    private static readonly Regex SemiStandardPattern = new(
        @"\bE\d{1,3}(-\d{4})?\b",
        RegexOptions.Compiled);

    // SECS message data items (SVID, CEID, ECID, ALID, etc.) - word-bounded
    private static readonly Regex DataItemIdPattern = new(
        @"\b(SVID|CEID|ECID|ALID|RCMD|PPID|RPTID|VID)\s*[=:]?\s*\d+",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    // GEM State patterns
    private static readonly Regex GemStatePattern = new(
        @"\b(EQUIPMENT_OFFLINE|ATTEMPT_ONLINE|HOST_OFFLINE|ONLINE_LOCAL|ONLINE_REMOTE|IDLE|PROCESSING|PAUSED)\b",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    // SECS-II data types (the one-letter A, B and L only in SML form, <A ...> or A[n], not as words)
    private static readonly Regex SecsDataTypePattern = new(
        @"<(A|B|L)\b|\b(A|B|L)\s*\[\d*\]|\b(BO|U[124]|I[124]|F[48])\s*(\[\d*\])?\b",
        RegexOptions.Compiled);

    // High confidence - distinctive SECS/GEM terms
    private static readonly string[] HighConfidenceIndicators =
    {
        // SECS-I / SECS-II
        "SECS message", "SECS-I", "SECS-II", "SECS/GEM", "SECS GEM",
        
        // GEM state model
        "GEM compliance", "GEM state", "GEM model",
        
        // HSMS
        "HSMS", "HSMS-SS", "HSMS-GS", "high speed message",
        
        // Stream functions
        "stream function", "primary message", "secondary message",
        
        // Host/equipment communication
        "host communication", "equipment communication",
        
        // State machine states
        "control state", "communication state", "spooling state",
        "EQUIPMENT_OFFLINE", "ATTEMPT_ONLINE", "HOST_OFFLINE",
        "ONLINE_LOCAL", "ONLINE_REMOTE",
        
        // LOCAL/REMOTE modes
        "LOCAL mode", "REMOTE mode", "GEM state machine",
        "state transition", "status variable",
        
        // SVID / CEID / ECID / ALID / RCMD
        "SVID", "collection event", "CEID", "equipment constant",
        "ECID", "alarm ID", "ALID", "remote command", "RCMD",
        "process program", "PPID", "report ID", "RPTID",
        "variable ID", "VID", "data variable", "DVVAL",
        
        // GEM300 / SEMI standards
        "SEMI E5", "SEMI E30", "SEMI E37", "SEMI E40",
        "SEMI E87", "SEMI E90", "SEMI E94", "SEMI E116", "SEMI E157",
        "SEMI standard", "GEM300",
        
        // Interface A
        "Interface A", "carrier ID", "carrier state",
        "substrate ID", "substrate state", "load port",
        
        // CMS (Carrier Management System)
        "CMS", "carrier management", "FOUP", "substrate tracking",
        "wafer map", "process job", "control job",
        
        // Job states
        "job state", "job command", "PRJobCreate", "PRJobStart",
        "CJCreate", "CJStart"
    };

    // Medium confidence - relevant but not definitive
    private static readonly string[] MediumConfidenceIndicators =
    {
        "host", "equipment", "message", "transaction",
        "reply", "request", "response", "acknowledge", "ACK", "NAK",
        "timeout", "T3", "T5", "T6", "T7", "T8",
        "connection", "establish", "separate", "linktest",
        "data collection", "event report", "trace data",
        "define report", "link report", "enable event", "disable event",
        "spool", "unspool", "purge", "process program", "PP",
        "PPBODY", "recipe download", "recipe upload", "PP select",
        "PP inquiry", "alarm report", "alarm enable", "alarm disable",
        "alarm list", "alarm set", "alarm clear", "remote control",
        "operator command", "terminal services", "terminal text",
        "terminal display", "operator input", "list",
        "ASCII", "binary", "boolean", "unsigned", "signed",
        "float", "double", "data item", "SML"
    };

    // Low confidence - could be SECS/GEM but also other contexts
    private static readonly string[] LowConfidenceIndicators =
    {
        "protocol", "interface", "communication", "message format",
        "header", "body", "stream", "function", "block",
        "byte", "length", "checksum",
        "session", "state", "transition", "trigger", "event", "action",
        "online", "offline", "local", "remote",
        "ID", "identifier", "name", "value", "format"
    };

    // Negative indicators - robot/camera/completely different protocols
    private static readonly string[] NegativeIndicators =
    {
        // Robot
        "robot command", "Brooks command", "Cognex command",
        "RS232", "RS485", "serial port", "TCP socket",
        
        // Prealigner
        "prealigner", "end effector", "teach point",
        
        // Recipe (different context)
        "recipe parameter", "process parameter", "chamber temperature", "gas flow",
        "RF power", "deposition rate", "etch rate",
        
        // Maintenance
        "PM schedule", "preventive maintenance", "calibration procedure",
        "LOTO", "rebuild", "replace part",
        
        // Training
        "you will learn", "this lesson", "quiz", "certification"
    };

    // Category keywords
    private static readonly Dictionary<string, string[]> CategoryKeywords = new()
    {
        ["HSMS Communication"] = new[]
        {
            "hsms", "connection", "linktest", "establish",
            "separate", "T3", "T5", "T6", "T7", "T8"
        },
        ["Stream Functions"] = new[]
        {
            "S1F", "S2F", "S5F", "S6F", "S7F", "S10F", "S14F", "S15F", "S16F",
            "stream", "function"
        },
        ["GEM State Model"] = new[]
        {
            "control state", "communication state",
            "online", "offline", "local", "remote",
            "state machine"
        },
        ["Data Collection"] = new[]
        {
            "SVID", "CEID", "report", "event",
            "trace", "data collection", "RPTID"
        },
        ["Equipment Constants"] = new[]
        {
            "ECID", "equipment constant",
            "parameter", "configuration"
        },
        ["Alarms (SECS)"] = new[]
        {
            "ALID", "alarm report",
            "alarm enable", "alarm list", "S5F"
        },
        ["Remote Commands"] = new[]
        {
            "RCMD", "remote command",
            "S2F41", "S2F49", "HCMD",
            "operator command"
        },
        ["Recipe Management"] = new[]
        {
            "PPID", "process program",
            "PP", "recipe download", "recipe upload",
            "S7F"
        },
        ["Carrier/Substrate"] = new[]
        {
            "E87", "E90", "carrier", "substrate",
            "FOUP", "load port", "CMS", "wafer map"
        },
        ["Process Job"] = new[]
        {
            "E40", "E94", "process job",
            "control job", "PRJob", "CJ"
        },
        ["Spooling"] = new[]
        {
            "spool", "unspool", "purge",
            "S6F11", "spooling"
        }
    };

    /// <summary>
    /// Adds four weighted term-list tallies and up to six regex bonuses, and the result can go
    /// below zero because negative terms subtract. For example, "HSMS linktest timeout" gives 4 for
    /// HSMS and 2 each for linktest and timeout, a total of 8 with no regex bonus.
    /// </summary>
    public static int ScoreChunk(string chunkText)
    {
        // Null, empty or whitespace-only input scores 0 and never reaches the regexes.
        if (string.IsNullOrWhiteSpace(chunkText))
            return 0;

        // Term lists use this lowercased copy, but the regexes below run on the original
        // chunkText. The case-sensitive patterns for stream functions, SEMI references and data
        // types therefore need upper-case letters such as S1F1 or E87.
        var lowerText = chunkText.ToLowerInvariant();
        var score = 0;

        // Score based on indicator matches
        score += ScoreIndicators(lowerText, HighConfidenceIndicators, 4);
        // Each entry counts at most once however often it appears, so a term repeated ten times
        // adds the same as one mention.
        score += ScoreIndicators(lowerText, MediumConfidenceIndicators, 2);
        score += ScoreIndicators(lowerText, LowConfidenceIndicators, 1);
        // Negative terms subtract 3 apiece and can pull the total below zero.
        score += ScoreIndicators(lowerText, NegativeIndicators, -3);

        // STRONG BONUS for SECS-II stream functions (S#F# pattern)
        var streamMatches = StreamFunctionPattern.Matches(chunkText);
        // Unlike the term lists, every regex match counts, repeats included: "S1F1 ... S1F2 ...
        // S1F1" has 3 matches and adds 6 + 3*2 = 12.
        if (streamMatches.Count > 0)
        {
            score += 6 + (streamMatches.Count * 2); // Big bonus for stream functions
        }

        // STRONG BONUS for SEMI standard references (E# pattern)
        if (SemiStandardPattern.IsMatch(chunkText))
            score += 4;

        // STRONG BONUS for data item IDs (SVID, CEID, ECID, ALID, etc.)
        var dataItemMatches = DataItemIdPattern.Matches(chunkText);
        // This pattern ignores case and needs digits after the keyword, optionally after = or :.
        // "SVID 100, CEID=5" gives two matches and adds 5 + 2 = 7, while a bare "SVID" earns only
        // its term-list points.
        if (dataItemMatches.Count > 0)
            score += 5 + dataItemMatches.Count;

        // BONUS for GEM state patterns
        if (GemStatePattern.IsMatch(chunkText))
            score += 4;

        // BONUS for SECS data types
        if (SecsDataTypePattern.IsMatch(chunkText))
            score += 3;

        // BONUS for SECS message structure terms
        if (HasMessageStructure(lowerText))
            score += 5;

        // The GEM state bonus ignores case, so everyday words such as idle, processing or paused
        // anywhere in the text add 4 to this total.
        return score;
    }

    /// <summary>
    /// Returns scorePerMatch times the number of distinct entries found. Entries containing a space
    /// use substring search, and single words need letter/digit boundaries. So "PP" is not found
    /// inside "support" and "ID" does not fire on "SVID".
    /// </summary>
    private static int ScoreIndicators(string lowerText, string[] indicators, int scorePerMatch)
    {
        var score = 0;

        foreach (var indicator in indicators)
        {
            // Only a space decides the split, so entries like "SECS-II" or "SECS/GEM" go through
            // ContainsWord. The boundary test there still accepts them because it checks the
            // characters beside the entry, not those inside it.
            if (indicator.Contains(' '))
            {
                // Phrase matching
                if (lowerText.Contains(indicator.ToLowerInvariant()))
                    score += scorePerMatch;
            }
            else
            {
                // Word boundary matching
                if (ContainsWord(lowerText, indicator.ToLowerInvariant()))
                    score += scorePerMatch;
            }
        }

        return score;
    }

    /// <summary>
    /// Finds word where neither neighbour is a letter or digit. Punctuation and underscore count as
    /// boundaries, so "local" is found in "online_local" but "t3" is not found in "t30". The word
    /// must be non-empty, because an empty word makes IndexOf return the same position and index
    /// never advances.
    /// </summary>
    private static bool ContainsWord(string text, string word)
    {
        var index = 0;
        while ((index = text.IndexOf(word, index, StringComparison.OrdinalIgnoreCase)) >= 0)
        {
            // A match at position 0 or at the very end has no neighbour on that side and counts as
            // bounded.
            var validStart = index == 0 || !char.IsLetterOrDigit(text[index - 1]);
            var validEnd = index + word.Length >= text.Length || !char.IsLetterOrDigit(text[index + word.Length]);

            if (validStart && validEnd)
                return true;

            // After a rejected candidate the search resumes past it, so a later standalone
            // occurrence is still found.
            index += word.Length;
        }
        return false;
    }

    /// <summary>
    /// Grants the +5 structure bonus when at least three of the seven terms occur as plain
    /// substrings, so "length" inside "wavelength" counts. Header, body, block and length are also
    /// low-tier entries, so one text can earn points for them twice.
    /// </summary>
    private static bool HasMessageStructure(string lowerText)
    {
        // Check for typical SECS/GEM structure indicators
        var structureIndicators = new[]
        {
            "header", "body", "w-bit", "system bytes", "device id",
            "block", "length"
        };

        return structureIndicators.Count(i => lowerText.Contains(i)) >= 3;
    }

    /// <summary>
    /// A lone "S1F1" scores 6 + 2 = 8 and passes the default of 6, while a text whose only hit is
    /// one high-tier term scores 4 and fails. Blank text scores 0, so it passes only with a
    /// threshold of 0 or lower.
    /// </summary>
    public static bool IsSecsGemChunk(string chunkText, int threshold = 6)
    {
        return ScoreChunk(chunkText) >= threshold;
    }

    // Detect primary SECS/GEM category
    public static string? DetectSecsGemCategory(string chunkText)
    {
        if (string.IsNullOrWhiteSpace(chunkText))
            return null;

        var lowerText = chunkText.ToLowerInvariant();
        string? bestCategory = null;
        var bestScore = 0;

        // Keywords are found by raw substring search without word boundaries, so short ones such
        // as "PP", "CJ" or "T3" also hit inside longer words.
        foreach (var (category, keywords) in CategoryKeywords)
        {
            var matchCount = keywords.Count(k => lowerText.Contains(k.ToLowerInvariant()));
            // Strict greater-than keeps the earlier category, in the dictionary's enumeration
            // order, when two tie.
            if (matchCount > bestScore)
            {
                bestScore = matchCount;
                bestCategory = category;
            }
        }

        // Needs at least two distinct keywords in one category. "S5F1 alarm report" scores 2 for
        // Alarms (SECS) through "alarm report" and "s5f", against 1 each for Stream Functions and
        // Data Collection, so Alarms (SECS) is returned.
        return bestScore >= 2 ? bestCategory : null;
    }

    // Detect all matching SECS/GEM categories
    public static Dictionary<string, int> DetectAllSecsGemCategories(string chunkText)
    {
        // Each category with at least one hit is keyed to its distinct-keyword count, and blank
        // input gives an empty dictionary rather than null.
        var results = new Dictionary<string, int>();

        if (string.IsNullOrWhiteSpace(chunkText))
            return results;

        var lowerText = chunkText.ToLowerInvariant();

        foreach (var (category, keywords) in CategoryKeywords)
        {
            var matchCount = keywords.Count(k => lowerText.Contains(k.ToLowerInvariant()));
            if (matchCount > 0)
                results[category] = matchCount;
        }

        return results;
    }

    // Extract stream function references (S#F#)
    public static List<string> ExtractStreamFunctions(string chunkText)
    {
        var results = new List<string>();

        if (string.IsNullOrWhiteSpace(chunkText))
            return results;

        // Matches are case-sensitive and so already upper-case. Duplicates are dropped and
        // first-seen order is kept, so "S1F1 S2F41 S1F1" yields S1F1 then S2F41.
        var matches = StreamFunctionPattern.Matches(chunkText);
        foreach (Match match in matches)
        {
            if (!results.Contains(match.Value.ToUpper()))
                results.Add(match.Value.ToUpper());
        }

        return results;
    }

    // Get detailed score breakdown
    public static SecsGemScoreBreakdown GetScoreBreakdown(string chunkText)
    {
        // Blank input returns a breakdown with no properties set, the same case in which
        // ScoreChunk returns 0.
        if (string.IsNullOrWhiteSpace(chunkText))
            return new SecsGemScoreBreakdown();

        var lowerText = chunkText.ToLowerInvariant();
        var breakdown = new SecsGemScoreBreakdown();

        // Track individual matches
        breakdown.HighConfidenceMatches = HighConfidenceIndicators.Where(i => 
            i.Contains(' ') ? lowerText.Contains(i.ToLower()) : ContainsWord(lowerText, i.ToLower())).ToList();
        // Each list applies the same phrase-or-word rule as ScoreIndicators, so the lists show
        // exactly which entries were scored.
        breakdown.MediumConfidenceMatches = MediumConfidenceIndicators.Where(i => 
            i.Contains(' ') ? lowerText.Contains(i.ToLower()) : ContainsWord(lowerText, i.ToLower())).ToList();
        breakdown.LowConfidenceMatches = LowConfidenceIndicators.Where(i => 
            i.Contains(' ') ? lowerText.Contains(i.ToLower()) : ContainsWord(lowerText, i.ToLower())).ToList();
        breakdown.NegativeMatches = NegativeIndicators.Where(i => 
            i.Contains(' ') ? lowerText.Contains(i.ToLower()) : ContainsWord(lowerText, i.ToLower())).ToList();

        // These weights copy those passed to ScoreIndicators in ScoreChunk, and changing one
        // without the other makes TotalScore differ from ScoreChunk.
        breakdown.HighConfidenceScore = breakdown.HighConfidenceMatches.Count * 4;
        breakdown.MediumConfidenceScore = breakdown.MediumConfidenceMatches.Count * 2;
        breakdown.LowConfidenceScore = breakdown.LowConfidenceMatches.Count;
        breakdown.NegativeScore = breakdown.NegativeMatches.Count * -3;

        // Structural bonuses
        breakdown.StreamFunctions = ExtractStreamFunctions(chunkText);
        breakdown.HasSemiStandards = SemiStandardPattern.IsMatch(chunkText);
        breakdown.HasDataItemIds = DataItemIdPattern.IsMatch(chunkText);
        breakdown.HasGemStates = GemStatePattern.IsMatch(chunkText);
        breakdown.HasSecsDataTypes = SecsDataTypePattern.IsMatch(chunkText);
        breakdown.HasMessageStructure = HasMessageStructure(lowerText);

        // Uses the raw match count, not the deduplicated StreamFunctions list, so "S1F1 S1F1"
        // lists one entry but earns 6 + 2*2 = 10.
        var streamMatchCount = StreamFunctionPattern.Matches(chunkText).Count;
        var streamBonus = streamMatchCount > 0 ? 6 + (streamMatchCount * 2) : 0;
        var dataItemCount = DataItemIdPattern.Matches(chunkText).Count;
        // The amounts and conditions match ScoreChunk. HasDataItemIds only records that a match
        // exists, while the bonus adds 5 plus the number of matches.
        breakdown.StructuralBonus =
            streamBonus +
            (breakdown.HasSemiStandards ? 4 : 0) +
            (dataItemCount > 0 ? 5 + dataItemCount : 0) +
            (breakdown.HasGemStates ? 4 : 0) +
            (breakdown.HasSecsDataTypes ? 3 : 0) +
            (breakdown.HasMessageStructure ? 5 : 0);

        // Equals ScoreChunk for the same text only while both methods keep the same weights and
        // bonuses.
        breakdown.TotalScore = breakdown.HighConfidenceScore + breakdown.MediumConfidenceScore + 
            breakdown.LowConfidenceScore + breakdown.NegativeScore + breakdown.StructuralBonus;

        // Category detection
        breakdown.Categories = DetectAllSecsGemCategories(chunkText);
        // This separate pass can return null even when Categories is non-empty, since it needs two
        // keyword hits in a single category.
        breakdown.PrimaryCategory = DetectSecsGemCategory(chunkText);

        return breakdown;
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SyleRen.Core.Constants;

/// <summary>
/// Scores document chunks based on I/O signal density and terminology.
/// Used to identify chunks with high I/O technical content for targeted retrieval.
/// </summary>
public static class IOChunkScorer
{
    // ============================================================
    // HIGH CONFIDENCE INDICATORS (4 points each)
    // ============================================================
    private static readonly string[] HighConfidenceIndicators = new string[]
    {
        // Core I/O Terms
        "digital input", "digital output", "analog input", "analog output",
        "DI/DO", "AI/AO", "discrete I/O",
        
        // Equipment Configuration
        "I/O configuration", "I/O mapping", "I/O assignment", "I/O table", 
        "I/O list", "input signal", "output signal", "signal mapping",
        
        // Variables
        "data variable", "DVID", "status variable", "SVID", "event variable", 
        "EVID", "variable ID", "VID", "equipment variable", "process variable",
        "variable mapping", "variable definition",
        
        // Interlocks & Safety
        "interlock", "interlock logic", "interlock configuration", "safety interlock",
        "process interlock", "hardware interlock", "interlock bypass", "interlock override",
        "interlock chain", "permissive", "permissive logic", "permissive signal",
        
        // Diagnostics
        "signal diagnostic", "signal troubleshoot", "signal state", "signal status",
        "signal monitor", "signal trace", "I/O diagnostic", "I/O status", "I/O force",
        
        // PLC/Controller
        "PLC input", "PLC output", "PLC I/O", "I/O module", "I/O card", 
        "I/O rack", "I/O chassis", "controller I/O", "motion I/O",
        
        // Safety
        "safety input", "safety output", "E-stop circuit", "emergency stop",
        "safety relay", "safety PLC", "light curtain", "door switch", "safety mat"
    };

    // ============================================================
    // MEDIUM CONFIDENCE INDICATORS (2 points each)
    // ============================================================
    private static readonly string[] MediumConfidenceIndicators = new string[]
    {
        // General I/O
        "input", "output", "I/O", "signal", "channel", "DI", "DO", "AI", "AO",
        "discrete", "analog",
        
        // State terms
        "high", "low", "on", "off", "active", "inactive", "true", "false",
        "open", "closed", "energized", "de-energized", "rising edge", "falling edge",
        "pulse", "latch",
        
        // Sensors & Devices
        "sensor", "switch", "proximity", "limit switch", "photoelectric",
        "encoder", "resolver", "transducer", "thermocouple", "RTD", "pressure sensor",
        "flow sensor",
        
        // Addressing
        "bit", "register", "word", "byte", "address", "tag", "point", 
        "module", "slot", "rack",
        
        // Electrical
        "voltage", "current", "VDC", "VAC", "mA", "24V", "0-10V", "4-20mA",
        
        // Control
        "relay", "solenoid", "interlock", "permissive", "bypass", "override",
        "enable", "disable", "inhibit", "block"
    };

    // ============================================================
    // LOW CONFIDENCE INDICATORS (1 point each)
    // ============================================================
    private static readonly string[] LowConfidenceIndicators = new string[]
    {
        // General status terms (also used elsewhere, hence lower confidence)
        "status", "state", "condition", "monitor", "check",
        
        // Wiring & Connection
        "wire", "wiring", "terminal", "connector", "pin", "cable", "harness",
        "ground", "shield",
        
        // Logic
        "logic", "AND", "OR", "NOT", "XOR", "ladder", "rung", "branch",
        "coil", "contact"
    };

    // ============================================================
    // NEGATIVE INDICATORS (-3 points each)
    // ============================================================
    private static readonly string[] NegativeIndicators = new string[]
    {
        // Process Recipe (not I/O)
        "recipe parameter", "process recipe", "deposition rate", "etch rate",
        "uniformity", "film thickness",
        
        // Communication Protocols (not I/O signals)
        "S1F1", "S2F41", "HSMS", "GEM state", "stream function",
        "host communication", "SECS message",
        
        // Maintenance (not I/O)
        "PM schedule", "preventive maintenance", "calibration procedure",
        "rebuild", "overhaul", "LOTO",
        
        // Course Content (not I/O)
        "you will learn", "this lesson", "quiz", "certification"
    };

    // ============================================================
    // CATEGORY KEYWORDS for sub-categorization
    // ============================================================
    private static readonly Dictionary<string, string[]> CategoryKeywords = new()
    {
        ["Digital I/O"] = new[] { "digital input", "digital output", "DI", "DO", "discrete", "bit", "on", "off" },
        ["Analog I/O"] = new[] { "analog input", "analog output", "AI", "AO", "0-10V", "4-20mA", "scaling" },
        ["DVID/SVID/EVID"] = new[] { "DVID", "SVID", "EVID", "VID", "data variable", "status variable", "event variable" },
        ["Interlocks"] = new[] { "interlock", "permissive", "safety", "bypass", "override", "chain", "logic" },
        ["Signal Diagnostics"] = new[] { "diagnostic", "troubleshoot", "monitor", "trace", "force", "status" },
        ["PLC/Controller"] = new[] { "PLC", "controller", "ladder", "rung", "module", "rack", "slot" },
        ["Safety I/O"] = new[] { "safety", "E-stop", "emergency", "light curtain", "door switch", "safety relay" },
        ["Sensors"] = new[] { "sensor", "switch", "proximity", "photoelectric", "encoder", "transducer" },
        ["Wiring/Electrical"] = new[] { "wire", "wiring", "terminal", "voltage", "current", "ground", "cable" }
    };

    // ============================================================
    // REGEX PATTERNS
    // ============================================================
    
    /// <summary>Pattern for I/O addresses like DI001, DO12, AI-005</summary>
    private static readonly Regex IOAddressPattern = new(
        @"\b(DI|DO|AI|AO|DIO)[:\-_]?\s*\d{1,4}\b",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);
    
    /// <summary>Pattern for SEMI variable IDs like DVID=1234, SVID 5678</summary>
    private static readonly Regex VariableIdPattern = new(
        @"\b(DVID|SVID|EVID|VID)(?:\b\s*[=:\-]?\s*[\w\d]+|\d+)\b",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);
    
    /// <summary>Pattern for signal names with underscores like INTERLOCK_ACTIVE, PROC_COMPLETE</summary>
    private static readonly Regex SignalNamePattern = new(
        @"\b[A-Z]{2,}[_][A-Z0-9_]{2,}\b",
        RegexOptions.Compiled);
    
    /// <summary>Pattern for bit/register notation like bit 5, register #10</summary>
    private static readonly Regex BitRegisterPattern = new(
        @"\b(bit|register|word|byte)\s*[#:]?\s*\d+\b",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);
    
    /// <summary>Pattern for voltage/current ranges like 0-10V, 4-20mA</summary>
    private static readonly Regex SignalRangePattern = new(
        @"\b(\d+[-–]\d+\s*(V|mA|VDC|VAC)|\d+\s*(VDC|VAC|mA))\b",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Scores a chunk based on I/O signal density and terminology.
    /// </summary>
    /// <param name="chunkText">The text content of the chunk.</param>
    /// <returns>An integer score representing I/O signal density.</returns>
    public static int ScoreChunk(string chunkText)
    {
        // Empty or whitespace-only text scores 0, which is below the default threshold of 6.
        if (string.IsNullOrWhiteSpace(chunkText))
            return 0;

        var lowerText = chunkText.ToLowerInvariant();
        int score = 0;

        // High confidence indicators (+4 each)
        score += ScoreIndicators(lowerText, HighConfidenceIndicators, 4);
        
        // Medium confidence indicators (+2 each)
        score += ScoreIndicators(lowerText, MediumConfidenceIndicators, 2);
        
        // Low confidence indicators (+1 each)
        score += ScoreIndicators(lowerText, LowConfidenceIndicators, 1);
        
        // Negative indicators (-3 each)
        score += ScoreIndicators(lowerText, NegativeIndicators, -3);

        // ============================================================
        // STRUCTURAL BONUS POINTS
        // ============================================================
        
        // I/O Address patterns (DI001, DO002, etc.) - STRONG SIGNAL
        var ioAddressMatches = IOAddressPattern.Matches(chunkText);
        // The bonus is 5 plus one per match, repeats included, so three addresses add 8. The
        // pattern takes one to four digits after an optional ":", "-" or "_" and spaces. "DI001",
        // "do 12" and "AI-005" match, but "DI12345" does not.
        if (ioAddressMatches.Count > 0)
            score += 5 + ioAddressMatches.Count;
        
        // SEMI Variable IDs (DVID=1234)
        var variableIdMatches = VariableIdPattern.Matches(chunkText);
        // The part after the name accepts any word characters, not only digits, so "SVID list"
        // matches as well as "DVID=1234".
        if (variableIdMatches.Count > 0)
            score += 5 + variableIdMatches.Count;
        
        // Multiple signal names
        var signalNameMatches = SignalNamePattern.Matches(chunkText);
        // Regexes run on the original text, not lowerText, because SignalNamePattern has no
        // IgnoreCase and matches only uppercase names such as INTERLOCK_ACTIVE. Lowercasing first
        // would drop this bonus. Three matches are needed, and repeats of the same name count
        // toward them.
        if (signalNameMatches.Count >= 3)
            score += 4;
        
        // Bit/Register references
        if (BitRegisterPattern.IsMatch(chunkText))
            score += 3;
        
        // Signal ranges
        if (SignalRangePattern.IsMatch(chunkText))
            score += 3;
        
        // I/O Table structure
        if (HasIOTableStructure(lowerText))
            score += 5;
        
        // Interlock logic structure
        if (HasInterlockStructure(lowerText))
            score += 4;

        // The total can be negative: a chunk containing only "quiz" and "this lesson" returns -6.
        return score;
    }

    /// <summary>
    /// Counts occurrences of indicator terms in text with word boundary matching.
    /// </summary>
    private static int ScoreIndicators(string lowerText, string[] indicators, int scorePerMatch)
    {
        int score = 0;
        
        // Each indicator adds its weight at most once however often it occurs, so the score
        // reflects how many distinct terms appear, not their frequency. Terms listed in two tiers
        // stack: "interlock" or "permissive" alone gives 4 + 2 = 6, which already meets the
        // default threshold.
        foreach (var indicator in indicators)
        {
            // Use word boundary matching to avoid partial matches
            // e.g., "input" shouldn't match "unput"
            if (indicator.Contains(' '))
            {
                // Multi-word phrase - use contains
                if (lowerText.Contains(indicator.ToLowerInvariant()))
                    score += scorePerMatch;
            }
            else
            {
                // Single word - check word boundaries
                if (ContainsWord(lowerText, indicator.ToLowerInvariant()))
                    score += scorePerMatch;
            }
        }
        
        return score;
    }

    /// <summary>
    /// Checks if text contains a word with proper word boundaries.
    /// </summary>
    private static bool ContainsWord(string text, string word)
    {
        int index = 0;
        while ((index = text.IndexOf(word, index, StringComparison.OrdinalIgnoreCase)) >= 0)
        {
            // A neighbour counts as a boundary when it is not a letter or digit, so underscores
            // and punctuation separate words: "DI" is found in "DI_READY" and in "di-1".
            bool startOk = index == 0 || !char.IsLetterOrDigit(text[index - 1]);
            // A hit that ends at the last character has no following character to check, which the
            // first test guards.
            bool endOk = index + word.Length >= text.Length || !char.IsLetterOrDigit(text[index + word.Length]);
            
            if (startOk && endOk)
                return true;
            
            // Skip past the rejected hit so the search moves forward and the loop ends.
            index += word.Length;
        }
        return false;
    }

    /// <summary>
    /// Checks if text has I/O table structure (column headers like Address, Signal, Type).
    /// </summary>
    private static bool HasIOTableStructure(string lowerText)
    {
        var columnIndicators = new[]
        {
            "address", "signal", "type", "description", "name", "point", 
            "channel", "module"
        };
        
        // These are plain substring checks with no word boundaries and no column order. "name"
        // inside "rename" counts, and any three of the eight words anywhere in the chunk qualify:
        // "address", "signal" and "description" together give +5.
        int columnCount = columnIndicators.Count(c => lowerText.Contains(c));
        return columnCount >= 3; // At least 3 column headers suggests a table
    }

    /// <summary>
    /// Checks if text has interlock logic structure.
    /// </summary>
    private static bool HasInterlockStructure(string lowerText)
    {
        // The spaces are part of each pattern, so "and" at the start or end of the text, or before
        // punctuation, is not counted.
        bool hasLogic = lowerText.Contains(" and ") || lowerText.Contains(" or ") || 
                       lowerText.Contains(" not ") || lowerText.Contains(" if ");
        bool hasInterlock = lowerText.Contains("interlock") || lowerText.Contains("permissive");
        bool hasSignal = lowerText.Contains("signal") || lowerText.Contains("input") || 
                        lowerText.Contains("output");
        
        // Any two of the three groups suffice, so "if" plus "input" earns +4 with no interlock
        // word at all.
        return (hasLogic ? 1 : 0) + (hasInterlock ? 1 : 0) + (hasSignal ? 1 : 0) >= 2;
    }

    /// <summary>
    /// Determines if a chunk qualifies as I/O content based on score threshold.
    /// </summary>
    /// <param name="chunkText">The text content of the chunk.</param>
    /// <param name="threshold">Minimum score threshold (default 6).</param>
    /// <returns>True if chunk is classified as I/O content.</returns>
    public static bool IsIOChunk(string chunkText, int threshold = 6)
    {
        // One high-confidence term plus one medium term gives 4 + 2 = 6 and qualifies. Adding one
        // negative term drops the score to 3.
        return ScoreChunk(chunkText) >= threshold;
    }

    /// <summary>
    /// Determines the primary I/O category of a chunk.
    /// </summary>
    /// <param name="chunkText">The text content of the chunk.</param>
    /// <returns>The primary category name or null if no strong category match.</returns>
    public static string? DetectIOCategory(string chunkText)
    {
        if (string.IsNullOrWhiteSpace(chunkText))
            return null;

        var lowerText = chunkText.ToLowerInvariant();
        string? bestCategory = null;
        int bestScore = 0;

        foreach (var (category, keywords) in CategoryKeywords)
        {
            int categoryScore = keywords.Count(kw => kw.Contains(' ') ? lowerText.Contains(kw.ToLowerInvariant()) : ContainsWord(lowerText, kw.ToLowerInvariant()));
            // Strict greater-than keeps the earlier category on a tie, so dictionary enumeration
            // order decides between equally scored categories.
            if (categoryScore > bestScore)
            {
                bestScore = categoryScore;
                bestCategory = category;
            }
        }

        // The winning category needs at least two distinct keyword hits. A single hit yields null.
        return bestScore >= 2 ? bestCategory : null;
    }

    /// <summary>
    /// Gets all matching I/O categories for a chunk.
    /// </summary>
    public static Dictionary<string, int> DetectAllIOCategories(string chunkText)
    {
        var results = new Dictionary<string, int>();
        
        if (string.IsNullOrWhiteSpace(chunkText))
            return results;

        var lowerText = chunkText.ToLowerInvariant();

        foreach (var (category, keywords) in CategoryKeywords)
        {
            int matchCount = keywords.Count(kw => kw.Contains(' ') ? lowerText.Contains(kw.ToLowerInvariant()) : ContainsWord(lowerText, kw.ToLowerInvariant()));
            // Categories with no hit are left out rather than stored as 0, so a missing key means
            // zero.
            if (matchCount >= 1)
            {
                results[category] = matchCount;
            }
        }

        return results;
    }

    /// <summary>
    /// Extracts I/O addresses from chunk text.
    /// </summary>
    /// <param name="chunkText">The text content of the chunk.</param>
    /// <returns>List of found I/O addresses.</returns>
    public static List<string> ExtractIOAddresses(string chunkText)
    {
        var results = new List<string>();
        
        if (string.IsNullOrWhiteSpace(chunkText))
            return results;

        var matches = IOAddressPattern.Matches(chunkText);
        foreach (Match m in matches)
        {
            // Addresses are uppercased before the duplicate check, so "di001" and "DI001" become
            // one entry. "DI-001" and "DI001" stay separate because the separator is kept.
            var upperValue = m.Value.ToUpper();
            if (!results.Contains(upperValue))
                results.Add(upperValue);
        }

        return results;
    }

    /// <summary>
    /// Extracts SEMI variable IDs from chunk text.
    /// </summary>
    public static List<string> ExtractVariableIds(string chunkText)
    {
        var results = new List<string>();
        
        if (string.IsNullOrWhiteSpace(chunkText))
            return results;

        var matches = VariableIdPattern.Matches(chunkText);
        foreach (Match m in matches)
        {
            // Unlike addresses, IDs are compared as matched, so "dvid=1" and "DVID=1" are kept as
            // two entries.
            if (!results.Contains(m.Value))
                results.Add(m.Value);
        }

        return results;
    }

    /// <summary>
    /// Gets detailed scoring breakdown for a chunk.
    /// </summary>
    public static IOScoreBreakdown GetScoreBreakdown(string chunkText)
    {
        // Empty input gives an all-zero breakdown with empty lists and a null PrimaryCategory,
        // matching ScoreChunk's 0.
        if (string.IsNullOrWhiteSpace(chunkText))
            return new IOScoreBreakdown();

        var lowerText = chunkText.ToLowerInvariant();
        var breakdown = new IOScoreBreakdown();

        // Count matches in each category
        breakdown.HighConfidenceMatches = HighConfidenceIndicators
            .Where(i => i.Contains(' ') ? lowerText.Contains(i.ToLower()) : ContainsWord(lowerText, i.ToLower()))
            .ToList();
        
        breakdown.MediumConfidenceMatches = MediumConfidenceIndicators
            .Where(i => i.Contains(' ') ? lowerText.Contains(i.ToLower()) : ContainsWord(lowerText, i.ToLower()))
            .ToList();
        
        breakdown.LowConfidenceMatches = LowConfidenceIndicators
            .Where(i => i.Contains(' ') ? lowerText.Contains(i.ToLower()) : ContainsWord(lowerText, i.ToLower()))
            .ToList();
        
        breakdown.NegativeMatches = NegativeIndicators
            .Where(i => i.Contains(' ') ? lowerText.Contains(i.ToLower()) : ContainsWord(lowerText, i.ToLower()))
            .ToList();

        // Calculate scores
        breakdown.HighConfidenceScore = breakdown.HighConfidenceMatches.Count * 4;
        breakdown.MediumConfidenceScore = breakdown.MediumConfidenceMatches.Count * 2;
        breakdown.LowConfidenceScore = breakdown.LowConfidenceMatches.Count * 1;
        breakdown.NegativeScore = breakdown.NegativeMatches.Count * -3;

        // Structural analysis
        breakdown.IOAddresses = ExtractIOAddresses(chunkText);
        // ExtractIOAddresses and ExtractVariableIds drop repeats, so the address and ID bonuses
        // here count distinct values, while ScoreChunk counts every match. A chunk with "DI001 ...
        // DI001" adds 7 there and 6 here.
        breakdown.VariableIds = ExtractVariableIds(chunkText);
        breakdown.HasSignalNames = SignalNamePattern.Matches(chunkText).Count >= 3;
        breakdown.HasBitRegisters = BitRegisterPattern.IsMatch(chunkText);
        breakdown.HasSignalRanges = SignalRangePattern.IsMatch(chunkText);
        breakdown.HasIOTable = HasIOTableStructure(lowerText);
        breakdown.HasInterlockLogic = HasInterlockStructure(lowerText);

        // Structural bonus calculation
        breakdown.StructuralBonus = 
            (breakdown.IOAddresses.Count > 0 ? 5 + breakdown.IOAddresses.Count : 0) +
            (breakdown.VariableIds.Count > 0 ? 5 + breakdown.VariableIds.Count : 0) +
            (breakdown.HasSignalNames ? 4 : 0) +
            (breakdown.HasBitRegisters ? 3 : 0) +
            (breakdown.HasSignalRanges ? 3 : 0) +
            (breakdown.HasIOTable ? 5 : 0) +
            (breakdown.HasInterlockLogic ? 4 : 0);

        // Apart from the distinct address and ID counts, this adds up the same terms ScoreChunk
        // does.
        breakdown.TotalScore = breakdown.HighConfidenceScore + breakdown.MediumConfidenceScore + 
            breakdown.LowConfidenceScore + breakdown.NegativeScore + breakdown.StructuralBonus;

        // Category detection
        breakdown.Categories = DetectAllIOCategories(chunkText);
        breakdown.PrimaryCategory = DetectIOCategory(chunkText);

        return breakdown;
    }
}

/// <summary>
/// Detailed scoring breakdown for I/O classification.
/// </summary>
public class IOScoreBreakdown
{
    public int HighConfidenceScore { get; set; }
    public int MediumConfidenceScore { get; set; }
    public int LowConfidenceScore { get; set; }
    public int NegativeScore { get; set; }
    public int StructuralBonus { get; set; }
    public int TotalScore { get; set; }
    
    public List<string> HighConfidenceMatches { get; set; } = new();
    public List<string> MediumConfidenceMatches { get; set; } = new();
    public List<string> LowConfidenceMatches { get; set; } = new();
    public List<string> NegativeMatches { get; set; } = new();
    
    public List<string> IOAddresses { get; set; } = new();
    public List<string> VariableIds { get; set; } = new();
    
    public bool HasSignalNames { get; set; }
    public bool HasBitRegisters { get; set; }
    public bool HasSignalRanges { get; set; }
    public bool HasIOTable { get; set; }
    public bool HasInterlockLogic { get; set; }
    
    public Dictionary<string, int> Categories { get; set; } = new();
    public string? PrimaryCategory { get; set; }

    /// <summary>
    /// Uses the same &gt;= comparison and default of 6 as IsIOChunk.
    /// </summary>
    public bool IsIO(int threshold = 6) => TotalScore >= threshold;

    public override string ToString()
    {
        var addrs = IOAddresses.Count > 0 ? string.Join(", ", IOAddresses.Take(5)) : "None";
        var vars = VariableIds.Count > 0 ? string.Join(", ", VariableIds.Take(5)) : "None";
        
        // IS I/O here always uses the default threshold of 6, whatever threshold a caller applies
        // elsewhere. At most the first five addresses and five IDs are listed.
        return $"I/O Score Breakdown:\r\n" +
               $"─────────────────────────────\r\n" +
               $"High Confidence: +{HighConfidenceScore} ({HighConfidenceMatches.Count} matches)\r\n" +
               $"Medium Confidence: +{MediumConfidenceScore} ({MediumConfidenceMatches.Count} matches)\r\n" +
               $"Low Confidence: +{LowConfidenceScore} ({LowConfidenceMatches.Count} matches)\r\n" +
               $"Negative: {NegativeScore} ({NegativeMatches.Count} matches)\r\n" +
               $"Structural Bonus: +{StructuralBonus}\r\n" +
               $"─────────────────────────────\r\n" +
               $"I/O Addresses: {addrs}\r\n" +
               $"Variable IDs: {vars}\r\n" +
               $"TOTAL SCORE: {TotalScore}\r\n" +
               $"IS I/O: {IsIO()}\r\n" +
               $"PRIMARY CATEGORY: {PrimaryCategory ?? "General I/O"}";
    }
}

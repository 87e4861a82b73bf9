using System.Text.RegularExpressions;

namespace SyleRen.Core.Constants;

/// <summary>
/// Classifies document chunks as maintenance-related using weighted scoring.
/// Used during document ingestion to pre-tag chunks for intelligent retrieval boosting.
/// 
/// PROBLEM SOLVED:
/// - Documents are chunked without knowledge of content type
/// - Vector search treats all chunks equally
/// - Maintenance queries surface non-maintenance chunks (trends, specs, troubleshooting)
/// 
/// SOLUTION:
/// - Score each chunk during ingestion based on maintenance indicators
/// - Query time: boost chunks above threshold, penalize known non-maintenance content
/// </summary>
public static class MaintenanceChunkScorer
{
    #region High Confidence Indicators (Strong Maintenance Signals)

    /// <summary>
    /// High-confidence maintenance phrases - strong indication of procedural content.
    /// Each match adds significant score.
    /// </summary>
    private static readonly string[] HighConfidenceIndicators = new[]
    {
        // === WORK INSTRUCTIONS / JOB PLANS ===
        "preventive maintenance", "preventative maintenance", "scheduled maintenance",
        "PM schedule", "PM procedure", "PM checklist", "PM due",
        "routine maintenance", "periodic maintenance", "planned maintenance",
        "daily PM", "weekly PM", "monthly PM", "quarterly PM",
        "annual PM", "semi-annual PM", "bi-weekly PM",
        
        // === ADJUSTMENT / TUNING / CONFIGURATION ===
        "adjust", "adjusting", "adjustment", "tune", "tuning", "trim",
        "configure", "configuration", "reconfigure", "setup", "set up",
        "alignment", "aligning", "focus adjustment",
        
        // === CALIBRATION ===
        "calibrate", "calibration", "how do i", "how to", "how can i", "how do you",
        "what is the procedure to", "what are the steps to",
        "calibration procedure", "calibration schedule",
        "calibration due", "calibration certificate", "recalibration", "cal due",
        "TC calibration", "thermocouple cal", "MFC calibration", "pressure calibration",
        "flow calibration", "position calibration",
        
        // === INSTALLATION QUALIFICATION / OPERATIONAL QUALIFICATION ===
        "installation qualification", "operational qualification", "performance qualification",
        "IQ protocol", "OQ protocol", "PQ protocol",
        "final acceptance test", "site acceptance test", "FAT procedure", "SAT procedure",
        "qualification protocol", "requalification", "baseline test",
        
        // === JOB PLAN / WORK ORDER ===
        "work order", "job plan", "maintenance task", "service order",
        "work instruction", "maintenance procedure", "service procedure",
        
        // === LOCKOUT/TAGOUT ===
        "lockout tagout", "lock out tag out", "LOTO procedure",
        "lockout procedure", "tagout procedure",
        "de-energize", "zero energy",
        "safety procedure", "isolation procedure",
        
        // === SPECIFIC EQUIPMENT PROCEDURES ===
        "pump rebuild", "pump overhaul", "turbo rebuild",
        "pump oil change", "foreline trap", "pump maintenance",
        
        // === UPGRADES / RETROFITS / MODIFICATIONS ===
        "upgrade procedure", "retrofit procedure", "modification procedure",
        "field change order", "FCO", "engineering change order", "ECO",
        "service bulletin"
    };

    #endregion

    #region Medium Confidence Indicators (Likely Maintenance)

    /// <summary>
    /// Medium confidence terms - likely maintenance but could appear in other contexts.
    /// </summary>
    private static readonly string[] MediumConfidenceIndicators = new[]
    {
        // === SERVICE / REPAIR ===
        "maintenance", "service", "repair", "replace", "rebuild", "overhaul",
        "inspection", "inspect", "check", "verify", "restore", "refurbish",
        "recondition", "recalibrate",
        
        // === CALIBRATION ===
        "zero", "span", "offset", "baseline", "deviation", "tolerance", "accuracy",
        
        // === QUALIFICATION ===
        "IQ", "OQ", "PQ", "FAT", "SAT",
        "qualification", "qualify", "acceptance", "commission", "buyoff", "sign-off",
        
        // === PART/COMPONENT KEYWORDS ===
        "part number", "spare part", "consumable", "replacement",
        "O-ring", "seal", "gasket", "filter", "electrode",
        "showerhead", "susceptor", "liner", "shield", "edge ring",
        "end effector", "gripper", "bearing", "belt",
        
        // === CLEANING ===
        "wet clean", "dry clean", "plasma clean",
        "chamber clean", "in-situ clean", "ex-situ clean",
        "purge", "flush", "seasoning", "conditioning", "bake out", "outgas",
        
        // === SAFETY ===
        "LOTO", "lockout", "tagout", "interlock test", "E-stop test",
        "safety check", "isolate", "de-energize",
        
        // === PUMP/VACUUM MAINTENANCE ===
        "pump service", "oil change", "leak check", "leak test",
        "foreline", "roughing pump", "turbo pump", "dry pump",
        "vacuum service", "pump down test",
        
        // === ROBOT/HANDLER MAINTENANCE ===
        "robot service", "teach point", "reteach", "robot calibration",
        "end effector replacement", "gripper replacement", "robot maintenance",
        "handler maintenance",
        
        // === PROCEDURAL INDICATORS ===
        "procedure", "SOP", "work instruction", "WI", "job plan",
        "step", "perform", "execute", "complete", "follow"
    };

    #endregion

    #region Low Confidence Indicators (Possibly Maintenance)

    /// <summary>
    /// Low confidence terms - could be maintenance but often appear elsewhere.
    /// Used in combination with other indicators.
    /// </summary>
    private static readonly string[] LowConfidenceIndicators = new[]
    {
        // === CLEANING ===
        "clean", "cleaning", "wipe", "rinse", "decontaminate",
        
        // === LUBRICATION ===
        "lubricate", "lubrication",
        
        // === WEAR ===
        "wear", "worn", "erosion", "degradation", "degraded",
        "lifetime", "end of life", "EOL", "service life",
        
        // === DRIFT ===
        "drift", "drifting", "trending", "deviation", "out of spec", "OOS",
        "baseline",
        
        // === INTERVAL ===
        "scheduled", "schedule", "interval", "frequency", "due", "overdue",
        "upcoming", "periodic",
        
        // === RETROFIT ===
        "upgrade", "retrofit", "modification", "bulletin", "update"
    };

    #endregion

    #region Negative Indicators (NOT Maintenance)

    /// <summary>
    /// Negative indicators - chunks containing these are likely NOT maintenance procedures.
    /// Each match SUBTRACTS from score.
    /// </summary>
    private static readonly string[] NegativeIndicators = new[]
    {
        // === ALARM RESPONSE ===
        "alarm triggered", "alarm active", "error occurred", "fault detected",
        "alarm code", "error code", "fault code", "ALID",
        
        // === TROUBLESHOOTING ===
        "troubleshoot", "troubleshooting", "TSG",
        "root cause", "diagnose", "diagnosis",
        
        // === TRAINING ===
        "you will learn", "this lesson", "this module", "this course",
        "learning objective", "objective", "by the end of this",
        "quiz", "test", "exam", "assessment", "certification",
        "trainee", "student", "instructor",
        
        // === PROCESS RECIPES ===
        "recipe parameter", "process parameter", "target value", "setpoint",
        "process specification", "nominal value",
        "deposition rate", "etch rate", "uniformity target",
        
        // === DATA ANALYSIS ===
        "yield", "production data", "wafer count", "lot",
        "throughput", "cycle time", "WIP"
    };

    #endregion

    /// <summary>
    /// Score a chunk for maintenance content.
    /// Returns a numeric score; higher = more likely maintenance.
    /// </summary>
    public static int ScoreChunk(string? chunkText)
    {
        // Null, empty and whitespace-only text score 0 without running any checks.
        if (string.IsNullOrWhiteSpace(chunkText))
            return 0;

        // The text is lowered once so every later substring and word check compares against
        // lowercase. Indicators are lowered at each check to match it.
        string lowerText = chunkText.ToLowerInvariant();
        int score = 0;

        // === HIGH CONFIDENCE: +4 points each ===
        score += ScoreIndicators(lowerText, HighConfidenceIndicators, 4);

        // === MEDIUM CONFIDENCE: +2 points each ===
        score += ScoreIndicators(lowerText, MediumConfidenceIndicators, 2);

        // === LOW CONFIDENCE: +1 point each ===
        score += ScoreIndicators(lowerText, LowConfidenceIndicators, 1);

        // === NEGATIVE INDICATORS: -3 points each ===
        // These strongly suggest NOT maintenance (alarms, training, process specs)
        score += ScoreIndicators(lowerText, NegativeIndicators, -3);

        // === STRUCTURAL SIGNALS: Specific patterns ===
        if (HasMaintenanceScheduleStructure(lowerText))
            score += 5;

        if (HasProceduralStructure(chunkText))  // Pass original case text!
            score += 4;

        if (HasPartNumbers(chunkText))  // Pass original case text!
            score += 3;

        if (HasConsumableTableStructure(lowerText))
            score += 4;

        // Time interval patterns (every X hours, after Y cycles)
        if (HasTimeIntervalPattern(chunkText))  // Pass original case text!
            score += 3;

        // The total is not clamped, so negative indicators can push it below zero. A chunk reading
        // "Troubleshooting: alarm code list" scores -3 for "troubleshooting" and -3 for "alarm
        // code", giving -6.
        return score;
    }

    /// <summary>
    /// Score multiple indicators against text - counts matches and multiplies by points per match.
    /// Uses word boundary checking to avoid partial word matches (e.g., "due" in "medium").
    /// </summary>
    private static int ScoreIndicators(string lowerText, string[] indicators, int scorePerMatch)
    {
        int score = 0;
        // Each indicator adds its weight at most once, however often it occurs, so "repair"
        // written ten times still gives +2. Lists overlap and phrases contain listed words, so one
        // passage can score more than once: "baseline" earns +2 (medium) and +1 (low), and
        // "lockout tagout" earns +4 plus +2 each for "lockout" and "tagout", 8 in all.
        foreach (string indicator in indicators)
        {
            // Check for phrase match (indicators with spaces are always phrases)
            // For single words, require word boundary match
            if (indicator.Contains(' '))
            {
                // Phrase match - use Contains (still case-insensitive due to lowerText)
                if (lowerText.Contains(indicator.ToLowerInvariant()))
                    score += scorePerMatch;
            }
            else
            {
                // Single word match - require word boundary
                // Match word boundaries: space, punctuation, or start/end of string
                if (ContainsWord(lowerText, indicator.ToLowerInvariant()))
                    score += scorePerMatch;
            }
        }
        return score;
    }

    /// <summary>
    /// Check if text contains a word with proper word boundaries.
    /// "due" matches "due date" but NOT "medium" or "college".
    /// </summary>
    private static bool ContainsWord(string text, string word)
    {
        int idx = 0;
        while ((idx = text.IndexOf(word, idx, StringComparison.OrdinalIgnoreCase)) >= 0)
        {
            // Check word boundaries
            bool startOk = idx == 0 || !char.IsLetterOrDigit(text[idx - 1]);
            // A letter or digit on either side rejects the hit, while punctuation, hyphens,
            // underscores and whitespace count as boundaries. A hit that ends at the last
            // character passes. For example, "iq" matches in "iq-2" but "due" does not match in
            // "due2".
            bool endOk = idx + word.Length >= text.Length || !char.IsLetterOrDigit(text[idx + word.Length]);
            
            if (startOk && endOk)
                return true;
            
            // Searching resumes after the rejected hit, so for the non-empty words passed here the
            // loop always moves forward. In "residue due" the hit inside "residue" fails the start
            // check, and the next search finds the standalone "due".
            idx += word.Length;
        }
        return false;
    }

    /// <summary>
    /// Check for structural patterns indicating a maintenance schedule table.
    /// </summary>
    private static bool HasMaintenanceScheduleStructure(string lowerText)
    {
        // Pattern: "DAILY PM", "WEEKLY PM", "MONTHLY PM"
        if (ScheduleHeaderPattern.IsMatch(lowerText))
            return true;

        // Pattern: Multiple interval keywords suggest a schedule table
        bool hasInterval = lowerText.Contains("weekly") ||
                           lowerText.Contains("monthly") ||
                           lowerText.Contains("quarterly") ||
                           lowerText.Contains("annual") ||
                           lowerText.Contains("daily") ||
                           lowerText.Contains("semi-annual") ||
                           lowerText.Contains("bi-weekly");

        // "pm" goes through ContainsWord because as a bare substring it occurs inside ordinary
        // words such as "equipment". "every" below is handled the same way, so "everything" does
        // not count.
        bool hasMaintenance = ContainsWord(lowerText, "pm") ||
                              lowerText.Contains("preventive") ||
                              lowerText.Contains("maintenance") ||
                              lowerText.Contains("calibration");

        bool hasScheduleWord = lowerText.Contains("interval") ||
                               lowerText.Contains("frequency") ||
                               lowerText.Contains("schedule") ||
                               ContainsWord(lowerText, "every");

        // Need at least 2 of these 3 to suggest a schedule
        int matches = (hasInterval ? 1 : 0) + (hasMaintenance ? 1 : 0) + (hasScheduleWord ? 1 : 0);
        // Any two of the three groups suffice, so "weekly" plus "schedule" qualifies with no
        // maintenance word at all. Header phrases such as "monthly pm" have already returned true
        // above.
        return matches >= 2;
    }

    /// <summary>
    /// Check for procedural structure (numbered steps, ordered instructions).
    /// </summary>
    private static bool HasProceduralStructure(string text)
    {
        // Look for numbered steps pattern
        if (NumberedStepPattern.IsMatch(text))
            return true;

        // Look for "Step X" or "Procedure" markers
        string lower = text.ToLowerInvariant();
        bool hasProcedural = lower.Contains("step") ||
                             lower.Contains("procedure");

        bool hasInstruction = lower.Contains("perform") ||
                              lower.Contains("execute") ||
                              lower.Contains("complete") ||
                              lower.Contains("follow") ||
                              lower.Contains("ensure") ||
                              lower.Contains("verify");

        bool hasSafety = lower.Contains("caution") ||
                         lower.Contains("warning") ||
                         lower.Contains("note:");

        int matches = (hasProcedural ? 1 : 0) + (hasInstruction ? 1 : 0) + (hasSafety ? 1 : 0);
        // Two of the three groups are needed, e.g. "Step" plus "Caution". The checks are
        // substrings, so "steps" and "completed" also count. A numbered-step regex match returns
        // true on its own before any of this runs.
        return matches >= 2;
    }

    /// <summary>
    /// Check for part number patterns.
    /// </summary>
    private static bool HasPartNumbers(string text)
    {
        // A run of 5–15 letters, digits, underscores or hyphens must follow the label. "P/N:
        // 0010-12345" matches, while "PN 123" does not.
        return PartNumberPattern.IsMatch(text);
    }

    /// <summary>
    /// Check for consumable/part location table structure.
    /// </summary>
    private static bool HasConsumableTableStructure(string lowerText)
    {
        // Look for combinations that suggest a parts table
        int matches = 0;
        string[] tableKeywords = { "part", "description", "quantity", "qty", "interval", "frequency", "location", "kit" };
        foreach (string keyword in tableKeywords)
        {
            if (lowerText.Contains(keyword))
                matches++;
        }
        // Each keyword counts once and matches as a substring, so "parts" counts for "part", and
        // "quantity" and "qty" both add. A header "Part | Description | Qty" reaches the 3 needed.
        return matches >= 3;  // Need at least 3 of these keywords
    }

    /// <summary>
    /// Check for time interval patterns (every X hours, after Y cycles).
    /// </summary>
    private static bool HasTimeIntervalPattern(string text)
    {
        // Digits are required: "every 100 hours" and "after 500 cycles" match, but "every two
        // weeks" and "every 100 hrs" do not. A trailing plural "s" is optional.
        return IntervalPattern.IsMatch(text);
    }

    #region Regex Patterns

    // Part number pattern - flexible for various formats
    // Supports: PN:, P/N:, Part#, Part Number:, various alphanumeric formats
    private static readonly Regex PartNumberPattern = new(
        @"\b(P/?N|part\s*(number|#|no\.?)?)\s*[:=]?\s*[\w-]{5,15}\b",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    // Numbered step pattern - "Step 1", "1.", "1)", "(1)"
    private static readonly Regex NumberedStepPattern = new(
        @"(\bstep\s+\d+|\b\d+\s*[.)]\s+[A-Z])",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    // Time interval pattern - "every 100 hours", "after 500 cycles"
    private static readonly Regex IntervalPattern = new(
        @"\b(every|after)\s+\d+\s*(hour|day|week|month|cycle|wafer|run)s?\b",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    // Schedule header pattern - "DAILY PM", "WEEKLY PM", "QUARTERLY CALIBRATION"
    private static readonly Regex ScheduleHeaderPattern = new(
        @"\b(daily|weekly|monthly|quarterly|semi-?annual|annual)\s+(PM|maintenance|check|inspection|calibration)\b",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    #endregion

    /// <summary>
    /// Determine if a chunk should be flagged as maintenance content.
    /// Convenience method using default threshold (6).
    /// </summary>
    public static bool IsMaintenanceChunk(string? chunkText, int threshold = 6)
    {
        // The comparison is inclusive, so one high phrase (+4) plus one medium word (+2) reaches
        // the default 6. Null or empty text scores 0 and is flagged only when threshold is 0 or
        // below.
        return ScoreChunk(chunkText) >= threshold;
    }

    /// <summary>
    /// Get the dominant maintenance category for a chunk.
    /// Used for categorizing maintenance chunks during ingestion.
    /// </summary>
    public static string? DetectMaintenanceCategory(string? chunkText)
    {
        if (string.IsNullOrWhiteSpace(chunkText))
            return null;

        string lowerText = chunkText.ToLowerInvariant();

        // Check for specific maintenance categories
        string? bestCategory = null;
        // Starting at 0 means a category with no hits is never chosen. The category is returned
        // only when its count reaches 2; the single word "calibration" already hits both
        // "calibrat" and "cal" and so yields "Calibration".
        int bestScore = 0;

        foreach (var kvp in CategoryKeywords)
        {
            string category = kvp.Key;
            string[] keywords = kvp.Value;

            // Keywords match as plain substrings with no word boundaries, which is what lets stems
            // such as "calibrat" and "isolat" match every inflection. A longer keyword and a
            // shorter one inside it both count, so "wet clean" alone gives Cleaning 2.
            int matches = keywords.Count(kw => lowerText.Contains(kw));
            // Strict greater-than means a later category must exceed the best so far, not equal
            // it, so on a tie the category enumerated first is kept.
            if (matches > bestScore)
            {
                bestScore = matches;
                bestCategory = category;
            }
        }

        // Only return category if there's meaningful evidence
        return bestScore >= 2 ? bestCategory : null;
    }

    /// <summary>
    /// Category-specific keywords for maintenance classification.
    /// </summary>
    private static readonly Dictionary<string, string[]> CategoryKeywords = new()
    {
        ["Preventive Maintenance"] = new[] { "pm", "preventive", "preventative", "scheduled", "routine", "periodic" },
        ["Corrective Maintenance"] = new[] { "repair", "fix", "restore", "corrective", "breakdown", "unplanned" },
        ["Calibration"] = new[] { "calibrat", "cal", "zero", "span", "accuracy", "baseline" },
        ["Qualification"] = new[] { "qualification", "iq", "oq", "pq", "fat", "sat", "acceptance" },
        ["Configuration"] = new[] { "configure", "configuration", "setup", "install", "parameter", "setting" },
        ["Consumables"] = new[] { "consumable", "replace", "o-ring", "seal", "gasket", "filter", "electrode", "part number" },
        ["Cleaning"] = new[] { "clean", "wet clean", "dry clean", "plasma clean", "purge", "seasoning" },
        ["Safety/LOTO"] = new[] { "loto", "lockout", "tagout", "safety", "isolat", "de-energize" },
        ["Upgrades"] = new[] { "upgrade", "retrofit", "modification", "eco", "fco", "bulletin" },
        ["Pump/Vacuum"] = new[] { "pump", "vacuum", "turbo", "foreline", "leak check", "oil change" },
        ["Robot/Handler"] = new[] { "robot", "handler", "arm", "teach point", "end effector", "gripper" },
        ["Thermal"] = new[] { "heater", "thermocouple", "tc", "chiller", "cooling", "temperature" }
    };

    /// <summary>
    /// Get detailed scoring breakdown for debugging/tuning.
    /// </summary>
    public static MaintenanceScoreBreakdown GetScoreBreakdown(string? chunkText)
    {
        // Empty input yields an all-zero breakdown with empty match lists and no categories;
        // ToString then reports the category as "General".
        if (string.IsNullOrWhiteSpace(chunkText))
            return new MaintenanceScoreBreakdown();

        string lowerText = chunkText.ToLowerInvariant();

        // Check helper for word boundary matching in breakdown
        bool HasMatch(string indicator)
        {
            if (indicator.Contains(' '))
                return lowerText.Contains(indicator.ToLower());
            return ContainsWord(lowerText, indicator.ToLower());
        }

        // This mirrors ScoreChunk. The weights here (4, 2, 1, -3) and the structural bonuses below
        // must stay equal to those in ScoreChunk, or TotalScore will disagree with ScoreChunk for
        // the same text.
        var breakdown = new MaintenanceScoreBreakdown
        {
            HighConfidenceMatches = HighConfidenceIndicators.Where(HasMatch).ToList(),
            MediumConfidenceMatches = MediumConfidenceIndicators.Where(HasMatch).ToList(),
            LowConfidenceMatches = LowConfidenceIndicators.Where(HasMatch).ToList(),
            NegativeMatches = NegativeIndicators.Where(HasMatch).ToList()
        };

        breakdown.HighConfidenceScore = breakdown.HighConfidenceMatches.Count * 4;
        breakdown.MediumConfidenceScore = breakdown.MediumConfidenceMatches.Count * 2;
        breakdown.LowConfidenceScore = breakdown.LowConfidenceMatches.Count;
        breakdown.NegativeScore = breakdown.NegativeMatches.Count * -3;  // Negative indicators subtract

        breakdown.HasScheduleStructure = HasMaintenanceScheduleStructure(lowerText);
        breakdown.HasProceduralStructure = HasProceduralStructure(chunkText);  // Original case!
        breakdown.HasPartNumbers = HasPartNumbers(chunkText);  // Original case!
        breakdown.HasConsumableTable = HasConsumableTableStructure(lowerText);
        breakdown.HasTimeInterval = HasTimeIntervalPattern(chunkText);  // Original case!

        breakdown.StructuralBonus = 
            (breakdown.HasScheduleStructure ? 5 : 0) +
            (breakdown.HasProceduralStructure ? 4 : 0) +
            (breakdown.HasPartNumbers ? 3 : 0) +
            (breakdown.HasConsumableTable ? 4 : 0) +
            (breakdown.HasTimeInterval ? 3 : 0);

        breakdown.TotalScore = 
            breakdown.HighConfidenceScore +
            breakdown.MediumConfidenceScore +
            breakdown.LowConfidenceScore +
            breakdown.NegativeScore +
            breakdown.StructuralBonus;

        // Add category detection
        breakdown.Categories = DetectAllMaintenanceCategories(chunkText);
        // Categories lists every category with at least one hit, while PrimaryCategory needs two.
        // So Categories can be non-empty while PrimaryCategory is null.
        breakdown.PrimaryCategory = DetectMaintenanceCategory(chunkText);

        return breakdown;
    }

    /// <summary>
    /// Detect ALL matching maintenance categories in text (not just best).
    /// </summary>
    public static Dictionary<string, int> DetectAllMaintenanceCategories(string? chunkText)
    {
        var result = new Dictionary<string, int>();
        // Empty input returns an empty dictionary, not null, unlike DetectMaintenanceCategory.
        if (string.IsNullOrWhiteSpace(chunkText))
            return result;

        string lowerText = chunkText.ToLowerInvariant();

        foreach (var kvp in CategoryKeywords)
        {
            string category = kvp.Key;
            string[] keywords = kvp.Value;
            int matches = keywords.Count(kw => lowerText.Contains(kw));
            if (matches >= 1)
            {
                result[category] = matches;
            }
        }

        return result;
    }
}

/// <summary>
/// Detailed breakdown of maintenance score for debugging/tuning.
/// </summary>
public class MaintenanceScoreBreakdown
{
    public List<string> HighConfidenceMatches { get; set; } = new();
    public List<string> MediumConfidenceMatches { get; set; } = new();
    public List<string> LowConfidenceMatches { get; set; } = new();
    public List<string> NegativeMatches { get; set; } = new();

    public int HighConfidenceScore { get; set; }
    public int MediumConfidenceScore { get; set; }
    public int LowConfidenceScore { get; set; }
    public int NegativeScore { get; set; }
    public int StructuralBonus { get; set; }
    public int TotalScore { get; set; }

    public bool HasScheduleStructure { get; set; }
    public bool HasProceduralStructure { get; set; }
    public bool HasPartNumbers { get; set; }
    public bool HasConsumableTable { get; set; }
    public bool HasTimeInterval { get; set; }

    public string? PrimaryCategory { get; set; }
    public Dictionary<string, int> Categories { get; set; } = new();

    /// <summary>
    /// ToString calls this with the default 6, so its IS MAINTENANCE line ignores any other
    /// threshold a caller uses.
    /// </summary>
    public bool IsMaintenance(int threshold = 6) => TotalScore >= threshold;

    public override string ToString()
    {
        return $@"Maintenance Score Breakdown:
─────────────────────────────
High Confidence: +{HighConfidenceScore} ({HighConfidenceMatches.Count} matches)
Medium Confidence: +{MediumConfidenceScore} ({MediumConfidenceMatches.Count} matches)
Low Confidence: +{LowConfidenceScore} ({LowConfidenceMatches.Count} matches)
Negative: {NegativeScore} ({NegativeMatches.Count} matches)
Structural Bonus: +{StructuralBonus}
─────────────────────────────
TOTAL SCORE: {TotalScore}
IS MAINTENANCE: {IsMaintenance()}
PRIMARY CATEGORY: {PrimaryCategory ?? "General"}";
    }
}

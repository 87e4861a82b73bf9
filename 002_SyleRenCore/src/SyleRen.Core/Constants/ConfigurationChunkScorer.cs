/*
 * Scores a block of text for how much it reads like configuration material, and offers helpers
 * that pull out settings, flag names, file names and a best-fit category. ScoreChunk lowercases
 * the text and adds a fixed weight for each distinct phrase found in three positive word lists,
 * subtracting for a negative list. It then adds bonuses from regexes run on the original-case text
 * and from two structural checks. IsConfigurationChunk compares that score with a threshold, and
 * GetScoreBreakdown recomputes the parts one by one into a ConfigurationScoreBreakdown, along with
 * the extracted items and category counts. The lists, regexes and category table are static
 * read-only fields, so no method keeps state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SyleRen.Core.Constants;

/// <summary>
/// Configuration Chunk Scorer - Top-Down OBD-like scoring system
/// Scores chunks based on configuration, settings, parameters, validation indicators
/// </summary>
public static class ConfigurationChunkScorer
{
    #region Scoring Weights

    /// <summary>
    /// High-confidence configuration indicators (+4 points each)
    /// </summary>
    private static readonly string[] HighConfidenceIndicators =
    {
        // System/Tool Configuration
        "configuration", "config", "setting", "settings",
        "system configuration", "tool configuration",
        "configuration file", "config file", "settings file",
        
        // Parameters
        "configuration parameter", "config parameter",
        "configuration management", "config management",
        
        // Feature Flags
        "feature flag", "feature toggle", "feature switch",
        "enable feature", "disable feature", "feature enabled",
        "toggle", "flag", "switch on", "switch off",
        
        // Parameter Management
        "parameter management", "parameter setting", "system parameter",
        "equipment parameter", "parameter value", "parameter change",
        "parameter update", "default value", "default setting",
        
        // Validation
        "configuration validation", "config validation", "validate configuration",
        "verify configuration", "configuration check", "config check",
        "configuration error", "invalid configuration",
        
        // Environment/Deployment
        "environment configuration", "environment setting",
        "production environment", "development environment", "test environment",
        "environment variable",
        
        // Network/Connectivity
        "network configuration", "communication setting",
        "IP address", "port number", "host name",
        "connection string", "endpoint configuration",
        
        // Security
        "security configuration", "security setting",
        "access control", "permission setting", "role configuration"
    };

    /// <summary>
    /// Medium-confidence indicators (+2 points each)
    /// </summary>
    private static readonly string[] MediumConfidenceIndicators =
    {
        // Action words
        "configure", "configured", "configuring", "configurable",
        "setting", "set", "setup", "set up",
        "option", "options", "preference", "preferences",
        "parameter", "value", "default", "override",
        "property", "attribute", "variable", "constant",
        
        // Feature control
        "enable", "disable", "enabled", "disabled",
        "activate", "deactivate", "turn on", "turn off",
        "allow", "deny", "permit", "block",
        
        // File/Storage
        "XML", "JSON", "INI", "YAML", "registry",
        "file", "path", "directory", "folder",
        
        // Network
        "IP", "port", "host", "server", "client",
        "timeout", "retry", "connection", "endpoint",
        
        // Validation
        "validate", "verify", "check", "valid", "invalid",
        "required", "optional", "mandatory"
    };

    /// <summary>
    /// Low-confidence indicators (+1 point each)
    /// </summary>
    private static readonly string[] LowConfidenceIndicators =
    {
        "specify", "specified", "define", "defined",
        "assign", "assigned", "change", "modify",
        "update", "edit", "adjust", "customize",
        "true", "false", "on", "off", "yes", "no"
    };

    /// <summary>
    /// Negative indicators (-3 points each) - reduce false positives
    /// </summary>
    private static readonly string[] NegativeIndicators =
    {
        // Recipe/Process specific
        "recipe step", "process recipe", "deposition rate", "etch rate",
        "chamber temperature", "gas flow",
        
        // Maintenance specific
        "PM procedure", "calibration procedure", "preventive maintenance",
        "rebuild", "overhaul", "LOTO", "work order",
        
        // Troubleshooting specific
        "alarm code", "error code", "fault", "troubleshoot",
        "TSG", "root cause",
        
        // Training content
        "you will learn", "this lesson", "quiz", "certification",
        
        // Performance metrics (not config)
        "OEE", "trend analysis", "dashboard", "performance metric"
    };

    #endregion

    #region Pattern Matching

    /// <summary>
    /// Regex pattern for detecting setting=value or setting: value patterns
    /// </summary>
    private static readonly Regex SettingPattern = new Regex(
        @"\b[A-Z][a-zA-Z0-9_]+\s*[=:]\s*[\w\d\.\-]+\b",
        RegexOptions.Compiled);

    /// <summary>
    /// Regex pattern for detecting feature flags (EnableX, DisableX, IsEnabled, etc.)
    /// </summary>
    private static readonly Regex FeatureFlagPattern = new Regex(
        @"\b(Enable|Disable|Is|Has|Allow|Use)[A-Z][a-zA-Z0-9_]+\b",
        RegexOptions.Compiled);

    /// <summary>
    /// Regex pattern for detecting configuration file references
    /// </summary>
    private static readonly Regex ConfigFilePattern = new Regex(
        @"\b[\w\-]+\.(xml|json|ini|cfg|config|yaml|yml)\b",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Regex pattern for detecting network settings (IP, port)
    /// </summary>
    private static readonly Regex NetworkPattern = new Regex(
        @"\b(\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}|port\s*[=:]?\s*\d{2,5})\b",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Regex pattern for detecting path settings
    /// </summary>
    private static readonly Regex PathPattern = new Regex(
        @"(HKEY_|HKLM|HKCU|C:\\|/etc/|/usr/|%[A-Z]+%)",
        RegexOptions.Compiled);

    #endregion

    #region Main Scoring Method

    /// <summary>
    /// Scores a chunk for configuration likelihood
    /// (higher = more likely configuration)
    /// </summary>
    /// <param name="chunkText">Text to score</param>
    /// <returns>Configuration score</returns>
    public static int ScoreChunk(string chunkText)
    {
        // Null, empty or whitespace-only text scores 0 before any list or regex is consulted.
        if (string.IsNullOrWhiteSpace(chunkText))
            return 0;

        // Word lists are matched against this lowercased copy. The regex bonuses below run on
        // chunkText itself, because SettingPattern and FeatureFlagPattern depend on capital
        // letters.
        var lowerText = chunkText.ToLowerInvariant();
        // Each list adds its weight once per distinct entry found, not per occurrence. A word in
        // two lists scores in both: the text "Setting" alone gets +4 from the high list and +2
        // from the medium list, which makes 6 and meets IsConfigurationChunk's default threshold.
        int score = 0;

        // Count high-confidence matches
        score += ScoreIndicators(lowerText, HighConfidenceIndicators, 4);

        // Count medium-confidence matches
        score += ScoreIndicators(lowerText, MediumConfidenceIndicators, 2);

        // Count low-confidence matches
        score += ScoreIndicators(lowerText, LowConfidenceIndicators, 1);

        // Subtract for negative indicators
        score += ScoreIndicators(lowerText, NegativeIndicators, -3);

        // Bonus for setting patterns (key=value)
        var settingMatches = SettingPattern.Matches(chunkText);
        // SettingPattern is case-sensitive: the key must start with a capital and have at least
        // two characters, followed by = or : and a value. Fewer than three matches add nothing.
        // Three matches give 5 + 3/2 = 6, and four or five give 7, because the division truncates.
        if (settingMatches.Count >= 3)
        {
            score += 5 + (settingMatches.Count / 2); // +5 base, +1 per 2 matches
        }

        // Bonus for feature flags
        var flagMatches = FeatureFlagPattern.Matches(chunkText);
        // Every match counts here, repeats included, so "EnableLogging" appearing twice adds 4 + 2
        // = 6. The prefix must be followed directly by a capital, so "IsEnabled" matches but
        // "Enabled" alone does not.
        if (flagMatches.Count > 0)
        {
            score += 4 + flagMatches.Count;
        }

        // Bonus for configuration file references
        if (ConfigFilePattern.IsMatch(chunkText))
        {
            // Any number of file-name matches such as app.config or Settings.JSON earns one flat
            // bonus, and the extension test ignores case.
            score += 4;
        }

        // Bonus for network settings
        if (NetworkPattern.IsMatch(chunkText))
        {
            // Matches four dot-separated groups of one to three digits, or the word port followed
            // by an optional = or : and 2 to 5 digits, as in "Port: 8080". The digit groups are
            // matched by length only.
            score += 3;
        }

        // Bonus for path settings
        if (PathPattern.IsMatch(chunkText))
        {
            // PathPattern is case-sensitive and has no word boundaries, so registry root names, a
            // C:\ prefix, /etc/, /usr/ or an upper-case %NAME% variable count anywhere in the
            // text.
            score += 3;
        }

        // Structural bonus - table-like structure with setting columns
        if (HasConfigTableStructure(lowerText))
        {
            // HasConfigTableStructure tests plain substrings, so any three of its column words
            // anywhere in the text trigger this bonus, not only a table header.
            score += 5;
        }

        // Structural bonus - list of parameters with values
        if (HasParameterListStructure(lowerText))
        {
            score += 4;
        }

        // The score is not clamped, so negative indicators can push it below zero.
        return score;
    }

    /// <summary>
    /// Scores indicators in text
    /// </summary>
    private static int ScoreIndicators(string lowerText, string[] indicators, int scorePerMatch)
    {
        int score = 0;
        // Each indicator adds scorePerMatch at most once, however often it occurs, so a negative
        // weight subtracts once per distinct negative phrase present.
        foreach (var indicator in indicators)
        {
            // Entries containing a space are matched as raw substrings without word boundaries.
            // Single words go through ContainsWord, so "set" does not fire inside "setup".
            if (indicator.Contains(' '))
            {
                // Multi-word indicator - exact phrase match
                if (lowerText.Contains(indicator.ToLowerInvariant()))
                {
                    score += scorePerMatch;
                }
            }
            else
            {
                // Single word - match with boundaries
                if (ContainsWord(lowerText, indicator.ToLowerInvariant()))
                {
                    score += scorePerMatch;
                }
            }
        }
        return score;
    }

    /// <summary>
    /// Checks if text contains word with boundaries
    /// </summary>
    private static bool ContainsWord(string text, string word)
    {
        int index = 0;
        // Walks each occurrence using an ordinal case-insensitive search and accepts the first one
        // bounded on both sides. A boundary is the text edge or any character that is not a letter
        // or digit, so underscores count and "enable" is found in "enable_logging".
        while ((index = text.IndexOf(word, index, StringComparison.OrdinalIgnoreCase)) >= 0)
        {
            bool startBoundary = index == 0 || !char.IsLetterOrDigit(text[index - 1]);
            // Reaching the end of the text counts as a boundary, and testing it first keeps the
            // indexer inside the string.
            bool endBoundary = index + word.Length >= text.Length || !char.IsLetterOrDigit(text[index + word.Length]);
            
            if (startBoundary && endBoundary)
                return true;
            
            // Resumes after the rejected occurrence. For "flag" in "flags, flag", the hit at index
            // 0 fails because of the 's', and the hit at index 7 succeeds.
            index += word.Length;
        }
        return false;
    }

    /// <summary>
    /// Checks for config table structure (e.g., "Parameter | Value | Description")
    /// </summary>
    private static bool HasConfigTableStructure(string lowerText)
    {
        // Columns are looked for as substrings of the whole lowercased text, so "settings" counts
        // as setting and "prototype" counts as type.
        var configColumns = new[] { "parameter", "setting", "value", "default", "description", "type", "range", "unit" };
        int columnCount = configColumns.Count(c => lowerText.Contains(c));
        // Example: "Default value, see description" contains default, value and description,
        // giving 3 and a true result.
        return columnCount >= 3; // At least 3 config-related columns
    }

    /// <summary>
    /// Checks for parameter list structure
    /// </summary>
    private static bool HasParameterListStructure(string lowerText)
    {
        // Check for multiple key=value or key: value lines
        int equalsCount = lowerText.Count(c => c == '=');
        // Separators are counted over the whole chunk, not per line.
        int colonCount = lowerText.Count(c => c == ':');
        
        // Check for true/false/on/off values with settings
        bool hasBooleanValues = lowerText.Contains("true") || lowerText.Contains("false") ||
                                lowerText.Contains("enabled") || lowerText.Contains("disabled");
        
        // Needs at least three '=' or four ':' plus one of the boolean words as a substring. "a=1
        // b=2 debug=true" passes, while "a=1 b=2 debug=1" does not.
        return (equalsCount >= 3 || colonCount >= 4) && hasBooleanValues;
    }

    #endregion

    #region Detection Methods

    /// <summary>
    /// Determines if chunk is configuration content based on score
    /// </summary>
    /// <param name="chunkText">Text to analyze</param>
    /// <param name="threshold">Minimum score (default 6)</param>
    /// <returns>True if likely configuration</returns>
    public static bool IsConfigurationChunk(string chunkText, int threshold = 6)
    {
        // Runs the full ScoreChunk on each call. Blank text scores 0, so it is rejected under any
        // positive threshold and accepted when the threshold is 0 or less.
        return ScoreChunk(chunkText) >= threshold;
    }

    /// <summary>
    /// Gets configuration category from chunk
    /// </summary>
    public static string? DetectConfigurationCategory(string chunkText)
    {
        if (string.IsNullOrWhiteSpace(chunkText))
            return null;

        var lowerText = chunkText.ToLowerInvariant();
        string? bestCategory = null;
        int bestScore = 0;

        // For each category, counts how many of its keywords appear as whole words. Repeats of one
        // keyword count once, and keywords are lowercased before comparison, so entries like "IP"
        // still match.
        foreach (var category in CategoryKeywords)
        {
            var categoryName = category.Key;
            var keywords = category.Value;

            int score = keywords.Count(kw => ContainsWord(lowerText, kw.ToLowerInvariant()));
            // The strict comparison keeps the category enumerated first among those sharing the
            // top count, so later ties do not replace it.
            if (score > bestScore)
            {
                bestScore = score;
                bestCategory = categoryName;
            }
        }

        // A best count of one is treated as no category. Example: "enable the feature flag" hits
        // feature, flag and enable under Feature Flags for a count of 3, and that category is
        // returned.
        return bestScore >= 2 ? bestCategory : null;
    }

    /// <summary>
    /// Gets all detected configuration categories
    /// </summary>
    public static Dictionary<string, int> DetectAllConfigurationCategories(string chunkText)
    {
        var result = new Dictionary<string, int>();

        if (string.IsNullOrWhiteSpace(chunkText))
            return result;

        var lowerText = chunkText.ToLowerInvariant();

        foreach (var category in CategoryKeywords)
        {
            int score = category.Value.Count(kw => ContainsWord(lowerText, kw.ToLowerInvariant()));
            // Unlike DetectConfigurationCategory, every category with at least one keyword hit is
            // kept with its count, and blank text gives an empty dictionary.
            if (score >= 1)
            {
                result[category.Key] = score;
            }
        }

        return result;
    }

    /// <summary>
    /// Extracts configuration settings from chunk
    /// </summary>
    public static Dictionary<string, string> ExtractSettings(string chunkText)
    {
        var result = new Dictionary<string, string>();

        if (string.IsNullOrWhiteSpace(chunkText))
            return result;

        // Pattern: Setting = Value or Setting: Value
        var pattern = new Regex(
            @"\b([A-Za-z][A-Za-z0-9_\.]+)\s*[=:]\s*([^\n\r;,]+)",
            RegexOptions.IgnoreCase);

        // The key starts with a letter and may hold letters, digits, underscores and dots. The
        // value runs up to the next line break, semicolon or comma. Example: "Timeout = 30, Retry:
        // 3" gives Timeout→30 and Retry→3.
        foreach (Match match in pattern.Matches(chunkText))
        {
            var key = match.Groups[1].Value.Trim();
            var value = match.Groups[2].Value.Trim();
            
            if (!result.ContainsKey(key) && key.Length > 2 && value.Length > 0)
            {
                result[key] = value;
            }
        }

        return result;
    }

    /// <summary>
    /// Extracts feature flags from chunk
    /// </summary>
    public static List<string> ExtractFeatureFlags(string chunkText)
    {
        var flags = new List<string>();

        if (string.IsNullOrWhiteSpace(chunkText))
            return flags;

        var matches = FeatureFlagPattern.Matches(chunkText);
        foreach (Match match in matches)
        {
            // Removes repeats with a case-sensitive check and keeps the order of first appearance,
            // so the list can be shorter than the raw match count.
            if (!flags.Contains(match.Value))
            {
                flags.Add(match.Value);
            }
        }

        return flags;
    }

    /// <summary>
    /// Extracts configuration file references
    /// </summary>
    public static List<string> ExtractConfigFiles(string chunkText)
    {
        var files = new List<string>();

        if (string.IsNullOrWhiteSpace(chunkText))
            return files;

        var matches = ConfigFilePattern.Matches(chunkText);
        foreach (Match match in matches)
        {
            // Case-sensitive deduplication keeps App.config and app.config as two entries, in the
            // order they first appear.
            if (!files.Contains(match.Value))
            {
                files.Add(match.Value);
            }
        }

        return files;
    }

    #endregion

    #region Scoring Breakdown

    /// <summary>
    /// Gets detailed scoring breakdown for debugging
    /// </summary>
    public static ConfigurationScoreBreakdown GetScoreBreakdown(string chunkText)
    {
        // Blank text returns a breakdown with zero scores, empty collections and a null category.
        if (string.IsNullOrWhiteSpace(chunkText))
            return new ConfigurationScoreBreakdown();

        var lowerText = chunkText.ToLowerInvariant();

        var breakdown = new ConfigurationScoreBreakdown();

        // High confidence matches
        breakdown.HighConfidenceMatches = HighConfidenceIndicators
            .Where(i => i.Contains(' ') ? lowerText.Contains(i.ToLower()) : ContainsWord(lowerText, i.ToLower()))
            .ToList();
        // Each list uses the same test as ScoreIndicators: substring for phrases with a space,
        // whole-word for single words. Each entry appears at most once, so count times weight
        // gives the list's score.
        breakdown.HighConfidenceScore = breakdown.HighConfidenceMatches.Count * 4;

        // Medium confidence matches
        breakdown.MediumConfidenceMatches = MediumConfidenceIndicators
            .Where(i => i.Contains(' ') ? lowerText.Contains(i.ToLower()) : ContainsWord(lowerText, i.ToLower()))
            .ToList();
        breakdown.MediumConfidenceScore = breakdown.MediumConfidenceMatches.Count * 2;

        // Low confidence matches
        breakdown.LowConfidenceMatches = LowConfidenceIndicators
            .Where(i => i.Contains(' ') ? lowerText.Contains(i.ToLower()) : ContainsWord(lowerText, i.ToLower()))
            .ToList();
        breakdown.LowConfidenceScore = breakdown.LowConfidenceMatches.Count;

        // Negative matches
        breakdown.NegativeMatches = NegativeIndicators
            .Where(i => i.Contains(' ') ? lowerText.Contains(i.ToLower()) : ContainsWord(lowerText, i.ToLower()))
            .ToList();
        // Negative entries are stored as a negative score, so the total below simply adds every
        // part.
        breakdown.NegativeScore = breakdown.NegativeMatches.Count * -3;

        // Settings extracted
        breakdown.Settings = ExtractSettings(chunkText);

        // Feature flags extracted
        breakdown.FeatureFlags = ExtractFeatureFlags(chunkText);

        // Config files extracted
        breakdown.ConfigFiles = ExtractConfigFiles(chunkText);

        // Special patterns
        breakdown.HasNetworkSettings = NetworkPattern.IsMatch(chunkText);
        breakdown.HasPaths = PathPattern.IsMatch(chunkText);
        breakdown.HasConfigTable = HasConfigTableStructure(lowerText);
        breakdown.HasParameterList = HasParameterListStructure(lowerText);

        // Calculate total
        int settingMatchCount = SettingPattern.Matches(chunkText).Count;
        // Repeats the bonuses from ScoreChunk, except that the feature-flag term counts the
        // distinct names returned by ExtractFeatureFlags.
        breakdown.StructuralBonus = 
            (settingMatchCount >= 3 ? 5 + (settingMatchCount / 2) : 0) +
            (breakdown.FeatureFlags.Count > 0 ? 4 + breakdown.FeatureFlags.Count : 0) +
            (breakdown.ConfigFiles.Count > 0 ? 4 : 0) +
            (breakdown.HasNetworkSettings ? 3 : 0) +
            (breakdown.HasPaths ? 3 : 0) +
            (breakdown.HasConfigTable ? 5 : 0) +
            (breakdown.HasParameterList ? 4 : 0);

        breakdown.TotalScore = breakdown.HighConfidenceScore + 
                               breakdown.MediumConfidenceScore +
                               breakdown.LowConfidenceScore +
                               breakdown.NegativeScore +
                               breakdown.StructuralBonus;

        // Category detection
        breakdown.Categories = DetectAllConfigurationCategories(chunkText);
        // The primary category needs a count of at least two, so Categories can hold entries while
        // PrimaryCategory is still null.
        breakdown.PrimaryCategory = DetectConfigurationCategory(chunkText);

        return breakdown;
    }

    #endregion

    #region Category Keywords

    /// <summary>
    /// Configuration categories with their keywords
    /// </summary>
    private static readonly Dictionary<string, string[]> CategoryKeywords = new()
    {
        ["System Settings"] = new[] { "system", "setting", "parameter", "default", "value", "configure" },
        ["Feature Flags"] = new[] { "feature", "flag", "toggle", "enable", "disable", "switch" },
        ["Parameter Management"] = new[] { "parameter", "value", "update", "change", "override", "default" },
        ["Validation"] = new[] { "validate", "validation", "verify", "check", "valid", "invalid", "error" },
        ["Environment"] = new[] { "environment", "production", "development", "test", "staging", "variable" },
        ["Network Settings"] = new[] { "network", "IP", "port", "host", "connection", "endpoint", "timeout" },
        ["Security"] = new[] { "security", "permission", "access", "role", "user", "authentication" },
        ["File Configuration"] = new[] { "file", "XML", "JSON", "INI", "YAML", "registry", "path" }
    };

    #endregion
}

/// <summary>
/// Detailed breakdown of configuration scoring
/// </summary>
public class ConfigurationScoreBreakdown
{
    /// <summary>
    /// Weighted points per indicator list; NegativeScore is zero or negative.
    /// </summary>
    public int HighConfidenceScore { get; set; }
    public int MediumConfidenceScore { get; set; }
    public int LowConfidenceScore { get; set; }
    public int NegativeScore { get; set; }
    /// <summary>
    /// Sum of the regex and structural bonuses; TotalScore adds it to the four list scores.
    /// </summary>
    public int StructuralBonus { get; set; }
    public int TotalScore { get; set; }

    /// <summary>
    /// Indicators that matched, kept in their list order.
    /// </summary>
    public List<string> HighConfidenceMatches { get; set; } = new();
    public List<string> MediumConfidenceMatches { get; set; } = new();
    public List<string> LowConfidenceMatches { get; set; } = new();
    public List<string> NegativeMatches { get; set; } = new();

    /// <summary>
    /// Key/value pairs from ExtractSettings, holding the first value seen per key.
    /// </summary>
    public Dictionary<string, string> Settings { get; set; } = new();
    public List<string> FeatureFlags { get; set; } = new();
    public List<string> ConfigFiles { get; set; } = new();

    public bool HasNetworkSettings { get; set; }
    public bool HasPaths { get; set; }
    public bool HasConfigTable { get; set; }
    public bool HasParameterList { get; set; }

    /// <summary>
    /// Categories with at least one keyword hit, with their counts. PrimaryCategory holds the best
    /// one when its count reaches two, and is otherwise null.
    /// </summary>
    public Dictionary<string, int> Categories { get; set; } = new();
    public string? PrimaryCategory { get; set; }

    /// <summary>
    /// Reads the stored TotalScore, so it reflects whatever GetScoreBreakdown or the caller filled
    /// in. The default threshold of 6 is the same as IsConfigurationChunk's.
    /// </summary>
    public bool IsConfiguration(int threshold = 6) => TotalScore >= threshold;

    public override string ToString()
    {
        // Shows at most the first three settings in dictionary enumeration order and the first
        // five flags, while every config file is listed.
        var settingsStr = Settings.Count > 0 
            ? string.Join(", ", Settings.Take(3).Select(s => $"{s.Key}={s.Value}"))
            : "None";
        
        var flagsStr = FeatureFlags.Count > 0 
            ? string.Join(", ", FeatureFlags.Take(5))
            : "None";
        
        var filesStr = ConfigFiles.Count > 0 
            ? string.Join(", ", ConfigFiles)
            : "None";

        // Lines end with CR LF. IS CONFIGURATION uses the default threshold of 6, and a null
        // PrimaryCategory prints as General Configuration.
        return "Configuration Score Breakdown:\r\n" +
               "─────────────────────────────\r\n" +
               $"High Confidence: +{HighConfidenceScore} ({HighConfidenceMatches.Count} matches)\r\n" +
               $"Medium Confidence: +{MediumConfidenceScore} ({MediumConfidenceMatches.Count} matches)\r\n" +
               $"Low Confidence: +{LowConfidenceScore} ({LowConfidenceMatches.Count} matches)\r\n" +
               $"Negative: {NegativeScore} ({NegativeMatches.Count} matches)\r\n" +
               $"Structural Bonus: +{StructuralBonus}\r\n" +
               "─────────────────────────────\r\n" +
               $"Settings Found: {settingsStr}\r\n" +
               $"Feature Flags: {flagsStr}\r\n" +
               $"Config Files: {filesStr}\r\n" +
               $"TOTAL SCORE: {TotalScore}\r\n" +
               $"IS CONFIGURATION: {IsConfiguration()}\r\n" +
               $"PRIMARY CATEGORY: {PrimaryCategory ?? "General Configuration"}";
    }
}

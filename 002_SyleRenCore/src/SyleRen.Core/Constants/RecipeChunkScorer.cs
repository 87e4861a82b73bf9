/*
 * Scores free text for how much it reads like process-recipe content. It adds weighted hits from
 * four keyword arrays (4, 2 and 1 points per positive hit, −3 per negative hit) to fixed bonuses
 * for regex and table-like patterns. ScoreChunk produces the number and IsRecipeChunk compares it
 * to a threshold. GetScoreBreakdown recomputes the same sum while keeping each matched term and
 * flag in a RecipeScoreBreakdown. Category detection is separate and counts substring hits per
 * category in CategoryKeywords, with no word boundaries. All fields are static readonly tables, so
 * calls share no mutable state.
 */
using System.Text.RegularExpressions;

namespace SyleRen.Core.Constants;

public static class RecipeChunkScorer
{
    /// <summary>
    /// Case-sensitive: it needs two or more capitals, an underscore or hyphen, then at least three
    /// capitals, digits, underscores or hyphens. For example ETCH_OX01 matches and etch_ox01 does
    /// not. A match is worth +4 in ScoreChunk.
    /// </summary>
    private static readonly Regex RecipeNamePattern = new(
        @"\b[A-Z]{2,}[_\-][A-Z0-9_\-]{3,}\b",
        RegexOptions.Compiled);

    /// <summary>
    /// Matches a number, optional space, then a unit, ignoring case, so "20 SCCM" counts. Only the
    /// match count is used, through HasMultipleParameterValues, which needs three or more: "350 °C,
    /// 20 sccm, 500 W" gives exactly three.
    /// </summary>
    private static readonly Regex ParameterValuePattern = new(
        @"\b\d+\.?\d*\s*(°?[CFK]|sccm|slm|mTorr|Torr|Pa|W|kW|MHz|sec|min|ms|nm|Å|um|mm)\b",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    /// <summary>
    /// Matches "step" or "phase", an optional colon or hash, then a number or a word, e.g. "Step 3"
    /// or "phase: purge". Because any following word is accepted, prose such as "step coverage"
    /// also matches.
    /// </summary>
    private static readonly Regex RecipeStepPattern = new(
        @"\b(step|phase)\s*[:#]?\s*(\d+|[A-Za-z]+)\b",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    /// <summary>
    /// Matches a spec keyword, an optional colon or equals sign, then a digit, e.g. "target: 120".
    /// A match is worth +3.
    /// </summary>
    private static readonly Regex SpecificationPattern = new(
        @"\b(target|spec|specification|nominal)\s*[:=]?\s*\d+",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    /// <summary>
    /// Matches a listed gas formula followed, after optional space and colon or equals sign, by a
    /// number, e.g. "Ar 200" or "CF4=40". IgnoreCase lets "ar 200" match too.
    /// </summary>
    private static readonly Regex GasFlowPattern = new(
        @"\b(Ar|N2|O2|H2|He|CF4|CHF3|SF6|Cl2|BCl3|HBr|NF3|SiH4|NH3|N2O|WF6|TiCl4|TEOS|TMA|TMGa)\s*[:=]?\s*\d+",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    /// <summary>
    /// Each hit is worth +4. Entries with a space are plain substring checks, and single words need
    /// letter/digit boundaries. Tiers are scored independently, so "uniformity", also in the medium
    /// tier, scores in both. The phrase "gas flow" also triggers the medium words "gas" and "flow".
    /// </summary>
    private static readonly string[] HighConfidenceIndicators =
    {
        "recipe parameter", "recipe step", "recipe sequence", "recipe name",
        "process recipe", "recipe development", "recipe optimization",
        "recipe qualification", "recipe validation", "recipe release",
        "recipe version", "recipe comparison", "recipe baseline",
        "golden recipe", "production recipe", "qual recipe",

        "process parameter", "chamber temperature", "substrate temperature",
        "pedestal temperature", "chuck temperature", "wall temperature",
        "process pressure", "chamber pressure", "base pressure",
        "RF power", "bias power", "source power", "ICP power",
        "gas flow", "flow rate", "total flow", "gas ratio",
        "process time", "step time", "deposition time", "etch time",
        "deposition rate", "etch rate", "growth rate", "removal rate",

        "film thickness", "target thickness", "uniformity",
        "within wafer uniformity", "wafer to wafer uniformity",
        "selectivity", "etch selectivity", "aspect ratio",
        "step coverage", "conformality", "film stress",

        "process window", "process specification", "process spec",
        "upper limit", "lower limit", "control limit", "USL", "LSL",
        "UCL", "LCL", "target value", "process capability", "Cpk", "Cp",

        "design of experiments", "DOE", "factorial design",
        "response surface", "RSM", "optimization study",
        "split lot", "experiment matrix", "test wafer",

        "endpoint", "end point", "endpoint detection", "EPD",
        "optical emission", "OES", "interferometry",
        "endpoint algorithm", "endpoint signal", "endpoint time"
    };

    /// <summary>
    /// Each hit is worth +2. These broad single words overlap the high-tier phrases, so one phrase
    /// in the text can earn points in both tiers.
    /// </summary>
    private static readonly string[] MediumConfidenceIndicators =
    {
        "recipe", "process", "step", "sequence", "parameter",
        "setpoint", "setting", "value",

        "ramp", "soak", "temperature", "temp", "heat", "thermal",
        "preheat", "ramp rate", "cooling", "stabilize",

        "pressure", "vacuum", "mTorr", "Torr", "Pa",
        "throttle", "APC", "pressure control",

        "flow", "sccm", "slm", "MFC", "gas", "purge",
        "precursor", "reactant", "carrier gas", "process gas",

        "RF", "power", "watt", "MHz", "bias", "plasma",
        "DC bias", "Vdc", "ion energy", "ion flux",

        "etch", "etching", "deposition", "CVD", "PVD", "ALD",
        "PECVD", "LPCVD", "sputter", "implant", "anneal",
        "oxidation", "nitridation", "diffusion", "epitaxy",

        "film", "layer", "thickness", "oxide", "nitride",
        "poly", "metal", "barrier", "dielectric", "photoresist",

        "uniformity", "repeatability", "stability", "drift",
        "yield", "defect", "particle", "contamination"
    };

    /// <summary>
    /// Generic equipment and activity words, each worth +1.
    /// </summary>
    private static readonly string[] LowConfidenceIndicators =
    {
        "wafer", "substrate", "chamber", "tool", "equipment",
        "run", "lot", "batch", "production",

        "measure", "measurement", "metrology", "SEM", "TEM",
        "XRF", "ellipsometer", "profilometer",

        "time", "duration", "cycle", "interval", "delay",
        "adjust", "tune", "optimize", "modify", "change"
    };

    /// <summary>
    /// Each hit is worth −3, pulling down alarm, maintenance, training, SECS-message and
    /// shift-handoff text. Single words such as "test" and "PM" need word boundaries, so "testing"
    /// or "PMs" do not match.
    /// </summary>
    private static readonly string[] NegativeIndicators =
    {
        "alarm", "error", "fault", "troubleshoot", "TSG",
        "root cause", "diagnose", "failure", "abort",

        "PM", "preventive maintenance", "calibration procedure",
        "replace part", "rebuild", "overhaul", "LOTO",
        "work order", "service", "consumable replacement",

        "you will learn", "this lesson", "this module",
        "objective", "quiz", "test", "certification",

        "S1F1", "S2F41", "HSMS", "SECS message",
        "CEID", "SVID", "stream function",

        "shift handoff", "pass down", "shift notes",
        "next shift", "incoming shift", "outgoing shift"
    };

    /// <summary>
    /// Used only by the category detectors, not by ScoreChunk. Keys are matched as lowercase
    /// substrings, so stems such as "optim", "qualif" and "characteriz" catch every word form.
    /// "develop" sits under both Recipe Development and Litho Process, so it counts for both.
    /// </summary>
    private static readonly Dictionary<string, string[]> CategoryKeywords = new()
    {
        ["Process Parameters"] = new[]
        {
            "parameter", "setpoint", "temperature", "pressure", "flow", "power", "time"
        },
        ["Recipe Development"] = new[]
        {
            "development", "develop", "create", "new recipe", "baseline", "characteriz"
        },
        ["Recipe Optimization"] = new[]
        {
            "optim", "tune", "improve", "enhance", "DOE", "experiment"
        },
        ["Recipe Qualification"] = new[]
        {
            "qualif", "validation", "release", "approve", "qual recipe"
        },
        ["Process Window"] = new[]
        {
            "window", "spec", "limit", "USL", "LSL", "Cpk", "capability"
        },
        ["Endpoint Detection"] = new[]
        {
            "endpoint", "EPD", "OES", "interferom", "detection"
        },
        ["Recipe Management"] = new[]
        {
            "version", "revision", "compare", "copy", "backup", "golden"
        },
        ["Etch Process"] = new[]
        {
            "etch", "plasma etch", "RIE", "ICP", "selectivity", "anisotropic"
        },
        ["Deposition Process"] = new[]
        {
            "deposition", "CVD", "PVD", "ALD", "PECVD", "sputter", "film"
        },
        ["Thermal Process"] = new[]
        {
            "thermal", "anneal", "oxidation", "diffusion", "RTP", "furnace"
        },
        ["Implant Process"] = new[]
        {
            "implant", "ion implant", "dose", "energy", "tilt", "twist"
        },
        ["Litho Process"] = new[]
        {
            "litho", "photoresist", "exposure", "develop", "coat", "bake"
        },
        ["CMP Process"] = new[]
        {
            "CMP", "polish", "planarization", "slurry", "pad", "removal rate"
        }
    };

    /// <summary>
    /// Returns the raw additive score, which is not clamped and goes negative when negative terms
    /// outweigh the rest. The keyword tiers use the lowered text, but the regexes run on the
    /// original text because RecipeNamePattern is case-sensitive.
    /// </summary>
    public static int ScoreChunk(string chunkText)
    {
        // Null, empty or whitespace-only input scores 0 without running any regex.
        if (string.IsNullOrWhiteSpace(chunkText))
            return 0;

        var lowerText = chunkText.ToLowerInvariant();
        var score = 0;

        // Worked example: the text "gas flow" earns 4 here for the phrase plus 2 each for "gas"
        // and "flow" in the medium tier. That is 8 in total with no bonus, above the default
        // threshold of 6.
        score += ScoreIndicators(lowerText, HighConfidenceIndicators, 4);
        score += ScoreIndicators(lowerText, MediumConfidenceIndicators, 2);
        score += ScoreIndicators(lowerText, LowConfidenceIndicators, 1);
        score += ScoreIndicators(lowerText, NegativeIndicators, -3);

        if (RecipeNamePattern.IsMatch(chunkText))
            score += 4;

        // The +5 needs at least three value-with-unit matches; a single "400 C" earns nothing
        // here.
        if (HasMultipleParameterValues(chunkText))
            score += 5;

        if (RecipeStepPattern.IsMatch(chunkText))
            score += 4;

        if (SpecificationPattern.IsMatch(chunkText))
            score += 3;

        if (GasFlowPattern.IsMatch(chunkText))
            score += 4;

        // Passes lowerText because the table check compares against lowercase keywords.
        if (HasRecipeTableStructure(lowerText))
            score += 5;

        return score;
    }

    /// <summary>
    /// Adds scorePerMatch once per indicator found, however many times it occurs, so a tier totals
    /// distinct hits × weight. A negative weight turns the total into a penalty.
    /// </summary>
    private static int ScoreIndicators(string lowerText, string[] indicators, int scorePerMatch)
    {
        var score = 0;

        foreach (var indicator in indicators)
        {
            // Phrases skip the boundary check, while single words go through ContainsWord so that
            // "temp" does not hit "temperature".
            if (indicator.Contains(' '))
            {
                if (lowerText.Contains(indicator.ToLowerInvariant()))
                    score += scorePerMatch;
            }
            else
            {
                if (ContainsWord(lowerText, indicator.ToLowerInvariant()))
                    score += scorePerMatch;
            }
        }

        return score;
    }

    /// <summary>
    /// Finds word as a whole token: the characters before and after an occurrence must be absent or
    /// neither letter nor digit. Punctuation and underscores count as boundaries, so "rf" matches
    /// in "rf-power" and "(rf)".
    /// </summary>
    private static bool ContainsWord(string text, string word)
    {
        var index = 0;
        while ((index = text.IndexOf(word, index, StringComparison.OrdinalIgnoreCase)) >= 0)
        {
            var validStart = index == 0 || !char.IsLetterOrDigit(text[index - 1]);
            var validEnd = index + word.Length >= text.Length || !char.IsLetterOrDigit(text[index + word.Length]);

            if (validStart && validEnd)
                return true;

            // After a rejected hit the search resumes past it. For "temp" in "temperature temp",
            // the hit at 0 fails the end check, searching restarts at 4, and the standalone word
            // is found at 12.
            index += word.Length;
        }
        return false;
    }

    private static bool HasMultipleParameterValues(string text)
    {
        return ParameterValuePattern.Matches(text).Count >= 3;
    }

    /// <summary>
    /// Uses plain substring checks, so "steps" or "timed" count. Four of the eight column words are
    /// needed: "step time temperature pressure" qualifies for +5.
    /// </summary>
    private static bool HasRecipeTableStructure(string lowerText)
    {
        var tableIndicators = new[] { "step", "time", "temperature", "pressure", "flow", "power", "gas", "setpoint" };
        return tableIndicators.Count(i => lowerText.Contains(i)) >= 4;
    }

    /// <summary>
    /// The threshold is inclusive: a score of exactly 6 counts as recipe content.
    /// </summary>
    public static bool IsRecipeChunk(string chunkText, int threshold = 6)
    {
        return ScoreChunk(chunkText) >= threshold;
    }

    /// <summary>
    /// Picks the category with the most distinct keyword hits. A later category must strictly
    /// exceed the best count, so on a tie the one enumerated first wins. If no category reaches two
    /// hits, the result is null. Example: "anneal in a furnace" has two Thermal Process hits and
    /// returns that category.
    /// </summary>
    public static string? DetectRecipeCategory(string chunkText)
    {
        if (string.IsNullOrWhiteSpace(chunkText))
            return null;

        var lowerText = chunkText.ToLowerInvariant();
        string? bestCategory = null;
        var bestScore = 0;

        foreach (var (category, keywords) in CategoryKeywords)
        {
            // Lowering the keys matters because some, such as "DOE" and "USL", are stored in
            // capitals while the text has been lowered.
            var matchCount = keywords.Count(k => lowerText.Contains(k.ToLowerInvariant()));
            if (matchCount > bestScore)
            {
                bestScore = matchCount;
                bestCategory = category;
            }
        }

        return bestScore >= 2 ? bestCategory : null;
    }

    /// <summary>
    /// Returns every category with at least one hit and its count, including single hits that
    /// DetectRecipeCategory ignores. Blank input yields an empty dictionary, never null.
    /// </summary>
    public static Dictionary<string, int> DetectAllRecipeCategories(string chunkText)
    {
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

    /// <summary>
    /// Recomputes ScoreChunk's sum step by step with the same weights and bonuses, keeping the
    /// matched terms and flags. A change to a weight or pattern in ScoreChunk has to be repeated
    /// here. Blank input returns a breakdown of zeros and empty lists.
    /// </summary>
    public static RecipeScoreBreakdown GetScoreBreakdown(string chunkText)
    {
        if (string.IsNullOrWhiteSpace(chunkText))
            return new RecipeScoreBreakdown();

        var lowerText = chunkText.ToLowerInvariant();
        var breakdown = new RecipeScoreBreakdown();

        breakdown.HighConfidenceMatches = HighConfidenceIndicators.Where(i => 
            i.Contains(' ') ? lowerText.Contains(i.ToLower()) : ContainsWord(lowerText, i.ToLower())).ToList();
        breakdown.MediumConfidenceMatches = MediumConfidenceIndicators.Where(i => 
            i.Contains(' ') ? lowerText.Contains(i.ToLower()) : ContainsWord(lowerText, i.ToLower())).ToList();
        breakdown.LowConfidenceMatches = LowConfidenceIndicators.Where(i => 
            i.Contains(' ') ? lowerText.Contains(i.ToLower()) : ContainsWord(lowerText, i.ToLower())).ToList();
        breakdown.NegativeMatches = NegativeIndicators.Where(i => 
            i.Contains(' ') ? lowerText.Contains(i.ToLower()) : ContainsWord(lowerText, i.ToLower())).ToList();

        // Each list holds distinct indicators, so count × weight equals what ScoreIndicators adds
        // for that tier.
        breakdown.HighConfidenceScore = breakdown.HighConfidenceMatches.Count * 4;
        breakdown.MediumConfidenceScore = breakdown.MediumConfidenceMatches.Count * 2;
        breakdown.LowConfidenceScore = breakdown.LowConfidenceMatches.Count;
        breakdown.NegativeScore = breakdown.NegativeMatches.Count * -3;

        breakdown.HasRecipeName = RecipeNamePattern.IsMatch(chunkText);
        breakdown.HasParameterValues = HasMultipleParameterValues(chunkText);
        breakdown.HasRecipeSteps = RecipeStepPattern.IsMatch(chunkText);
        breakdown.HasSpecifications = SpecificationPattern.IsMatch(chunkText);
        breakdown.HasGasFlows = GasFlowPattern.IsMatch(chunkText);
        breakdown.HasRecipeTable = HasRecipeTableStructure(lowerText);

        breakdown.StructuralBonus =
            (breakdown.HasRecipeName ? 4 : 0) +
            (breakdown.HasParameterValues ? 5 : 0) +
            (breakdown.HasRecipeSteps ? 4 : 0) +
            (breakdown.HasSpecifications ? 3 : 0) +
            (breakdown.HasGasFlows ? 4 : 0) +
            (breakdown.HasRecipeTable ? 5 : 0);

        breakdown.TotalScore = breakdown.HighConfidenceScore + breakdown.MediumConfidenceScore + 
            breakdown.LowConfidenceScore + breakdown.NegativeScore + breakdown.StructuralBonus;

        // Passes chunkText rather than lowerText because the category methods lower the text
        // themselves.
        breakdown.Categories = DetectAllRecipeCategories(chunkText);
        breakdown.PrimaryCategory = DetectRecipeCategory(chunkText);

        return breakdown;
    }
}

/// <summary>
/// Result holder filled by RecipeChunkScorer.GetScoreBreakdown. The scores are stored, not derived,
/// so TotalScore keeps its set value even if a list or flag is edited later.
/// </summary>
public class RecipeScoreBreakdown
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

    public bool HasRecipeName { get; set; }
    public bool HasParameterValues { get; set; }
    public bool HasRecipeSteps { get; set; }
    public bool HasSpecifications { get; set; }
    public bool HasGasFlows { get; set; }
    public bool HasRecipeTable { get; set; }

    public string? PrimaryCategory { get; set; }
    public Dictionary<string, int> Categories { get; set; } = new();

    /// <summary>
    /// Uses the same inclusive default threshold as IsRecipeChunk, applied to the stored
    /// TotalScore.
    /// </summary>
    public bool IsRecipe(int threshold = 6) => TotalScore >= threshold;

    public override string ToString()
    {
        // Builds a multi-line report. IsRecipe runs with its default threshold of 6, and a null
        // PrimaryCategory prints as "General Recipe".
        return $@"
Recipe Score Breakdown:
─────────────────────────────
High Confidence: +{HighConfidenceScore} ({HighConfidenceMatches.Count} matches)
Medium Confidence: +{MediumConfidenceScore} ({MediumConfidenceMatches.Count} matches)
Low Confidence: +{LowConfidenceScore} ({LowConfidenceMatches.Count} matches)
Negative: {NegativeScore} ({NegativeMatches.Count} matches)
Structural Bonus: +{StructuralBonus}
─────────────────────────────
TOTAL SCORE: {TotalScore}
IS RECIPE: {IsRecipe()}
PRIMARY CATEGORY: {PrimaryCategory ?? "General Recipe"}
";
    }
}

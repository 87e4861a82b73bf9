/*
 * Scores a text chunk for how strongly it reads as semiconductor material-tracking content (lots,
 * wafers, carriers, load ports, genealogy, MES) and can sort it into a tracking category.
 * ScoreChunk lowercases the text once and adds weighted points for each keyword-list entry
 * present. It subtracts points for off-topic phrases, then adds fixed bonuses from regex hits on
 * the original text and from two substring-count structure checks. IsMaterialTrackingChunk
 * compares that sum to a threshold, the category methods count per-category keyword hits, and
 * GetScoreBreakdown repeats the same checks to fill a MaterialTrackingScoreBreakdown report.
 * Shared data is static readonly lists and compiled patterns, and no method writes to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SyleRen.Core.Constants
{
  /// <summary>
  /// Keyword weights are +4 for each high-confidence entry found, +2 for each medium one, +1 for
  /// each low one and -3 for each negative one. An entry counts once no matter how often it
  /// appears, and a phrase and the single words inside it are scored separately.
  /// </summary>
  public static class MaterialTrackingChunkScorer
  {
    // Regex patterns for semiconductor material tracking identifiers
    private static readonly Regex LotIdPattern = new Regex(@"\b(LOT|L)[:\-_]?\s*(?=[A-Z]*\d)[A-Z0-9]{4,12}\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    /// <summary>
    /// Matches a W, wafer or slot prefix with an optional '#' or ':' and a one- or two-digit
    /// number, e.g. 'W03' or 'slot#12'. Because 'slot' is also a SlotPositionPattern prefix, text
    /// like 'slot 5' counts toward both patterns.
    /// </summary>
    private static readonly Regex WaferIdPattern = new Regex(@"\b(W|wafer|slot)\s*[#:]?\s*\d{1,2}\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    /// <summary>
    /// Needs a FOUP, SMIF, carrier or cassette prefix, then a token with a digit after any leading
    /// letters (the lookahead). So 'FOUP-A12' matches while 'carrier tracking' does not.
    /// </summary>
    private static readonly Regex CarrierIdPattern = new Regex(@"\b(FOUP|SMIF|carrier|cassette)[:\-_]?\s*(?=[A-Z]*\d)[A-Z0-9]+\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    /// <summary>
    /// ScoreChunk only rewards this pattern at three or more hits, e.g. 'slot 1, slot 2, pos 3'.
    /// </summary>
    private static readonly Regex SlotPositionPattern = new Regex(@"\b(slot|position|pos)\s*[#:]?\s*\d{1,2}\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    /// <summary>
    /// Matches either a bracketed run of at least five X, O, dash or space characters such as
    /// '[XXOO-X]', or a 'slot N: empty/occupied/present' line. IgnoreCase lets lowercase x and o
    /// count too.
    /// </summary>
    private static readonly Regex WaferMapPattern = new Regex(@"(\[\s*[XO\-\s]{5,}\s*\]|slot\s*\d+\s*:\s*(empty|occupied|present))", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    // High-confidence material tracking indicators (weight +4)
    private static readonly string[] HighConfidenceIndicators = new[]
    {
      "lot tracking", "lot ID", "lot number", "lot history", "lot status", "lot hold", "lot release", "lot split", "lot merge", "lot genealogy", "lot routing",
      "batch tracking", "batch ID", "batch number", "wafer tracking", "wafer location", "wafer position", "wafer ID", "wafer map", "wafer count", "wafer history",
      "substrate tracking", "substrate ID", "substrate location", "genealogy", "parent lot", "child lot", "split lot", "merge lot", "lot lineage", "wafer lineage",
      "traceability", "material history", "carrier management", "carrier ID", "carrier tracking", "FOUP tracking", "FOUP ID", "SMIF pod", "cassette tracking", "cassette ID",
      "carrier state", "carrier location", "load port", "LP1", "LP2", "load port status", "carrier load", "carrier unload", "docking", "undocking", "port assignment",
      "MES integration", "MES interface", "MES communication", "lot validation", "recipe validation", "routing validation", "track in", "track out", "lot complete",
      "WIP", "work in progress", "WIP tracking", "WIP location", "queue", "buffer", "stocker", "AMHS"
    };

    // Medium-confidence indicators (weight +2)
    private static readonly string[] MediumConfidenceIndicators = new[]
    {
      "lot", "batch", "wafer", "substrate", "carrier", "tracking", "location", "position", "slot", "FOUP", "SMIF", "cassette", "pod", "container",
      "dock", "undock", "load", "unload", "OCR", "OTF", "wafer reader", "barcode", "RFID", "notch", "flat", "alignment", "orientation", "present", "absent",
      "empty", "occupied", "available", "hold", "release", "scrap", "rework", "routing", "route", "flow", "step", "operation", "recipe", "process", "sequence",
      "MES", "host", "factory", "fab", "transaction", "validate", "verify", "confirm"
    };

    // Low-confidence indicators (weight +1)
    private static readonly string[] LowConfidenceIndicators = new[]
    {
      "transfer", "move", "transport", "pick", "place", "robot", "handler", "arm", "end effector", "chamber", "station", "tool", "equipment",
      "state", "status", "condition", "count", "quantity"
    };

    // Negative indicators (weight -3) — content that is NOT material tracking
    private static readonly string[] NegativeIndicators = new[]
    {
      "recipe parameter", "process parameter", "deposition rate", "etch rate", "uniformity", "film thickness", "setpoint",
      "PM schedule", "preventive maintenance", "calibration", "rebuild", "overhaul", "LOTO", "work order", "alarm code", "error code", "fault code",
      "troubleshoot", "TSG", "root cause", "you will learn", "this lesson", "quiz", "certification"
    };

    // Keywords per material tracking category
    private static readonly Dictionary<string, string[]> CategoryKeywords = new Dictionary<string, string[]>
    {
      ["Lot Tracking"] = new[] { "lot", "batch", "lot ID", "lot number", "lot history", "lot status" },
      ["Wafer Location"] = new[] { "wafer location", "wafer position", "slot", "position", "present", "absent" },
      ["Genealogy"] = new[] { "genealogy", "parent", "child", "split", "merge", "lineage", "traceability" },
      ["Carrier Management"] = new[] { "carrier", "FOUP", "SMIF", "cassette", "pod", "dock", "undock" },
      ["Load Port"] = new[] { "load port", "LP", "dock", "undock", "load", "unload", "port" },
      ["MES Integration"] = new[] { "MES", "host", "track in", "track out", "validate", "transaction" },
      ["Wafer ID"] = new[] { "OCR", "OTF", "wafer ID", "barcode", "RFID", "reader", "notch", "flat" },
      ["WIP Management"] = new[] { "WIP", "queue", "buffer", "stocker", "AMHS", "transport" },
      ["Routing"] = new[] { "routing", "route", "flow", "step", "operation", "sequence" }
    };

    /// <summary>
    /// Compute a numeric score for a chunk of text to determine if it is semiconductor material tracking content.
    /// </summary>
    public static int ScoreChunk(string chunkText)
    {
      // Null, empty or whitespace-only input scores 0 without being scanned, so
      // IsMaterialTrackingChunk returns false for it at any positive threshold.
      if (string.IsNullOrWhiteSpace(chunkText))
        return 0;

      // Keyword lists are matched against this invariant-lowercased copy, while the regexes below
      // run on the original text and rely on IgnoreCase.
      var lowerText = chunkText.ToLowerInvariant();
      var score = 0;

      // Each list contributes its weight times the number of distinct entries present. For
      // example, 'check wafer map for lot' gives 4 ('wafer map') + 2 ('wafer') + 2 ('lot') = 8,
      // which already meets the default threshold of 6.
      score += ScoreIndicators(lowerText, HighConfidenceIndicators, 4);
      score += ScoreIndicators(lowerText, MediumConfidenceIndicators, 2);
      score += ScoreIndicators(lowerText, LowConfidenceIndicators, 1);
      // Each negative entry subtracts 3, so a chunk that also mentions 'calibration' and
      // 'setpoint' loses 6.
      score += ScoreIndicators(lowerText, NegativeIndicators, -3);

      // LotIdPattern needs a LOT or L prefix and an optional ':', '-' or '_', then a 4-12
      // character token with a digit after any leading letters. So 'LOT-A1234' matches but 'lot
      // number' does not. Any hit adds 5 plus one per match, so two lot IDs add 7.
      var lotMatches = LotIdPattern.Matches(chunkText);
      if (lotMatches.Count > 0)
        score += 5 + lotMatches.Count;

      // Wafer IDs need at least two hits; the bonus is 4 plus half the count rounded down, so 3
      // hits add 5 and 4 hits add 6.
      var waferMatches = WaferIdPattern.Matches(chunkText);
      if (waferMatches.Count >= 2)
        score += 4 + (waferMatches.Count / 2);

      // One carrier ID is enough, and further carrier matches add nothing more.
      if (CarrierIdPattern.IsMatch(chunkText))
        score += 4;

      var slotMatches = SlotPositionPattern.Matches(chunkText);
      if (slotMatches.Count >= 3)
        score += 3;

      if (WaferMapPattern.IsMatch(chunkText))
        score += 5;

      // Both structure checks use the lowercased copy and plain substring tests, not word
      // boundaries.
      if (HasMaterialTableStructure(lowerText))
        score += 5;

      if (HasGenealogyStructure(lowerText))
        score += 4;

      return score;
    }

    /// <summary>
    /// Phrases containing a space are found by plain substring search, and single words go through
    /// ContainsWord so that 'mes' does not match inside 'times'. Each entry scores at most once.
    /// </summary>
    private static int ScoreIndicators(string lowerText, string[] indicators, int scorePerMatch)
    {
      var score = 0;
      foreach (var indicator in indicators)
      {
        if (indicator.Contains(' '))
        {
          if (lowerText.Contains(indicator.ToLowerInvariant()))
            score += scorePerMatch;
        }
        else if (ContainsWord(lowerText, indicator.ToLowerInvariant()))
        {
          score += scorePerMatch;
        }
      }
      return score;
    }

    /// <summary>
    /// Scans each case-insensitive occurrence and accepts the first with no letter or digit on
    /// either side. For 'lot' in 'lots lot', the hit at 0 is rejected because 's' follows; the
    /// search resumes at 3, and the hit at 5 is accepted because it ends the text.
    /// </summary>
    private static bool ContainsWord(string text, string word)
    {
      var startIdx = 0;
      while ((startIdx = text.IndexOf(word, startIdx, StringComparison.OrdinalIgnoreCase)) >= 0)
      {
        var isStartBoundary = startIdx == 0 || !char.IsLetterOrDigit(text[startIdx - 1]);
        var isEndBoundary = startIdx + word.Length >= text.Length || !char.IsLetterOrDigit(text[startIdx + word.Length]);
        if (isStartBoundary && isEndBoundary)
          return true;
        // Resuming past a rejected hit keeps the search moving forward until IndexOf finds
        // nothing.
        startIdx += word.Length;
      }
      return false;
    }

    /// <summary>
    /// Counts how many of the eight header words occur anywhere as substrings. Three or more, e.g.
    /// 'slot', 'status' and 'location', mark the text as a tracking table, and plural forms such as
    /// 'slots' count too.
    /// </summary>
    private static bool HasMaterialTableStructure(string lowerText)
    {
      var headers = new[] { "lot", "wafer", "slot", "position", "carrier", "status", "location", "step" };
      return headers.Count(h => lowerText.Contains(h)) >= 3;
    }

    /// <summary>
    /// The four groups are parent/source, child/target, split/merge and lineage/genealogy, and each
    /// counts once. Any two are enough, e.g. 'split from source lot' hits two groups.
    /// </summary>
    private static bool HasGenealogyStructure(string lowerText)
    {
      var hasParent = lowerText.Contains("parent") || lowerText.Contains("source");
      var hasChild = lowerText.Contains("child") || lowerText.Contains("target");
      var hasSplit = lowerText.Contains("split") || lowerText.Contains("merge");
      var hasLineage = lowerText.Contains("lineage") || lowerText.Contains("genealogy");
      return (hasParent ? 1 : 0) + (hasChild ? 1 : 0) + (hasSplit ? 1 : 0) + (hasLineage ? 1 : 0) >= 2;
    }

    /// <summary>
    /// Uses the same default threshold of 6 as MaterialTrackingScoreBreakdown.IsMaterialTracking.
    /// </summary>
    public static bool IsMaterialTrackingChunk(string chunkText, int threshold = 6)
    {
      return ScoreChunk(chunkText) >= threshold;
    }

    /// <summary>
    /// Counts distinct keyword hits per category and returns the leader; only a strictly higher
    /// count replaces it, so a tie keeps the category enumerated first. A best count below 2 gives
    /// null: 'carrier' alone returns null, while 'carrier on FOUP' returns 'Carrier Management'.
    /// </summary>
    public static string? DetectMaterialTrackingCategory(string chunkText)
    {
      if (string.IsNullOrWhiteSpace(chunkText))
        return null;

      var lowerText = chunkText.ToLowerInvariant();

      string? bestCategory = null;
      var bestScore = 0;

      foreach (var (category, keywords) in CategoryKeywords)
      {
        var keywordScore = keywords.Count(kw => kw.Contains(' ') ? lowerText.Contains(kw.ToLowerInvariant()) : ContainsWord(lowerText, kw.ToLowerInvariant()));
        if (keywordScore > bestScore)
        {
          bestScore = keywordScore;
          bestCategory = category;
        }
      }

      return bestScore >= 2 ? bestCategory : null;
    }

    /// <summary>
    /// Unlike DetectMaterialTrackingCategory, this keeps every category with at least one hit,
    /// paired with its count. Empty input gives an empty dictionary rather than null.
    /// </summary>
    public static Dictionary<string, int> DetectAllMaterialTrackingCategories(string chunkText)
    {
      var results = new Dictionary<string, int>();
      if (string.IsNullOrWhiteSpace(chunkText))
        return results;

      var lowerText = chunkText.ToLowerInvariant();

      foreach (var (category, keywords) in CategoryKeywords)
      {
        var score = keywords.Count(kw => kw.Contains(' ') ? lowerText.Contains(kw.ToLowerInvariant()) : ContainsWord(lowerText, kw.ToLowerInvariant()));
        if (score >= 1)
          results[category] = score;
      }

      return results;
    }

    /// <summary>
    /// Returns lot matches in first-seen order, uppercased before the duplicate check, so
    /// 'lot-a1234' and 'LOT-A1234' become one entry. The prefix and separator stay in the value.
    /// </summary>
    public static List<string> ExtractLotIds(string chunkText)
    {
      var ids = new List<string>();
      if (string.IsNullOrWhiteSpace(chunkText))
        return ids;

      var matches = LotIdPattern.Matches(chunkText);
      foreach (Match match in matches)
      {
        var value = match.Value.ToUpper();
        if (!ids.Contains(value))
          ids.Add(value);
      }

      return ids;
    }

    /// <summary>
    /// Carrier matches keep their original casing and are compared exactly, so 'FOUP-A12' and
    /// 'foup-a12' are both returned.
    /// </summary>
    public static List<string> ExtractCarrierIds(string chunkText)
    {
      var ids = new List<string>();
      if (string.IsNullOrWhiteSpace(chunkText))
        return ids;

      var matches = CarrierIdPattern.Matches(chunkText);
      foreach (Match match in matches)
      {
        if (!ids.Contains(match.Value))
          ids.Add(match.Value);
      }

      return ids;
    }

    /// <summary>
    /// Re-runs the checks of ScoreChunk and records which entries matched, what each tier scored
    /// and which IDs were found. Empty input returns a breakdown with zero scores, empty lists and
    /// a null PrimaryCategory.
    /// </summary>
    public static MaterialTrackingScoreBreakdown GetScoreBreakdown(string chunkText)
    {
      if (string.IsNullOrWhiteSpace(chunkText))
        return new MaterialTrackingScoreBreakdown();

      var lowerText = chunkText.ToLowerInvariant();

      var breakdown = new MaterialTrackingScoreBreakdown
      {
        HighConfidenceMatches = HighConfidenceIndicators.Where(i => i.Contains(' ') ? lowerText.Contains(i.ToLower()) : ContainsWord(lowerText, i.ToLower())).ToList(),
        MediumConfidenceMatches = MediumConfidenceIndicators.Where(i => i.Contains(' ') ? lowerText.Contains(i.ToLower()) : ContainsWord(lowerText, i.ToLower())).ToList(),
        LowConfidenceMatches = LowConfidenceIndicators.Where(i => i.Contains(' ') ? lowerText.Contains(i.ToLower()) : ContainsWord(lowerText, i.ToLower())).ToList(),
        NegativeMatches = NegativeIndicators.Where(i => i.Contains(' ') ? lowerText.Contains(i.ToLower()) : ContainsWord(lowerText, i.ToLower())).ToList(),
        HighConfidenceScore = HighConfidenceIndicators.Count(i => i.Contains(' ') ? lowerText.Contains(i.ToLower()) : ContainsWord(lowerText, i.ToLower())) * 4,
        MediumConfidenceScore = MediumConfidenceIndicators.Count(i => i.Contains(' ') ? lowerText.Contains(i.ToLower()) : ContainsWord(lowerText, i.ToLower())) * 2,
        LowConfidenceScore = LowConfidenceIndicators.Count(i => i.Contains(' ') ? lowerText.Contains(i.ToLower()) : ContainsWord(lowerText, i.ToLower())),
        NegativeScore = NegativeIndicators.Count(i => i.Contains(' ') ? lowerText.Contains(i.ToLower()) : ContainsWord(lowerText, i.ToLower())) * -3,
        LotIds = ExtractLotIds(chunkText),
        CarrierIds = ExtractCarrierIds(chunkText),
        HasWaferIds = WaferIdPattern.Matches(chunkText).Count >= 2,
        HasSlotPositions = SlotPositionPattern.Matches(chunkText).Count >= 3,
        HasWaferMap = WaferMapPattern.IsMatch(chunkText),
        HasMaterialTable = HasMaterialTableStructure(lowerText),
        HasGenealogy = HasGenealogyStructure(lowerText)
      };

      // The lot bonus here counts distinct uppercased IDs, whereas ScoreChunk counts every regex
      // match. Text that repeats 'LOT-A1234' twice therefore gets 6 here and 7 from ScoreChunk.
      var lotMatches = breakdown.LotIds.Count;
      var waferMatches = WaferIdPattern.Matches(chunkText).Count;

      breakdown.StructuralBonus = 
        (lotMatches > 0 ? 5 + lotMatches : 0) + 
        (waferMatches >= 2 ? 4 + (waferMatches / 2) : 0) + 
        (breakdown.CarrierIds.Count > 0 ? 4 : 0) + 
        (breakdown.HasSlotPositions ? 3 : 0) + 
        (breakdown.HasWaferMap ? 5 : 0) + 
        (breakdown.HasMaterialTable ? 5 : 0) + 
        (breakdown.HasGenealogy ? 4 : 0);

      breakdown.TotalScore = 
        breakdown.HighConfidenceScore + 
        breakdown.MediumConfidenceScore + 
        breakdown.LowConfidenceScore + 
        breakdown.NegativeScore + 
        breakdown.StructuralBonus;

      // Categories and PrimaryCategory come from separate calls that each lowercase the text
      // again.
      breakdown.Categories = DetectAllMaterialTrackingCategories(chunkText);
      breakdown.PrimaryCategory = DetectMaterialTrackingCategory(chunkText);

      return breakdown;
    }
  }

  // ─────────────────────────────
  // SCORE BREAKDOWN MODEL
  // ─────────────────────────────
  public class MaterialTrackingScoreBreakdown
  {
    /// <summary>
    /// Match lists hold entries in their original list spelling, e.g. 'lot ID', not the lowercased
    /// text.
    /// </summary>
    public List<string> HighConfidenceMatches { get; set; } = new List<string>();
    public List<string> MediumConfidenceMatches { get; set; } = new List<string>();
    public List<string> LowConfidenceMatches { get; set; } = new List<string>();
    public List<string> NegativeMatches { get; set; } = new List<string>();
    public int HighConfidenceScore { get; set; }
    public int MediumConfidenceScore { get; set; }
    public int LowConfidenceScore { get; set; }
    public int NegativeScore { get; set; }
    /// <summary>
    /// GetScoreBreakdown sets StructuralBonus to the sum of the regex and structure bonuses, then
    /// sets TotalScore to that sum plus the four tier scores.
    /// </summary>
    public int StructuralBonus { get; set; }
    public int TotalScore { get; set; }
    public List<string> LotIds { get; set; } = new List<string>();
    public List<string> CarrierIds { get; set; } = new List<string>();
    public bool HasWaferIds { get; set; }
    public bool HasSlotPositions { get; set; }
    public bool HasWaferMap { get; set; }
    public bool HasMaterialTable { get; set; }
    public bool HasGenealogy { get; set; }
    public Dictionary<string, int> Categories { get; set; } = new Dictionary<string, int>();
    public string? PrimaryCategory { get; set; }

    public bool IsMaterialTracking(int threshold = 6)
    {
      return TotalScore >= threshold;
    }

    public override string ToString()
    {
      // The report shows at most five lot IDs and three carrier IDs, prints 'None' for an empty
      // list and prints 'General Tracking' when PrimaryCategory is null. It judges the total
      // against the default threshold of 6.
      var lots = LotIds.Count > 0 ? string.Join(", ", LotIds.Take(5)) : "None";
      var carriers = CarrierIds.Count > 0 ? string.Join(", ", CarrierIds.Take(3)) : "None";
      return "Material Tracking Score Breakdown:\r\n" +
        "─────────────────────────────\r\n" +
        $"High Confidence: +{HighConfidenceScore} ({HighConfidenceMatches.Count} matches)\r\n" +
        $"Medium Confidence: +{MediumConfidenceScore} ({MediumConfidenceMatches.Count} matches)\r\n" +
        $"Low Confidence: +{LowConfidenceScore} ({LowConfidenceMatches.Count} matches)\r\n" +
        $"Negative: {NegativeScore} ({NegativeMatches.Count} matches)\r\n" +
        $"Structural Bonus: +{StructuralBonus}\r\n" +
        "─────────────────────────────\r\n" +
        $"Lot IDs: {lots}\r\n" +
        $"Carrier IDs: {carriers}\r\n" +
        $"TOTAL SCORE: {TotalScore}\r\n" +
        $"IS MATERIAL TRACKING: {IsMaterialTracking()}\r\n" +
        $"PRIMARY CATEGORY: {PrimaryCategory ?? "General Tracking"}";
    }
  }
}

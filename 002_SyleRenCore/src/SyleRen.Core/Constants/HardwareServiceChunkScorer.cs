using System.Text.RegularExpressions;

namespace SyleRen.Core.Constants;

/// <summary>
/// Scores chunks for hardware service content: components, assemblies, parts, wiring and
/// mechanical work on the physical tool (the PLC/hardware service agent's domain).
/// Same weights as the other domain scorers: high +4, medium +2, low +1, negative -3, plus structural bonuses.
/// </summary>
public static class HardwareServiceChunkScorer
{
    // Part numbers: "P/N 0010-12345", "PN: 853-012345-001", "part number 0190-00123"
    private static readonly Regex PartNumberPattern = new(
        @"\b(P/?N|part\s*(number|no\.?))\s*[#:]?\s*[A-Z0-9]{2,6}(-[A-Z0-9]{2,8}){1,3}\b",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    // Board, connector and fuse designators: "J12", "CN3", "F4", "PCB-2", "TB1-4"
    private static readonly Regex DesignatorPattern = new(
        @"\b(J|CN|P|F|TB|PCB|K|CB)-?\d{1,3}(-\d{1,3})?\b",
        RegexOptions.Compiled);

    // Torque / dimension specs: "12 N·m", "25 in-lb", "0.5 mm"
    private static readonly Regex SpecValuePattern = new(
        @"\b\d+(\.\d+)?\s*(N[·\.\-]?m|in[-\s]?lbs?|ft[-\s]?lbs?|mm|VAC|VDC)\b",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    private static readonly string[] HighConfidenceIndicators =
    {
        "part number", "spare part", "field replaceable", "FRU", "assembly drawing", "exploded view",
        "wiring diagram", "schematic", "pin assignment", "pinout", "connector", "circuit board", "PCB",
        "power supply", "servo motor", "stepper motor", "motor driver", "encoder", "PLC", "I/O board",
        "torque spec", "torque to", "mounting bolt", "bearing", "belt tension", "linear guide",
        "remove the cover", "replace the board", "hardware replacement", "board ID"
    };

    private static readonly string[] MediumConfidenceIndicators =
    {
        "hardware", "component", "assembly", "module", "board", "cable", "harness", "fuse", "relay",
        "motor", "actuator", "cylinder", "valve", "bracket", "screw", "bolt", "fastener", "torque",
        "install", "remove", "replace", "disassemble", "reassemble", "mount", "wiring", "voltage", "breaker"
    };

    private static readonly string[] LowConfidenceIndicators =
    {
        "cover", "panel", "frame", "chassis", "power", "ground", "tool", "wrench", "mechanical", "electrical"
    };

    // Content that is NOT hardware service
    private static readonly string[] NegativeIndicators =
    {
        "you will learn", "this lesson", "quiz", "recipe parameter", "process window",
        "stream function", "lot history", "shift summary", "OEE", "yield trend"
    };

    /// <summary>
    /// Compute a numeric score for a chunk of text to determine if it is hardware service content.
    /// </summary>
    public static int ScoreChunk(string chunkText)
    {
        if (string.IsNullOrWhiteSpace(chunkText))
            return 0;

        var lowerText = chunkText.ToLowerInvariant();
        var score = 0;

        score += ScoreIndicators(lowerText, HighConfidenceIndicators, 4);
        score += ScoreIndicators(lowerText, MediumConfidenceIndicators, 2);
        score += ScoreIndicators(lowerText, LowConfidenceIndicators, 1);
        score += ScoreIndicators(lowerText, NegativeIndicators, -3);

        // STRONG BONUS for part numbers
        var partMatches = PartNumberPattern.Matches(chunkText);
        if (partMatches.Count > 0)
            score += 5 + partMatches.Count;

        // BONUS for several connector/board designators
        if (DesignatorPattern.Matches(chunkText).Count >= 2)
            score += 3;

        // BONUS for torque or dimension specs
        if (SpecValuePattern.IsMatch(chunkText))
            score += 3;

        return score;
    }

    public static bool IsHardwareServiceChunk(string chunkText, int threshold = 6)
    {
        return ScoreChunk(chunkText) >= threshold;
    }

    private static int ScoreIndicators(string lowerText, string[] indicators, int scorePerMatch)
    {
        var score = 0;
        foreach (var indicator in indicators)
        {
            var lowerIndicator = indicator.ToLowerInvariant();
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
            index += word.Length;
        }
        return false;
    }
}

/*
 * Turns SECS values and their text forms into one-line display tokens, such as "{U1 5}" for a
 * scalar and "L {U1 5} {A ok}" for a list. FormatSecsValue walks a typed value tree directly.
 * NormalizeAngleBracketContent rewrites text from outside: it strips an "SxFy (...)" wrapper,
 * expands LIST markup item by item and maps tag names to token codes, recursing for nested lists.
 * BuildMessageDetails and ExtractContentFromResponse run their text through that normalizer before
 * showing it.
 */
using System.Text;
using System.Text.RegularExpressions;
using GarnoNex.Secs.Values;

namespace FactoryHostBackEnd.Helpers;

public static class SecsMessageDisplayFormatter
{
    /// <summary>
    /// A Boolean is shown as 1 or 0, so true gives "{Bo 1}". A null value is shown as the empty
    /// list "L {}". Any other value type uses its ToString text, passed through
    /// NormalizeAngleBracketContent.
    /// </summary>
    public static string FormatSecsValue(SecsValue value)
    {
        return value switch
        {
            LValue list => FormatList(list),
            AValue ascii => $"{{A {ascii.Value}}}",
            BiValue binary => FormatBinary(binary),
            BoValue booleanValue => $"{{Bo {(booleanValue.Value ? 1 : 0)}}}",
            U1Value u1 => $"{{U1 {u1.Value}}}",
            U2Value u2 => $"{{U2 {u2.Value}}}",
            U4Value u4 => $"{{U4 {u4.Value}}}",
            U8Value u8 => $"{{U8 {u8.Value}}}",
            I1Value i1 => $"{{I1 {i1.Value}}}",
            I2Value i2 => $"{{I2 {i2.Value}}}",
            I4Value i4 => $"{{I4 {i4.Value}}}",
            I8Value i8 => $"{{I8 {i8.Value}}}",
            F4Value f4 => $"{{F4 {f4.Value}}}",
            F8Value f8 => $"{{F8 {f8.Value}}}",
            null => "L {}",
            _ => NormalizeAngleBracketContent(value.ToString() ?? string.Empty)
        };
    }

    /// <summary>
    /// Normalizes content inside the &lt; &gt; bracket of SxFy to ES pretty-print token format.
    /// </summary>
    public static string NormalizeAngleBracketContent(string content)
    {
        // Blank or whitespace-only content gives an empty string, not "L {}".
        if (string.IsNullOrWhiteSpace(content))
        {
            return string.Empty;
        }

        var trimmed = content.Trim();

        // Text already in list token form is returned as is, so normalizing a result a second time
        // leaves it unchanged.
        if (trimmed.StartsWith("L {", StringComparison.Ordinal) || trimmed.StartsWith("L{", StringComparison.Ordinal))
        {
            return trimmed;
        }

        // Takes the text from the first "(" to the last ")" and recurses on it, so "S1F2 (<LIST
        // />)" gives "L {}". Empty parentheses fail the ".+" capture, and the text falls through
        // to the later checks.
        if (Regex.IsMatch(trimmed, @"^S\d+F\d+\s*\(", RegexOptions.IgnoreCase))
        {
            var nested = Regex.Match(trimmed, @"\((.+)\)\s*$", RegexOptions.Singleline);
            if (nested.Success)
            {
                return NormalizeAngleBracketContent(nested.Groups[1].Value.Trim());
            }
        }

        if (trimmed.Equals("<LIST />", StringComparison.OrdinalIgnoreCase) ||
            trimmed.Equals("<LIST/>", StringComparison.OrdinalIgnoreCase))
        {
            return "L {}";
        }

        // The opening tag must be exactly "<LIST>" with no attributes. The greedy body runs to the
        // final "</LIST>".
        var listMatch = Regex.Match(
            trimmed,
            @"^<LIST>(.*)</LIST>$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        if (listMatch.Success)
        {
            var items = ExtractAngleBracketItems(listMatch.Groups[1].Value);
            // For example, "<LIST><UI1>5</UI1><A>ok</A></LIST>" gives "L {U1 5} {A ok}". Elements
            // with tag names outside the known set are dropped silently.
            return items.Count == 0 ? "L {}" : $"L {string.Join(" ", items)}";
        }

        // If a lone element doesn't match the known tags, the trimmed text is returned unchanged.
        if (trimmed.StartsWith("<", StringComparison.Ordinal))
        {
            var singleItem = FormatAngleBracketItem(trimmed);
            if (!string.IsNullOrEmpty(singleItem))
            {
                return singleItem;
            }
        }

        return trimmed;
    }

    private static string FormatList(LValue list)
    {
        if (list.Value == null || list.Value.Count == 0)
        {
            return "L {}";
        }

        // Nested lists recurse without braces around the inner list, so a list holding a list of
        // I4 1 gives "L L {I4 1}".
        var items = list.Value.Select(FormatSecsValue).ToList();
        return $"L {string.Join(" ", items)}";
    }

    private static string FormatBinary(BiValue binary)
    {
        // The elements are joined with spaces. If reading the binary value throws
        // InvalidOperationException, "{Bi 0}" is shown instead.
        try
        {
            return $"{{Bi {string.Join(" ", binary.Value)}}}";
        }
        catch (InvalidOperationException)
        {
            return "{Bi 0}";
        }
    }

    /// <summary>
    /// In the pattern, group 1 is the tag name and group 2 is the body. An opening LIST tag that
    /// isn't self-closing pushes "d", and "&lt;/LIST&gt;" pops it. The final conditional fails
    /// while "d" is nonzero, so the lazy body stops only at the closing tag that matches its own
    /// opening. When the text is "&lt;BOOLEAN&gt;", "BO" is tried first, fails the following "&gt;"
    /// check and backtracks to "BOOLEAN".
    /// </summary>
    private static List<string> ExtractAngleBracketItems(string listBody)
    {
        var items = new List<string>();
        var itemPattern = new Regex(
            @"<(ASC|A|UI1|UI2|UI4|UI8|I1|I2|I4|I8|F4|F8|BIN|BI|BO|BOOLEAN|LIST)(?:\s[^>]*)?>((?:<LIST\b[^>]*/>|<LIST\b[^>]*(?<!/)>(?<d>)|</LIST>(?<-d>)|(?!</?LIST\b).)*?(?(d)(?!)))</\1>",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        // Matches are taken left to right without overlap, and any text between elements is
        // ignored.
        foreach (Match match in itemPattern.Matches(listBody))
        {
            var formatted = FormatAngleBracketToken(match.Groups[1].Value, match.Groups[2].Value);
            if (!string.IsNullOrEmpty(formatted))
            {
                items.Add(formatted);
            }
        }

        return items;
    }

    private static string FormatAngleBracketItem(string token)
    {
        // The backreference makes the closing tag repeat the opening name, case-insensitively. The
        // anchors require the token to be a single element.
        var match = Regex.Match(
            token,
            @"^<(ASC|A|UI1|UI2|UI4|UI8|I1|I2|I4|I8|F4|F8|BIN|BI|BO|BOOLEAN|LIST)(?:\s[^>]*)?>(.*?)</\1>$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        if (!match.Success)
        {
            return string.Empty;
        }

        return FormatAngleBracketToken(match.Groups[1].Value, match.Groups[2].Value);
    }

    private static string FormatAngleBracketToken(string rawType, string rawValue)
    {
        // Tag names are compared after uppercasing, so "ui1" and "UI1" both become "U1".
        var typeToken = rawType.ToUpperInvariant() switch
        {
            "ASC" or "A" => "A",
            "UI1" => "U1",
            "UI2" => "U2",
            "UI4" => "U4",
            "UI8" => "U8",
            "I1" => "I1",
            "I2" => "I2",
            "I4" => "I4",
            "I8" => "I8",
            "F4" => "F4",
            "F8" => "F8",
            "BIN" or "BI" => "Bi",
            "BO" or "BOOLEAN" => "Bo",
            "LIST" => "L",
            _ => rawType
        };

        var value = rawValue.Trim();
        // A nested list is wrapped in LIST tags again and normalized, which formats its own items
        // recursively.
        if (typeToken == "L")
        {
            return NormalizeAngleBracketContent($"<LIST>{value}</LIST>");
        }

        if (string.IsNullOrEmpty(value))
        {
            // An empty value keeps a trailing space, as in "{A }".
            return $"{{{typeToken} }}";
        }

        return $"{{{typeToken} {value}}}";
    }

    public static string BuildMessageDetails(
        string streamFunction,
        string timestamp,
        string directionText,
        string tid,
        string content)
    {
        var normalizedContent = NormalizeAngleBracketContent(content);
        var builder = new StringBuilder();
        builder.AppendLine($"Message: {streamFunction}");
        builder.AppendLine($"Time: {timestamp}");
        builder.AppendLine($"Direction: {directionText}");
        builder.AppendLine($"TID: {tid}");
        builder.AppendLine($"Content: {normalizedContent}");
        // TrimEnd drops the newline left by the last AppendLine.
        return builder.ToString().TrimEnd();
    }

    public static string ExtractContentFromResponse(string responseText)
    {
        if (string.IsNullOrWhiteSpace(responseText))
        {
            return string.Empty;
        }

        var trimmed = responseText.Trim();
        // This search is not anchored at the start, unlike the check in
        // NormalizeAngleBracketContent. So "Reply: S1F2 (<LIST />)" still yields "L {}". Text with
        // no such wrapper is normalized whole.
        var match = Regex.Match(
            trimmed,
            @"S\d+F\d+\s*\((.+)\)\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        if (match.Success)
        {
            return NormalizeAngleBracketContent(match.Groups[1].Value.Trim());
        }

        return NormalizeAngleBracketContent(trimmed);
    }
}

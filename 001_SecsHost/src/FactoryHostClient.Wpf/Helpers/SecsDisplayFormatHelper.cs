/*
 * Brings SECS message text from several sources into one display form. Angle-bracket content such
 * as <LIST><UI4>5</UI4></LIST> is rewritten as curly SML "L {U4 5}", an SxFy(...) wrapper is
 * stripped to its inner content, and detail blocks become labelled
 * Message/Time/Direction/TID/Content lines. NormalizeContent is the common step: the other public
 * methods peel labels or wrappers off first, then pass the rest through it.
 * NormalizeAngleBracketContent and ExtractAngleBracketItems call each other to handle nested
 * lists.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace FactoryHostClient.Wpf.Helpers;

/// <summary>Formats SECS message details for the message browser and send dialog.</summary>
public static class SecsDisplayFormatHelper
{
    public static string NormalizeContent(string content)
    {
        if (string.IsNullOrWhiteSpace(content))
        {
            return string.Empty;
        }

        return NormalizeAngleBracketContent(content.Trim());
    }

    public static string BuildMessageDetails(
        string streamFunction,
        string timestamp,
        string directionText,
        string tid,
        string content)
    {
        var normalized = NormalizeContent(content);
        var details = new StringBuilder();
        details.AppendLine($"Message: {streamFunction}");
        details.AppendLine($"Time: {timestamp}");
        details.AppendLine($"Direction: {directionText}");
        details.AppendLine($"TID: {tid}");
        details.AppendLine($"Content: {normalized}");
        // TrimEnd drops the trailing newline left by the last AppendLine.
        return details.ToString().TrimEnd();
    }

    public static string ExtractContentFromResponse(string responseText)
    {
        if (string.IsNullOrWhiteSpace(responseText))
        {
            return string.Empty;
        }

        var trimmed = responseText.Trim();
        // Matches text ending in SxFy(...). The greedy .+ with the $ anchor takes everything from
        // the first '(' to the final ')', so nested parentheses stay in the content.
        var sfMatch = Regex.Match(trimmed, @"S\d+F\d+\s*\((.+)\)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        if (sfMatch.Success)
        {
            return NormalizeContent(sfMatch.Groups[1].Value.Trim());
        }

        return NormalizeContent(trimmed);
    }

    /// <summary>
    /// Terminal log text from a <c>SecsBusHost</c> equipment-send response (S2F2 is a normal reply, not connection loss).
    /// </summary>
    public static string ExtractTerminalDisplayText(string? busMessage)
    {
        if (string.IsNullOrWhiteSpace(busMessage))
        {
            return string.Empty;
        }

        // Like ExtractContentFromResponse, but also accepts a trailing |TID:n suffix. For example,
        // "S10F1 (L {A hello})|TID:5" captures "L {A hello}".
        var sfMatch = Regex.Match(
            busMessage,
            @"S\d+F\d+\s*\((.+)\)(?:\|TID:-?\d+)?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        if (!sfMatch.Success)
        {
            return ExtractContentFromResponse(busMessage);
        }

        var normalized = NormalizeContent(sfMatch.Groups[1].Value.Trim());
        var operatorBodies = Regex.Matches(
            normalized,
            @"\{A\s+([^}]*)\}",
            RegexOptions.IgnoreCase);
        if (operatorBodies.Count > 0)
        {
            // When ASCII items are present, only the last one's text is returned, so the example
            // above shows "hello".
            return operatorBodies[^1].Groups[1].Value.Trim();
        }

        return normalized;
    }

    public static string NormalizeDetailedInfo(string detailedInfo)
    {
        if (string.IsNullOrWhiteSpace(detailedInfo))
        {
            // Blank input, including null, is returned as it came rather than as an empty string.
            return detailedInfo;
        }

        // A block with a "Full Response:" label and an SxFy after "Response:" is rebuilt from
        // scratch as equipment-to-host with TID "N/A". The current local time is used when there
        // is no Time line.
        if (detailedInfo.Contains("Full Response:", StringComparison.OrdinalIgnoreCase))
        {
            var functionMatch = Regex.Match(detailedInfo, @"Response:\s*(S\d+F\d+)", RegexOptions.IgnoreCase);
            var timeMatch = Regex.Match(detailedInfo, @"Time:\s*(.+)", RegexOptions.IgnoreCase);
            var fullMatch = Regex.Match(detailedInfo, @"Full Response:\s*(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (functionMatch.Success && fullMatch.Success)
            {
                return BuildMessageDetails(
                    functionMatch.Groups[1].Value.Trim(),
                    timeMatch.Success ? timeMatch.Groups[1].Value.Trim() : DateTime.Now.ToString("HH:mm:ss.fff"),
                    "Equipment → Host",
                    "N/A",
                    ExtractContentFromResponse(fullMatch.Groups[1].Value.Trim()));
            }
        }

        // Otherwise each line is rewritten in place. Content lines are normalized, a Full Response
        // line becomes a Content line, and "->" in a Direction line becomes an arrow. Other lines
        // pass through, and the block is rejoined with the platform newline.
        var lines = detailedInfo.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
        for (var i = 0; i < lines.Length; i++)
        {
            var line = lines[i];
            if (line.StartsWith("Content:", StringComparison.OrdinalIgnoreCase))
            {
                var content = line["Content:".Length..].Trim();
                lines[i] = "Content: " + NormalizeContent(content);
                continue;
            }

            if (line.StartsWith("Full Response:", StringComparison.OrdinalIgnoreCase))
            {
                var full = line["Full Response:".Length..].Trim();
                lines[i] = "Content: " + ExtractContentFromResponse(full);
                continue;
            }

            if (line.StartsWith("Direction:", StringComparison.OrdinalIgnoreCase))
            {
                lines[i] = line.Replace("->", "→", StringComparison.Ordinal);
            }
        }

        return string.Join(Environment.NewLine, lines);
    }

    private static string NormalizeAngleBracketContent(string content)
    {
        // Content already in curly list form is left alone. This check is case-sensitive, unlike
        // the LIST tag match below.
        if (content.StartsWith("L {", StringComparison.Ordinal) ||
            content.StartsWith("L{", StringComparison.Ordinal))
        {
            return content;
        }

        // An SxFy(...) wrapper is stripped and the inner text normalized again, so "S1F4
        // (<LIST/>)" ends as "L {}".
        if (Regex.IsMatch(content, @"^S\d+F\d+\s*\(", RegexOptions.IgnoreCase))
        {
            var inner = Regex.Match(content, @"\((.+)\)\s*$", RegexOptions.Singleline);
            if (inner.Success)
            {
                return NormalizeAngleBracketContent(inner.Groups[1].Value.Trim());
            }
        }

        if (content.Equals("<LIST />", StringComparison.OrdinalIgnoreCase) ||
            content.Equals("<LIST/>", StringComparison.OrdinalIgnoreCase))
        {
            return "L {}";
        }

        // Only a value wrapped whole in one outer LIST tag is converted. Items are joined with
        // spaces after "L " without outer braces, e.g. "L {U4 5} {A x}".
        var listMatch = Regex.Match(content, @"^<LIST>(.*)</LIST>$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        if (listMatch.Success)
        {
            var items = ExtractAngleBracketItems(listMatch.Groups[1].Value);
            return items.Count == 0 ? "L {}" : "L " + string.Join(" ", items);
        }

        // Any other text, including a single element outside a LIST, is returned unchanged.
        return content;
    }

    private static List<string> ExtractAngleBracketItems(string listBody)
    {
        var items = new List<string>();
        // Each match is one element whose closing tag repeats its opening name through \1. The
        // balancing group d counts nested LIST opens, adding on <LIST…> and removing on </LIST>,
        // while self-closing <LIST/> is skipped. The final conditional fails while d is nonzero,
        // so a LIST body runs to its own closing tag rather than the first inner one.
        var elementRegex = new Regex(
            @"<(ASC|A|UI1|UI2|UI4|UI8|I1|I2|I4|I8|F4|F8|BIN|BI|BO|BOOLEAN|LIST)(?:\s[^>]*)?>((?:<LIST\b[^>]*/>|<LIST(?:\s[^>]*)?(?<!/)>(?<d>)|</LIST>(?<-d>)|(?!</?LIST\b).)*?(?(d)(?!)))</\1>",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        foreach (Match match in elementRegex.Matches(listBody))
        {
            // Tag names become SML type codes: ASC and A give A, BIN and BI give Bi, and BO and
            // BOOLEAN give Bo.
            var angleType = match.Groups[1].Value.ToUpperInvariant();
            var itemType = angleType switch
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
                _ => match.Groups[1].Value
            };
            var innerValue = match.Groups[2].Value.Trim();

            if (itemType == "L")
            {
                // A nested list is rebuilt as a LIST element and passed back through
                // NormalizeAngleBracketContent, so it appears inline as e.g. "L {U4 1}".
                items.Add(NormalizeAngleBracketContent("<LIST>" + innerValue + "</LIST>"));
                continue;
            }

            // An empty element such as <UI4></UI4> becomes "{U4 }", with a trailing space.
            items.Add(string.IsNullOrEmpty(innerValue) ? "{" + itemType + " }" : "{" + itemType + " " + innerValue + "}");
        }

        return items;
    }
}

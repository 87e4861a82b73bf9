/*
 * Pulls SECS-II content out of free log or response text. It finds and unwraps curly list bodies
 * "L {…}", decodes a B[n] binary item, collects unsigned ID values, reads item-type tokens, and
 * turns reply-code bytes and 4-byte message headers into readable values. IsListStart and
 * FindMatchingBrace are the shared core. IsListStart finds the '{' after an L or L[n] token, and
 * FindMatchingBrace walks from that brace with a depth counter that ignores braces inside double
 * quotes. The class keeps no state.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace FactoryHostClient.Wpf.Helpers;

/// <summary>Extracts S2F48-style curly list bodies <c>L {…}</c> from SecsBusHost / log text.</summary>
public static class SecsBusBodyExtractor
{
    public static string? TryExtractCurlyListBody(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        var trimmed = text.Trim();
        // Fast path: when the trimmed text itself opens with a list, the body is taken from
        // position 0. Otherwise the untrimmed text is scanned for the first L that opens a
        // balanced list.
        if (LooksLikeCurlyList(trimmed))
        {
            var whole = ExtractFrom(trimmed, 0);
            if (whole != null)
            {
                return whole;
            }
        }

        for (var i = 0; i < text.Length; i++)
        {
            if (IsListStart(text, i, out var typeEnd))
            {
                var captured = ExtractFrom(text, i);
                if (captured != null)
                {
                    return captured;
                }

                // When a list start has no matching close, the scan resumes just before its '{'
                // (the loop's i++ lands on it), so later candidates are still tried. For example,
                // "L {A x L {U4 1}" yields "L {U4 1}".
                i = Math.Max(i, typeEnd - 1);
            }
        }

        return null;
    }

    /// <summary>
    /// Only checks the prefix of the left-trimmed text and does not look for balanced braces, so
    /// "L[" alone passes.
    /// </summary>
    public static bool LooksLikeCurlyList(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        var t = text.TrimStart();
        return t.StartsWith("L[", StringComparison.OrdinalIgnoreCase)
            || t.StartsWith("L {", StringComparison.OrdinalIgnoreCase)
            || t.StartsWith("L{", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>True when <paramref name="index"/> starts L, L[], or L[] + whitespace before <c>{</c>.</summary>
    private static bool IsListStart(string text, int index, out int afterType)
    {
        afterType = index;
        if (index >= text.Length)
        {
            return false;
        }

        if (text[index] != 'L' && text[index] != 'l')
        {
            return false;
        }

        // An L preceded by a letter, digit or underscore belongs to a longer word, such as the "l"
        // in "Label {", and is rejected.
        if (index > 0 && (char.IsLetterOrDigit(text[index - 1]) || text[index - 1] == '_'))
        {
            return false;
        }

        var i = index + 1;
        // A bracketed length such as L[3] is skipped without reading its contents. An unclosed '['
        // runs to the end of the text, so the brace check below fails.
        if (i < text.Length && text[i] == '[')
        {
            i++;
            while (i < text.Length && text[i] != ']')
            {
                i++;
            }

            if (i < text.Length && text[i] == ']')
            {
                i++;
            }
        }

        while (i < text.Length && char.IsWhiteSpace(text[i]))
        {
            i++;
        }

        if (i >= text.Length || text[i] != '{')
        {
            return false;
        }

        // afterType becomes the index of the '{', which ExtractFrom and UnwrapCurlyListContent
        // pass to FindMatchingBrace.
        afterType = i;
        return true;
    }

    private static string? ExtractFrom(string text, int start)
    {
        if (!IsListStart(text, start, out var openBrace))
        {
            return null;
        }

        var end = FindMatchingBrace(text, openBrace);
        if (end < 0)
        {
            return null;
        }

        // The slice runs from the L through the matching '}', so the result keeps its type token,
        // e.g. "L[1] {U4 1}".
        return text.Substring(start, end - start + 1).Trim();
    }

    public static int FindMatchingBrace(string text, int openBrace)
    {
        if (openBrace < 0 || openBrace >= text.Length || text[openBrace] != '{')
        {
            return -1;
        }

        var depth = 0;
        var inQuote = false;
        for (var i = openBrace; i < text.Length; i++)
        {
            var c = text[i];
            // A double quote not preceded by a backslash toggles quoted mode, so braces inside
            // quoted values are not counted. In {A "a}"} the match is the final '}'.
            if (c == '"' && (i == 0 || text[i - 1] != '\\'))
            {
                inQuote = !inQuote;
                continue;
            }

            if (inQuote)
            {
                continue;
            }

            if (c == '{')
            {
                depth++;
            }
            else if (c == '}')
            {
                depth--;
                if (depth == 0)
                {
                    return i;
                }
            }
        }

        // -1 means the text ended before the depth returned to zero.
        return -1;
    }

    public static string UnwrapCurlyListContent(string listBody)
    {
        var trimmed = listBody.Trim();
        // Text that does not open with a list token is returned trimmed but otherwise unchanged,
        // and so is an unbalanced list.
        if (!IsListStart(trimmed, 0, out var open))
        {
            return trimmed;
        }

        var close = FindMatchingBrace(trimmed, open);
        if (close < 0 || close <= open)
        {
            return trimmed;
        }

        // Returns only what lies between the outer braces, so "L {U4 56}" becomes "U4 56".
        return trimmed.Substring(open + 1, close - open - 1).Trim();
    }

    /// <summary>
    /// Decodes SxFy content body like <c>B[16] 5 18 1 163 …</c> (post secsgem strip).
    /// </summary>
    public static byte[]? TryExtractBinaryBytes(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        // Matches the first B[n] token followed by whitespace-separated decimal numbers. The \b
        // keeps the B from matching inside a longer word.
        var match = Regex.Match(
            text,
            @"\bB\[(\d+)\]\s*((?:\d+\s*)+)",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        if (!match.Success)
        {
            return null;
        }

        if (!int.TryParse(match.Groups[1].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var declaredLength)
            || declaredLength < 0)
        {
            return null;
        }

        // A null separator array splits on any whitespace.
        var numbers = match.Groups[2].Value.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        var bytes = new List<byte>(numbers.Length);
        foreach (var part in numbers)
        {
            // Stops at the first value outside 0..255 instead of failing, and keeps the bytes read
            // so far.
            if (!byte.TryParse(part, NumberStyles.Integer, CultureInfo.InvariantCulture, out var b))
            {
                break;
            }

            bytes.Add(b);
            // A nonzero declared length caps how many values are taken, so "B[2] 5 18 1" gives {5,
            // 18}. B[0] takes every number.
            if (declaredLength > 0 && bytes.Count >= declaredLength)
            {
                break;
            }
        }

        // Returns null rather than an empty array when nothing was decoded, e.g. for "B[0] 300".
        return bytes.Count > 0 ? bytes.ToArray() : null;
    }

    /// <summary>U4 / U2 values from SML content such as <c>L {U4 56}</c> (S2F34/F36/F38 RPTID grants).</summary>
    public static IReadOnlyList<string> ExtractUnsignedIdsFromListContent(string? text)
    {
        var ids = new List<string>();
        if (string.IsNullOrWhiteSpace(text))
        {
            return ids;
        }

        // If a "Content:" or "Full Response:" label is present, only the text after the first such
        // label is searched. Singleline lets that text span later lines.
        var afterContent = Regex.Match(text, @"(?:Content|Full Response):\s*(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        var candidate = afterContent.Success ? afterContent.Groups[1].Value : text;

        // First pass takes only items written tightly as {U4 56}. Values are kept as decimal
        // strings in order, with duplicates included.
        foreach (Match m in Regex.Matches(candidate, @"\{U\d+\s+(\d+)\}", RegexOptions.IgnoreCase))
        {
            ids.Add(m.Groups[1].Value);
        }

        if (ids.Count > 0)
        {
            return ids;
        }

        // Second pass runs only when the first found nothing. It narrows to the first list body,
        // strips the outer braces, then takes any U-token value. For example, "L[1] { U4 56 }"
        // fails the first pass because of the space after '{', but yields "56" here.
        var curly = TryExtractCurlyListBody(candidate) ?? candidate;
        if (LooksLikeCurlyList(curly))
        {
            curly = UnwrapCurlyListContent(curly);
        }

        foreach (Match m in Regex.Matches(curly, @"\bU\d+\s+(\d+)\b", RegexOptions.IgnoreCase))
        {
            ids.Add(m.Groups[1].Value);
        }

        return ids;
    }

    /// <summary>
    /// Reads a SECS item-type token: letter(s) + digit width + optional bracket length, e.g. A, U4, B[16], L, L[18].
    /// </summary>
    public static bool TryReadSecsTypeToken(string text, int index, out string type, out int after)
    {
        type = string.Empty;
        after = index;
        if (string.IsNullOrEmpty(text) || index < 0 || index >= text.Length || !char.IsLetter(text[index]))
        {
            return false;
        }

        // Letters, then digits, then an optional bracket are consumed, so "U4[1] 7" reads "U4[1]"
        // and after points at the space.
        var i = index;
        while (i < text.Length && char.IsLetter(text[i]))
        {
            i++;
        }

        while (i < text.Length && char.IsDigit(text[i]))
        {
            i++;
        }

        if (i < text.Length && text[i] == '[')
        {
            i++;
            while (i < text.Length && text[i] != ']')
            {
                i++;
            }

            if (i < text.Length && text[i] == ']')
            {
                i++;
            }
        }

        type = text.Substring(index, i - index);
        // A bare L in either case returns false, with type still set and after left at index.
        // "L[3]" is not refused.
        if (type.Equals("L", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        after = i;
        return type.Length > 0;
    }

    /// <summary>
    /// This and the three Describe methods below map a one-byte acknowledge code to display text.
    /// Codes without a listed meaning fall to a generic label carrying the number, e.g. 7 gives
    /// "Equipment-specific / other (code 7)".
    /// </summary>
    public static string DescribeS2F16Eac(byte eac) => eac switch
    {
        0 => "OK — constant(s) accepted",
        1 => "Denied — at least one constant does not exist",
        2 => "Denied — busy",
        3 => "Denied — at least one constant out of range",
        _ => $"Equipment-specific / other (code {eac})"
    };

    public static string DescribeS2F34Drack(byte drack) => drack switch
    {
        0 => "Accepted",
        1 => "Denied — insufficient space",
        2 => "Denied — invalid format",
        3 => "Denied — RPTID already defined",
        4 => "Denied — at least one VID does not exist",
        _ => $"Equipment-specific / other (code {drack})"
    };

    public static string DescribeS2F36Lrack(byte lrack) => lrack switch
    {
        0 => "Accepted",
        1 => "Denied — insufficient space",
        2 => "Denied — invalid format",
        3 => "Denied — CEID already linked",
        4 => "Denied — CEID does not exist",
        5 => "Denied — RPTID does not exist",
        _ => $"Equipment-specific / other (code {lrack})"
    };

    public static string DescribeS2F38Erack(byte erack) => erack switch
    {
        0 => "Accepted",
        1 => "Denied — CEID does not exist",
        2 => "Denied — CEID not linked to a report",
        _ => $"Equipment-specific / other (code {erack})"
    };

    /// <summary>Decodes the device ID, stream, W-bit and function from a SECS message header.</summary>
    public static bool TryDecodeMhead(
        ReadOnlySpan<byte> mhead,
        out ushort deviceId,
        out byte stream,
        out bool wantsReply,
        out byte function)
    {
        deviceId = 0;
        stream = 0;
        wantsReply = false;
        function = 0;
        // Fewer than four bytes returns false with every output zero. Bytes past the fourth are
        // ignored.
        if (mhead.Length < 4)
        {
            return false;
        }

        // Bytes 0–1 form a big-endian device ID. The top bit of byte 2 is the W-bit and its low
        // seven bits are the stream, and byte 3 is the function. For example, 00 01 81 0D gives
        // device 1, stream 1, reply wanted, function 13.
        deviceId = (ushort)((mhead[0] << 8) | mhead[1]);
        stream = (byte)(mhead[2] & 0x7F);
        wantsReply = (mhead[2] & 0x80) != 0;
        function = mhead[3];
        return true;
    }
}

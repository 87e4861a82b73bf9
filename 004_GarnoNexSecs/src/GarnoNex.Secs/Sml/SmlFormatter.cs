using System;
using System.Linq;
using System.Text;
using GarnoNex.Secs.Values;

namespace GarnoNex.Secs.Sml;

/// <summary>
/// Serializes SECS-II values and messages into the textual SEMI SML format.
/// </summary>
/// <remarks>
/// <para>
/// The SML output follows these conventions:
/// </para>
/// <list type="bullet">
/// <item><description><c>A</c>  &#8594; <c>&lt;A "string"&gt;</c> with <c>\\</c>, <c>\"</c>, <c>\n</c>, <c>\r</c>, <c>\t</c> escapes.</description></item>
/// <item><description><c>B</c>  &#8594; <c>&lt;B 0x00 0xFF ...&gt;</c>.</description></item>
/// <item><description><c>Bo</c> &#8594; <c>&lt;BOOLEAN TRUE&gt;</c> / <c>&lt;BOOLEAN FALSE&gt;</c>.</description></item>
/// <item><description><c>U1</c> &#8594; <c>&lt;U1 0&gt;</c>, <c>U2</c> &#8594; <c>&lt;U2 n&gt;</c>, <c>U4</c> &#8594; <c>&lt;U4 n&gt;</c>, <c>U8</c> &#8594; <c>&lt;U8 n&gt;</c>.</description></item>
/// <item><description><c>I1</c>..<c>I8</c> &#8594; <c>&lt;I1 n&gt;</c> ... <c>&lt;I8 n&gt;</c>. Negative numbers print with a leading <c>-</c>.</description></item>
/// <item><description><c>F4</c> / <c>F8</c> &#8594; <c>&lt;F4 x.xxxx&gt;</c>, <c>&lt;F8 x.xxxx&gt;</c>.</description></item>
/// <item><description><c>L</c> &#8594; <c>&lt;L [n]&gt;</c> followed by nested items and a closing <c>&gt;</c>.</description></item>
/// </list>
/// <para>
/// Nested lists are indented using two-space increments so the output is human-readable.
/// </para>
/// </remarks>
public static class SmlFormatter
{
    /// <summary>
    /// Formats the whole message as SML. Emits the SnFm header line
    /// (including the W-bit), followed by the single body item if one is set.
    /// </summary>
    public static string Format(SecsMessage message)
    {
        // Fails fast here, whereas the value overload below turns null into an empty string.
        if (message is null) throw new ArgumentNullException(nameof(message));

        var sb = new StringBuilder();
        // Header has no separator between parts. Stream 1, Function 13 with a reply expected gives
        // "S1F13 W".
        sb.Append('S').Append(message.Stream).Append('F').Append(message.Function);
        if (message.ExpectsReply)
        {
            sb.Append(" W");
        }

        // With no body, the header runs straight into the delimiter, e.g. "S1F13 W.".
        if (message.Body is not null)
        {
            // The body starts on its own line at indent 0, and another newline keeps the "."
            // delimiter on its own line.
            sb.Append('\n');
            AppendItem(sb, message.Body, indent: 0);
            sb.Append('\n');
        }

        sb.Append("."); // message delimiter
        return sb.ToString();
    }

    /// <summary>
    /// Formats an arbitrary SECS-II value (e.g. for debugging or snapshot dumps).
    /// </summary>
    public static string Format(SecsValue? value)
    {
        // Null gives an empty string instead of throwing, so callers can dump optional values
        // directly.
        if (value is null) return string.Empty;
        var sb = new StringBuilder();
        AppendItem(sb, value, indent: 0);
        return sb.ToString();
    }

    private static void AppendItem(StringBuilder sb, SecsValue value, int indent)
    {
        // Two spaces per nesting level, so a depth of 3 gives six spaces. The top level gets no
        // padding.
        string pad = indent > 0 ? new string(' ', indent * 2) : string.Empty;
        switch (value)
        {
            case LValue list:
                // The bracketed count is the number of direct children only, not all nested items.
                sb.Append(pad).Append("<L [").Append(list.Value.Count).Append(']');
                // An empty list closes on the same line as "<L [0]>", with no child lines.
                if (list.Value.Count == 0)
                {
                    sb.Append('>');
                    return;
                }

                // Each child goes on its own line and adds its own padding one level deeper. The
                // closing ">" is then aligned with the opening "<L".
                sb.Append('\n');
                foreach (var child in list.Value)
                {
                    AppendItem(sb, child, indent + 1);
                    sb.Append('\n');
                }

                sb.Append(pad).Append('>');
                break;

            case AValue s:
                sb.Append(pad).Append("<A \"").Append(EscapeAscii(s.Value)).Append("\">");
                break;

            case BiValue b:
                sb.Append(pad).Append("<B");
                foreach (byte o in b.Value)
                {
                    // "X2" always gives two uppercase hex digits, so 10 prints as "0x0A". An empty
                    // array prints "<B>".
                    sb.Append(" 0x").Append(o.ToString("X2", System.Globalization.CultureInfo.InvariantCulture));
                }

                sb.Append('>');
                break;

            case BoValue bo:
                sb.Append(pad).Append("<BOOLEAN ").Append(bo.Value ? "TRUE" : "FALSE").Append('>');
                break;

            case U1Value u1:
                sb.Append(pad).Append("<U1 ").Append(u1.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append('>');
                break;

            case U2Value u2:
                sb.Append(pad).Append("<U2 ").Append(u2.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append('>');
                break;

            case U4Value u4:
                sb.Append(pad).Append("<U4 ").Append(u4.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append('>');
                break;

            case U8Value u8:
                sb.Append(pad).Append("<U8 ").Append(u8.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append('>');
                break;

            case I1Value i1:
                sb.Append(pad).Append("<I1 ").Append(i1.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append('>');
                break;

            case I2Value i2:
                sb.Append(pad).Append("<I2 ").Append(i2.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append('>');
                break;

            case I4Value i4:
                sb.Append(pad).Append("<I4 ").Append(i4.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append('>');
                break;

            case I8Value i8:
                sb.Append(pad).Append("<I8 ").Append(i8.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append('>');
                break;

            case F4Value f4:
                // G9 and G17 give enough significant digits for float and double to round-trip.
                // Invariant culture keeps "." as the decimal separator whatever the current
                // culture is.
                sb.Append(pad).Append("<F4 ").Append(f4.Value.ToString("G9", System.Globalization.CultureInfo.InvariantCulture)).Append('>');
                break;

            case F8Value f8:
                sb.Append(pad).Append("<F8 ").Append(f8.Value.ToString("G17", System.Globalization.CultureInfo.InvariantCulture)).Append('>');
                break;

            // Every leaf type needs its own case above. A new SecsValue subclass without one
            // throws here.
            default:
                throw new NotSupportedException($"Cannot format SecsValue type {value.GetType().Name} as SML.");
        }
    }

    /// <summary>
    /// Escapes backslash, double quote, newline, carriage return and tab inside an A item.
    /// All other characters are left as-is.
    /// </summary>
    private static string EscapeAscii(string value)
    {
        // Fast path: when there is nothing to escape, the input instance is returned without
        // allocating.
        if (value.IndexOfAny(new[] { '\\', '"', '\n', '\r', '\t' }) < 0)
        {
            return value;
        }

        // The extra 8 characters are headroom for a few escapes. The builder grows if more are
        // needed.
        var b = new StringBuilder(value.Length + 8);
        foreach (char c in value)
        {
            switch (c)
            {
                // Each escape turns one character into two, so a"b becomes a\"b.
                case '"':  b.Append("\\\""); break;
                // A backslash is doubled so that a literal backslash followed by n stays distinct
                // from an escaped newline.
                case '\\':  b.Append("\\\\"); break;
                case '\n': b.Append("\\n");  break;
                case '\r': b.Append("\\r");  break;
                case '\t': b.Append("\\t");  break;
                default:    b.Append(c);    break;
            }
        }
        return b.ToString();
    }
}

/*
 * Turns SML text into SecsMessage and SecsValue trees with a hand-written recursive-descent
 * parser. Both public entry points create a Reader, a forward-only cursor over the string, and
 * share the private ParseItem. ParseItem reads the type name after '<', dispatches to list, ASCII,
 * binary, boolean or numeric handling, and recurses for list children. The sub-readers skip
 * whitespace and comments before reading, so tokens can be separated freely. Errors are built by
 * Reader.Error with the cursor position at the moment of failure and thrown as SmlParseException,
 * so no partial result is returned.
 */
using System.Globalization;
using System.Text;
using GarnoNex.Secs.Values;

namespace GarnoNex.Secs.Sml;

/// <summary>
/// Parses SML — the SECS Message Language text notation for SECS-II messages.
/// Grammar (tokens are case-insensitive, whitespace and // or /* */ comments are ignored):
/// <code>
///   Sxx Fyy [W] [item] .
///   &lt;item&gt; ::= &lt;L [n] item*&gt; | &lt;A "ascii"&gt; | &lt;B nn&gt; | &lt;BOOLEAN b&gt;
///              | &lt;U1|U2|U4|U8|I1|I2|I4|I8|F4|F8 n [n...]&gt;
/// </code>
/// </summary>
public static class SmlParser
{
    /// <summary>
    /// Parses an SML message with SxFyW header body (and terminating '.').
    /// </summary>
    public static SecsMessage Parse(string sml)
    {
        if (sml == null)
        {
            throw new ArgumentNullException(nameof(sml));
        }

        // Every step below shares this one Reader, and each call advances its position, so the
        // order of the checks follows the order of the grammar.
        Reader r = new Reader(sml);
        r.SkipTrivia();

        char head = r.Peek();
        if (head != 'S' && head != 's')
        {
            throw r.Error("Expected SxFy header starting with 'S'", r.PeekToken());
        }
        // ReadUnsignedInt skips trivia itself, so "S 1 F 2" is accepted as well as "S1F2".
        r.Read(); // 'S'
        int stream = r.ReadUnsignedInt("stream number after 'S'");

        r.SkipTrivia();
        if (r.Peek() != 'F' && r.Peek() != 'f')
        {
            throw r.Error("Expected 'F' (function) after stream number", r.PeekToken());
        }
        r.Read();
        int function = r.ReadUnsignedInt("function number after 'F'");

        r.SkipTrivia();
        bool expectsReply = false;
        // The W flag is optional and must follow the function number; "S1F1W." yields expectsReply
        // true with no body.
        if (r.Peek() == 'W' || r.Peek() == 'w')
        {
            expectsReply = true;
            r.Read();
            r.SkipTrivia();
        }

        // The body is optional: when the next character is not '<', the message carries a null
        // body, as in "S1F1.".
        SecsValue? body = null;
        if (r.Peek() == '<')
        {
            body = ParseItem(r);
            r.SkipTrivia();
        }

        if (r.Peek() != '.')
        {
            throw r.Error("Expected terminating '.' after SML message", r.PeekToken());
        }
        r.Read();

        r.SkipTrivia();
        // Only whitespace and comments may follow the '.', so a second message in the same string
        // is rejected here.
        if (!r.IsEof)
        {
            throw r.Error("Unexpected trailing content after terminating '.'", r.PeekToken());
        }

        // The transaction id is always 0 here because the SML text has no field for it.
        return new SecsMessage(stream, function, body, expectsReply, 0);
    }

    /// <summary>
    /// Parses a single top-level SML item such as
    /// <c>&lt;L [2] &lt;A "A"&gt; &lt;U4 0&gt;&gt;</c>.
    /// </summary>
    public static SecsValue ParseItem(string sml)
    {
        if (sml == null)
        {
            throw new ArgumentNullException(nameof(sml));
        }

        Reader r = new Reader(sml);
        r.SkipTrivia();
        // Uses the same item grammar as a message body, but without the SxFy header or the '.',
        // and again only trivia may follow.
        SecsValue v = ParseItem(r);
        r.SkipTrivia();
        if (!r.IsEof)
        {
            throw r.Error("Unexpected trailing content after SML item", r.PeekToken());
        }
        return v;
    }

    /// <summary>
    /// Consumes exactly one item including its closing '&gt;' and leaves the cursor just after it;
    /// callers rely on this to go on to siblings or to the message terminator.
    /// </summary>
    private static SecsValue ParseItem(Reader r)
    {
        r.SkipTrivia();
        if (r.Peek() != '<')
        {
            throw r.Error("Expected '<' to start an SML item", r.PeekToken());
        }
        r.Read(); // '<'

        r.SkipTrivia();
        // The type name runs over letters, digits and underscores and is compared
        // case-insensitively, so "u4" and "U4" are the same.
        string typeName = r.ReadIdentifier("item type name after '<'");

        r.SkipTrivia();
        if (typeName.Equals("L", StringComparison.OrdinalIgnoreCase) ||
            typeName.Equals("LIST", StringComparison.OrdinalIgnoreCase))
        {
            // The [n] count is optional and is checked only after all children are read. For
            // example, <L [2] <A "x">> parses its single child and then fails the comparison
            // below.
            int? declaredLength = null;
            if (r.Peek() == '[')
            {
                r.Read();
                declaredLength = r.ReadUnsignedInt("list length inside [n]");
                r.SkipTrivia();
                if (r.Peek() != ']')
                {
                    throw r.Error("Expected ']' after list length", r.PeekToken());
                }
                r.Read();
                r.SkipTrivia();
            }

            List<SecsValue> items = new List<SecsValue>();
            // Children are read as long as the next character is '<'. Each recursive call handles
            // its own nesting, so recursion depth equals list nesting depth.
            while (r.Peek() == '<')
            {
                items.Add(ParseItem(r));
                r.SkipTrivia();
            }

            if (r.Peek() != '>')
            {
                throw r.Error("Expected '>' to close list item", r.PeekToken());
            }
            r.Read();

            if (declaredLength.HasValue && declaredLength.Value != items.Count)
            {
                // The reported token is the declared count written as "[/n]", and the position is
                // just past the list's '>'.
                throw r.Error(
                    $"List declared length [{declaredLength.Value}] but found {items.Count} child item(s)",
                    $"[/{declaredLength.Value}]");
            }

            return new LValue(items);
        }

        if (typeName.Equals("A", StringComparison.OrdinalIgnoreCase) ||
            typeName.Equals("ASCII", StringComparison.OrdinalIgnoreCase))
        {
            // An ASCII item needs a quoted string, so an empty one must be written <A "">; <A>
            // fails here.
            if (r.Peek() != '"')
            {
                throw r.Error("Expected '\"' to open ASCII string", r.PeekToken());
            }
            string str = r.ReadQuotedString();

            r.SkipTrivia();
            if (r.Peek() != '>')
            {
                throw r.Error("Expected '>' to close ASCII item", r.PeekToken());
            }
            r.Read();

            return new AValue(str);
        }

        if (typeName.Equals("B", StringComparison.OrdinalIgnoreCase) ||
            typeName.Equals("BINARY", StringComparison.OrdinalIgnoreCase) ||
            typeName.Equals("BIN", StringComparison.OrdinalIgnoreCase))
        {
            List<byte> bytes = new List<byte>();
            // Reads zero or more byte tokens, so <B> gives a zero-length array. The IsEof test
            // stops the loop at end of input so the check below can report the missing '>'.
            while (r.Peek() != '>' && !r.IsEof)
            {
                bytes.Add(r.ReadByteToken());
                r.SkipTrivia();
            }

            if (r.Peek() != '>')
            {
                throw r.Error("Expected '>' to close binary item", r.PeekToken());
            }
            r.Read();

            return new BiValue(bytes.ToArray());
        }

        if (typeName.Equals("BOOLEAN", StringComparison.OrdinalIgnoreCase) ||
            typeName.Equals("BOOL", StringComparison.OrdinalIgnoreCase) ||
            typeName.Equals("BO", StringComparison.OrdinalIgnoreCase))
        {
            // Exactly one boolean token is read; a second value makes the '>' check fail.
            bool b = r.ReadBooleanToken();
            r.SkipTrivia();
            if (r.Peek() != '>')
            {
                throw r.Error("Expected '>' to close BOOLEAN item", r.PeekToken());
            }
            r.Read();
            return new BoValue(b);
        }

        // Numeric items: U1, U2, U4, U8, I1, I2, I4, I8, F4, F8
        return ParseNumericItem(r, typeName);
    }

    private static SecsValue ParseNumericItem(Reader r, string typeName)
    {
        // All value tokens are collected as text before any is converted. Conversion errors are
        // therefore raised after the closing '>' has been consumed and carry that position.
        List<string> tokens = new List<string>();
        while (r.Peek() != '>' && !r.IsEof)
        {
            tokens.Add(r.ReadNumberToken());
            r.SkipTrivia();
        }

        if (r.Peek() != '>')
        {
            throw r.Error("Expected '>' to close " + typeName + " item", r.PeekToken());
        }
        r.Read();

        // Unlike binary items, numeric items with no values are rejected.
        if (tokens.Count == 0)
        {
            throw r.Error(typeName + " item requires at least one value", typeName);
        }

        // One value gives a scalar, and several give a list of scalars of that type; for example,
        // <U4 1 2 3> becomes an LValue of three U4Value items.
        if (tokens.Count == 1)
        {
            return CreateNumeric(typeName, tokens[0], r);
        }

        List<SecsValue> children = new List<SecsValue>(tokens.Count);
        foreach (string t in tokens)
        {
            children.Add(CreateNumeric(typeName, t, r));
        }
        return new LValue(children);
    }

    /// <summary>
    /// Integer types use NumberStyles.Integer, which allows a leading sign but not hex, so a token
    /// such as "0x10" accepted by the tokenizer is reported here as unparseable. F4 and F8 use
    /// NumberStyles.Float and accept fractions and exponents.
    /// </summary>
    private static SecsValue CreateNumeric(string typeName, string token, Reader r)
    {
        try
        {
            if (typeName.Equals("U1", StringComparison.OrdinalIgnoreCase))
            {
                return new U1Value(byte.Parse(token, NumberStyles.Integer, CultureInfo.InvariantCulture));
            }
            if (typeName.Equals("U2", StringComparison.OrdinalIgnoreCase))
            {
                return new U2Value(ushort.Parse(token, NumberStyles.Integer, CultureInfo.InvariantCulture));
            }
            if (typeName.Equals("U4", StringComparison.OrdinalIgnoreCase))
            {
                return new U4Value(uint.Parse(token, NumberStyles.Integer, CultureInfo.InvariantCulture));
            }
            if (typeName.Equals("U8", StringComparison.OrdinalIgnoreCase))
            {
                return new U8Value(ulong.Parse(token, NumberStyles.Integer, CultureInfo.InvariantCulture));
            }
            if (typeName.Equals("I1", StringComparison.OrdinalIgnoreCase))
            {
                return new I1Value(sbyte.Parse(token, NumberStyles.Integer, CultureInfo.InvariantCulture));
            }
            if (typeName.Equals("I2", StringComparison.OrdinalIgnoreCase))
            {
                return new I2Value(short.Parse(token, NumberStyles.Integer, CultureInfo.InvariantCulture));
            }
            if (typeName.Equals("I4", StringComparison.OrdinalIgnoreCase))
            {
                return new I4Value(int.Parse(token, NumberStyles.Integer, CultureInfo.InvariantCulture));
            }
            if (typeName.Equals("I8", StringComparison.OrdinalIgnoreCase))
            {
                return new I8Value(long.Parse(token, NumberStyles.Integer, CultureInfo.InvariantCulture));
            }
            if (typeName.Equals("F4", StringComparison.OrdinalIgnoreCase))
            {
                return new F4Value(float.Parse(token, NumberStyles.Float, CultureInfo.InvariantCulture));
            }
            if (typeName.Equals("F8", StringComparison.OrdinalIgnoreCase))
            {
                return new F8Value(double.Parse(token, NumberStyles.Float, CultureInfo.InvariantCulture));
            }
        }
        catch (OverflowException)
        {
            // A value outside the target type raises OverflowException; for U1, both "256" and
            // "-1" end up here.
            throw r.Error(typeName + " value '" + token + "' is out of range", token);
        }
        catch (FormatException)
        {
            throw r.Error("Cannot parse '" + token + "' as " + typeName, token);
        }

        // Reached only when the type name matches none of the ten numeric names, after its value
        // tokens were read. <X 1> fails here, while <X> fails earlier on the empty-value check.
        throw r.Error(
            "Unknown SML item type '" + typeName + "'. Expected L, A, B, BOOLEAN, U1/U2/U4/U8, I1/I2/I4/I8, F4/F8",
            typeName);
    }

    // ------------------------------------------------------------------
    // Reader
    // ------------------------------------------------------------------

    private sealed class Reader
    {
        private readonly string _text;
        /// <summary>
        /// Only moves forward; Peek and PeekToken read without moving it.
        /// </summary>
        private int _pos;

        public Reader(string text)
        {
            _text = text;
            _pos = 0;
        }

        public bool IsEof => _pos >= _text.Length;

        public char Peek()
        {
            // At end of input this returns '\0', which matches none of the grammar's characters,
            // so callers can compare against '<', '>' or '.' without a separate end check.
            return IsEof ? '\0' : _text[_pos];
        }

        /// <summary>
        /// Returns the text at the cursor for error messages without consuming it. This is a run of
        /// letters, digits and "_-+." (such as "abc" from "abc&gt;"), or otherwise the single
        /// character at the cursor.
        /// </summary>
        public string PeekToken()
        {
            if (IsEof)
            {
                return string.Empty;
            }

            int start = _pos;
            {
                char c0 = _text[_pos];
                if (char.IsLetterOrDigit(c0) || c0 == '_' || c0 == '-' || c0 == '+' || c0 == '.')
                {
                    int scan = _pos;
                    while (scan < _text.Length)
                    {
                        char c = _text[scan];
                        if (!char.IsLetterOrDigit(c) && c != '_' && c != '-' && c != '+' && c != '.' &&
                            c != 'x' && c != 'X')
                        {
                            break;
                        }

                        scan++;
                    }

                    return _text.Substring(start, scan - start);
                }
            }

            return _text[_pos].ToString();
        }

        public char Read()
        {
            // Unlike Peek, reading past the end throws instead of returning '\0'.
            if (IsEof)
            {
                throw Error("Unexpected end of input", string.Empty);
            }
            return _text[_pos++];
        }

        public void SkipTrivia()
        {
            while (!IsEof)
            {
                char c = Peek();
                if (char.IsWhiteSpace(c))
                {
                    _pos++;
                    continue;
                }

                // The line break that ends a // comment is not consumed here; the next pass of the
                // loop skips it as whitespace.
                if (c == '/' && _pos + 1 < _text.Length && _text[_pos + 1] == '/')
                {
                    _pos += 2;
                    while (!IsEof && Peek() != '\n' && Peek() != '\r')
                    {
                        _pos++;
                    }
                    continue;
                }

                if (c == '/' && _pos + 1 < _text.Length && _text[_pos + 1] == '*')
                {
                    _pos += 2;
                    while (!IsEof)
                    {
                        if (Peek() == '*' && _pos + 1 < _text.Length && _text[_pos + 1] == '/')
                        {
                            _pos += 2;
                            break;
                        }
                        _pos++;
                    }
                    if (IsEof)
                    {
                        throw Error("Unterminated block comment starting at this position", "/*");
                    }
                    continue;
                }

                break;
            }
        }

        public string ReadIdentifier(string expected)
        {
            SkipTrivia();
            // An identifier must start with a letter; digits and underscores are allowed only
            // after the first character.
            if (IsEof || !char.IsLetter(Peek()))
            {
                throw Error("Expected " + expected, PeekToken());
            }

            int start = _pos;
            while (!IsEof)
            {
                char c = Peek();
                if (char.IsLetterOrDigit(c) || c == '_')
                {
                    _pos++;
                    continue;
                }
                break;
            }

            return _text.Substring(start, _pos - start);
        }

        public int ReadUnsignedInt(string expected)
        {
            SkipTrivia();
            if (IsEof || !char.IsDigit(Peek()))
            {
                throw Error("Expected " + expected, PeekToken());
            }

            int start = _pos;
            while (!IsEof && char.IsDigit(Peek()))
            {
                _pos++;
            }

            string text = _text.Substring(start, _pos - start);
            // NumberStyles.None allows digits only. Since only digits were scanned, TryParse fails
            // only when the value exceeds int.MaxValue, as with "99999999999".
            if (!int.TryParse(
                    text,
                    NumberStyles.None,
                    CultureInfo.InvariantCulture,
                    out int value))
            {
                throw Error("Invalid integer for " + expected, text);
            }
            return value;
        }

        public string ReadQuotedString()
        {
            if (Peek() != '"')
            {
                throw Error("Expected opening '\"'", PeekToken());
            }
            Read();

            StringBuilder sb = new StringBuilder();
            // Read would throw at end of input, but this loop condition stops first, so an
            // unclosed string falls through to the error after the loop.
            while (!IsEof)
            {
                char c = Read();
                if (c == '"')
                {
                    return sb.ToString();
                }

                // The escapes \n, \r, \t, \" and \\ map as in C#. Any other escaped character is
                // kept literally, so \q gives q.
                if (c == '\\' && !IsEof)
                {
                    char esc = Read();
                    switch (esc)
                    {
                        case 'n':
                            sb.Append('\n');
                            break;
                        case 'r':
                            sb.Append('\r');
                            break;
                        case 't':
                            sb.Append('\t');
                            break;
                        case '"':
                            sb.Append('"');
                            break;
                        case '\\':
                            sb.Append('\\');
                            break;
                        default:
                            sb.Append(esc);
                            break;
                    }
                    continue;
                }

                sb.Append(c);
            }

            throw Error("Unterminated ASCII string (missing closing '\"')", "\"");
        }

        public byte ReadByteToken()
        {
            SkipTrivia();
            string token = ReadNumberOrHexToken();
            // Hex form needs the 0x prefix, and the value must fit a byte: "0xFF" gives 255, while
            // "0x" alone or "0x100" fails TryParse.
            if (token.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ||
                token.StartsWith("0X", StringComparison.OrdinalIgnoreCase))
            {
                if (!byte.TryParse(token.Substring(2), NumberStyles.HexNumber,
                        CultureInfo.InvariantCulture, out byte hb))
                {
                    throw Error("Invalid hex byte '" + token + "'", token);
                }
                return hb;
            }

            // Otherwise the token must be decimal 0..255, so a token such as "-1" or "1.5" fails.
            if (!byte.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out byte b))
            {
                throw Error(
                    "Invalid byte value '" + token + "' (use 0-255 or 0xHH)",
                    token);
            }
            return b;
        }

        public bool ReadBooleanToken()
        {
            SkipTrivia();
            // Words are matched case-insensitively, but numeric forms must be exactly "1" or "0";
            // "01" is read as a number token and rejected.
            string token = ReadIdentifierOrNumber("BOOLEAN value (TRUE/FALSE/0/1/T/F)");
            if (token.Equals("TRUE", StringComparison.OrdinalIgnoreCase) || token.Equals("T", StringComparison.OrdinalIgnoreCase) || token == "1")
            {
                return true;
            }
            if (token.Equals("FALSE", StringComparison.OrdinalIgnoreCase) || token.Equals("F", StringComparison.OrdinalIgnoreCase) || token == "0")
            {
                return false;
            }
            throw Error("Invalid BOOLEAN value '" + token + "' (expected TRUE/FALSE/T/F/0/1)", token);
        }

        public string ReadNumberToken()
        {
            SkipTrivia();
            return ReadNumberOrHexToken();
        }

        private string ReadNumberOrHexToken()
        {
            if (IsEof)
            {
                throw Error("Expected numeric token", string.Empty);
            }

            int start = _pos;
            char sign = Peek();
            // An optional sign stays in the returned token, and 0x after the sign is still treated
            // as hex, as in "-0x1F".
            if (sign == '+' || sign == '-')
            {
                _pos++;
            }

            // Hex notation: 0x... / 0X...
            if (_pos + 1 < _text.Length && _text[_pos] == '0' && (_text[_pos + 1] == 'x' || _text[_pos + 1] == 'X'))
            {
                // Returns as soon as the prefix and any hex digits are scanned, skipping the
                // digitSeen check. A bare "0x" therefore comes back as a token and is rejected
                // later by whichever caller converts it.
                _pos += 2;
                while (!IsEof && IsHexDigit(Peek()))
                {
                    _pos++;
                }

                return _text.Substring(start, _pos - start);
            }

            bool digitSeen = false;
            while (!IsEof && char.IsDigit(Peek()))
            {
                digitSeen = true;
                _pos++;
            }

            // A '.' is taken as a decimal point only when a digit follows. So ".5" counts as a
            // number, while a trailing '.' is left unread.
            if (!IsEof && Peek() == '.' && _pos + 1 < _text.Length && char.IsDigit(_text[_pos + 1]))
            {
                _pos++;
                while (!IsEof && char.IsDigit(Peek()))
                {
                    digitSeen = true;
                    _pos++;
                }
            }

            // The exponent is consumed only if digits follow the 'e' and its optional sign;
            // otherwise the cursor rewinds to the 'e'. For example, "2e" yields "2" and leaves "e"
            // for the caller.
            if (!IsEof && (Peek() == 'e' || Peek() == 'E'))
            {
                int exponentStart = _pos;
                _pos++;
                if (!IsEof && (Peek() == '+' || Peek() == '-'))
                {
                    _pos++;
                }

                if (IsEof || !char.IsDigit(Peek()))
                {
                    _pos = exponentStart;
                }
                else
                {
                    while (!IsEof && char.IsDigit(Peek()))
                    {
                        _pos++;
                    }
                }
            }

            // A token with no digits, such as a lone "+", is rejected. The sign has already been
            // consumed, so the reported position is just after it.
            if (!digitSeen)
            {
                throw Error("Expected numeric token", PeekToken());
            }

            return _text.Substring(start, _pos - start);
        }

        private string ReadIdentifierOrNumber(string expected)
        {
            SkipTrivia();
            if (IsEof)
            {
                throw Error("Expected " + expected, string.Empty);
            }
            // A leading letter selects identifier reading; anything else selects number reading.
            if (char.IsLetter(Peek()))
            {
                return ReadIdentifier(expected);
            }
            return ReadNumberOrHexToken();
        }

        /// <summary>
        /// Only builds the exception, so callers must throw it, and its position is wherever the
        /// cursor stands when this is called.
        /// </summary>
        public SmlParseException Error(string message, string token)
        {
            return new SmlParseException(message, _pos, token);
        }

        /// <summary>
        /// Accepts ASCII hex digits only.
        /// </summary>
        private static bool IsHexDigit(char c)
        {
            return (c >= '0' && c <= '9') ||
                   (c >= 'a' && c <= 'f') ||
                   (c >= 'A' && c <= 'F');
        }
    }
}

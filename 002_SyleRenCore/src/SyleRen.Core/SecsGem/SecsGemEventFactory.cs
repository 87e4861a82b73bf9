/*
 * Turns raw HSMS frames into SecsGemEvent objects. FromHsms reads the header from fixed offsets
 * and returns early for control messages. Otherwise it hands the body to a Secs2Parser and routes
 * on stream and function to a populator. The populator fills Description, Kind, the alarm fields
 * and the Data dictionary, using shared helpers that pull numbers and the first ASCII string out
 * of parsed items. ExtractAlarmDefinitionsFromHsms is a narrower S5F6-only path, and
 * CreateAlarmEvent builds an S5F1 event with no bytes at all. Bad input produces null or an empty
 * list rather than an exception.
 */
using Microsoft.Extensions.Logging;

namespace SyleRen.Core.SecsGem;

/// <summary>
/// Converts raw byte[] (received from SECS/GEM service) into strongly-typed <see cref="SecsGemEvent"/> instances.
/// Body items are decoded via <see cref="Secs2Parser"/> (real SECS-II recursive items).
/// </summary>
public sealed class SecsGemEventFactory
{
    /// <summary>
    /// Minimum HSMS payload length (4-byte length prefix plus 10-byte header).
    /// </summary>
    public const int MinHsmsLength = 14;

    /// <summary>
    /// Optional; every log call goes through the null-conditional operator, so a missing logger
    /// only silences logging.
    /// </summary>
    private readonly ILogger? _logger;
    /// <summary>
    /// One parser instance is reused for every frame this factory decodes.
    /// </summary>
    private readonly Secs2Parser _parser;

    /// <summary>
    /// Initializes a new SECS/GEM event factory.
    /// </summary>
    /// <param name="logger">Optional structured-log sink.</param>
    public SecsGemEventFactory(ILogger? logger = null)
    {
        _logger = logger;
        // The parser is given the same logger, so its diagnostics land in the same sink.
        _parser = new Secs2Parser(logger);
    }

    /// <summary>
    /// Parses a raw HSMS frame payload into a <see cref="SecsGemEvent"/>.
    /// Body items are decoded through <see cref="Secs2Parser"/>.
    /// Returns null when <paramref name="data"/> is too short or cannot be parsed.
    /// </summary>
    /// <param name="data">Raw message bytes (including 4-byte length prefix if present).</param>
    /// <param name="equipmentId">Source equipment identifier.</param>
    /// <param name="timestampUtc">Optional timestamp override.</param>
    public SecsGemEvent? FromHsms(byte[] data, string equipmentId, DateTime? timestampUtc = null)
    {
        // Frames shorter than the 14-byte prefix plus header are rejected before any index is
        // read; a null array is logged as length 0.
        if (data == null || data.Length < MinHsmsLength)
        {
            _logger?.LogDebug("HSMS data too short ({Length} bytes), skipping", data?.Length ?? 0);
            return null;
        }

        // Any exception raised while decoding, including one from the parser, is caught below and
        // turns into a null result.
        try
        {
            // HSMS header (14 bytes)
            var sessionId = (ushort)((data[4] << 8) | data[5]);
            // Bytes 0–3 (the length prefix) are never read, and byte 8 is skipped. For example,
            // data[6] = 0x85 gives wBit = true and stream = 5.
            var headerByte2 = data[6]; // W-bit + stream
            var wBit = (headerByte2 & 0x80) != 0; // W-bit
            var stream = headerByte2 & 0x7F;
            var function = data[7];
            var sType = data[9];
            // Big-endian assembly: bytes 00 00 01 2C give SystemBytes = 300.
            var systemBytes = (uint)((data[10] << 24) | (data[11] << 16) | (data[12] << 8) | data[13]);

            // IsReply is true only when the W-bit is clear and the function is even. S1F4 without
            // the W-bit counts as a reply; S5F1 never does.
            var evt = new SecsGemEvent
            {
                EquipmentId = equipmentId,
                Timestamp = timestampUtc ?? DateTime.UtcNow,
                Stream = stream,
                Function = function,
                SessionId = sessionId,
                SType = sType,
                SystemBytes = systemBytes,
                IsReply = !wBit && (function % 2 == 0)
            };

            // HSMS control messages (sType != 0) have no SECS-II body.
            if (sType != 0)
            {
                // Control frames return here, so they never reach the parser or PopulateBody.
                evt.Kind = SecsGemEventKind.Control;
                evt.Description = DescribeControlSType(sType);
                evt.Data["ControlType"] = evt.Description;
                return evt;
            }

            // Everything after offset 14 is treated as the SECS-II body; the range slice produces
            // a separate array.
            var body = data.Length > MinHsmsLength
                ? data[MinHsmsLength..]
                : Array.Empty<byte>();

            // Parse real SECS-II body; fall back to raw bytes only if parse fails.
            var parsed = body.Length > 0 ? _parser.Parse(body) : null;

            // parsed is null when the body is empty; every branch below tolerates that.
            PopulateBody(evt, parsed, body);

            return evt;
        }
        catch (Exception ex)
        {
            // The log uses data.Length directly, which is valid because null input already
            // returned above.
            _logger?.LogWarning(ex, "Failed to parse HSMS message ({Length} bytes)", data.Length);
            return null;
        }
    }

    /// <summary>
    /// Creates a synthetic alarm event (S5F1) for manual injection or testing.
    /// </summary>
    /// <param name="equipmentId">Equipment identifier.</param>
    /// <param name="alarmCode">Alarm code.</param>
    /// <param name="alarmText">Alarm description text.</param>
    /// <param name="severity">Severity (0=Info, 1=Low, 2=Medium, 3=High, 4=Critical).</param>
    /// <param name="isClear">True if this is an alarm-clear event.</param>
    /// <param name="timestampUtc">Optional timestamp.</param>
    public static SecsGemEvent CreateAlarmEvent(
        string equipmentId,
        string alarmCode,
        string alarmText,
        int severity,
        bool isClear,
        DateTime? timestampUtc = null)
    {
        // Built without any frame bytes, so SessionId and SystemBytes keep their defaults.
        // Severity is stored as given and Kind follows isClear.
        return new SecsGemEvent
        {
            EquipmentId = equipmentId,
            Timestamp = timestampUtc ?? DateTime.UtcNow,
            Stream = 5,
            Function = 1,
            SType = 0,
            Kind = isClear ? SecsGemEventKind.AlarmClear : SecsGemEventKind.AlarmSet,
            AlarmCode = alarmCode,
            AlarmText = alarmText,
            Severity = severity,
            IsAlarmClear = isClear,
            Description = "S5F1 - Alarm Report Send"
        };
    }

    private void PopulateBody(SecsGemEvent evt, Secs2Item? parsed, byte[] body)
    {
        // Matches on the (stream, function) tuple; any pair not listed falls to the default
        // branch.
        switch (evt.Stream, evt.Function)
        {
            case (5, 1):
                evt.Description = "S5F1 - Alarm Report Send";
                PopulateS5F1(evt, parsed);
                break;
            case (5, 6):
                evt.Description = "S5F6 - List Alarm Data";
                evt.Kind = SecsGemEventKind.StatusData;
                // With a null parsed, ExtractAlarmDefinitions returns an empty list, so
                // AlarmDefinitions becomes empty rather than null.
                var alarms = ExtractAlarmDefinitions(parsed!);
                evt.AlarmDefinitions = alarms.ToList();
                // The count is only written into Data when at least one definition was found.
                if (alarms.Count > 0)
                {
                    evt.Data["AlarmDefinitionCount"] = alarms.Count.ToString();
                }
                break;
            case (6, 11):
                evt.Description = "S6F11 - Event Report Send";
                PopulateS6F11(evt, parsed);
                break;
            case (1, 4):
                evt.Description = "S1F4 - Selected Equipment Status Data";
                evt.Kind = SecsGemEventKind.StatusData;
                var statusText = TryExtractFirstAscii(parsed!);
                if (!string.IsNullOrWhiteSpace(statusText))
                {
                    evt.Data["StatusText"] = statusText;
                }
                break;
            // S10F1 and S10F3 share this branch.
            case (10, 1) or (10, 3):
                evt.Description = "S10 - Terminal Display";
                evt.Kind = SecsGemEventKind.TerminalDisplay;
                var termText = TryExtractFirstAscii(parsed!);
                if (!string.IsNullOrWhiteSpace(termText))
                {
                    evt.Data["TerminalText"] = termText;
                }
                if (parsed is { Format: Secs2Format.List, Value: List<Secs2Item> termList } && termList.Count > 0)
                {
                    // The first list element, when numeric, is taken as the terminal id and masked
                    // to its low byte, so 300 becomes 44.
                    var tid = ExtractNumericValue(termList[0]);
                    if (tid.HasValue)
                    {
                        evt.Data["TerminalId"] = ((byte)(tid.Value & 0xFF)).ToString();
                    }
                }
                break;
            default:
                // For an unrecognised message with a body, only the body length and the first
                // ASCII string found depth-first are recorded.
                if (body.Length > 0)
                {
                    evt.Data["BodyLength"] = body.Length.ToString();
                    var fallback = TryExtractFirstAscii(parsed!);
                    if (!string.IsNullOrWhiteSpace(fallback))
                    {
                        evt.Data["Text"] = fallback;
                    }
                }
                break;
        }
    }

    private void PopulateS5F1(SecsGemEvent evt, Secs2Item? parsed)
    {
        // These defaults survive when the body does not have the expected shape: code "UNKNOWN",
        // severity 3, not a clear.
        string alarmCode = "UNKNOWN";
        string alarmText = "Alarm reported";
        int severity = 3;
        bool isClear = false;

        // The body must be a list of at least two items to be read as ALCD, ALID and ALTX.
        if (parsed is { Format: Secs2Format.List, Value: List<Secs2Item> items } && items.Count >= 2)
        {
            // PART 1: ALCD (BYTE, 1 byte) — typically U1 item 1
            if (items.Count > 0 && items[0].Value != null)
            {
                var alcd = ExtractNumericValue(items[0]);
                if (alcd.HasValue)
                {
                    // The clear flag comes from bit 0x80 of ALCD's low byte: 0x85 means set, 0x05
                    // means clear.
                    var alcdByte = (byte)(alcd.Value & 0xFF);
                    // This code is provisional; a numeric ALID below replaces it.
                    alarmCode = alcd.Value.ToString();
                    isClear = (alcdByte & 0x80) == 0;
                }
            }

            // PART 2: ALID (ALARM_ID, typically U2/I2/U1 item 2)
            if (items.Count > 1 && items[1].Value != null)
            {
                var alid = ExtractNumericValue(items[1]);
                if (alid.HasValue)
                {
                    alarmCode = alid.Value.ToString();
                }
            }

            // PART 3: ALTX (TEXT, typically ASCII item 3)
            if (items.Count > 2 && items[2].Format == Secs2Format.ASCII && items[2].Value is string txt)
            {
                // ALTX is used only when the third item is ASCII, and it is trimmed.
                alarmText = txt.Trim();
            }
            else
            {
                // Otherwise the first ASCII string anywhere in the body is used, or "Alarm <code>"
                // if there is none.
                alarmText = TryExtractFirstAscii(parsed) ?? $"Alarm {alarmCode}";
            }

            // Severity from alarm ID range (convention: 100-999=High, 1000 and above=Critical, else Medium)
            if (int.TryParse(alarmCode, out var numericId))
            {
                // For example, ALID 1500 gives 4, 250 gives 3 and 42 gives 2. A non-numeric code
                // such as "UNKNOWN" fails TryParse and keeps severity 3.
                severity = numericId switch
                {
                    >= 1000 => 4,
                    >= 100 => 3,
                    _ => 2
                };
            }
        }
        else
        {
            // Here the body is not a list of two or more items, so only text is salvaged and the
            // code, severity and clear flag stay at their defaults.
            alarmText = TryExtractFirstAscii(parsed) ?? "Alarm reported";
            _logger?.LogWarning("S5F1 structure unexpected; using fallback text: {Text}", alarmText);
        }

        evt.AlarmCode = alarmCode;
        evt.AlarmText = alarmText;
        evt.Severity = severity;
        evt.IsAlarmClear = isClear;
        // Kind always mirrors IsAlarmClear, and the code and text are duplicated into Data.
        evt.Kind = isClear ? SecsGemEventKind.AlarmClear : SecsGemEventKind.AlarmSet;
        evt.Data["AlarmCode"] = alarmCode;
        evt.Data["AlarmText"] = alarmText;
    }

    /// <summary>
    /// Extracts alarm definitions from an S5F6 List body (L(n){ L(3){ BYTE ALCD, U2/I2 ALID, ASCII ALTX } }).
    /// </summary>
    public static IReadOnlyList<SecsAlarmDefinition> ExtractAlarmDefinitions(Secs2Item? parsed)
    {
        var result = new List<SecsAlarmDefinition>();
        // Anything other than a list at the top level yields an empty list.
        if (parsed is not { Format: Secs2Format.List, Value: List<Secs2Item> outer })
        {
            return result;
        }

        foreach (var entry in outer)
        {
            // Non-list entries in the outer list are skipped instead of failing the whole body.
            if (entry.Format != Secs2Format.List || entry.Value is not List<Secs2Item> alarmFields)
            {
                continue;
            }

            var nums = new List<long>();
            string? text = null;
            foreach (var child in alarmFields)
            {
                if (child.Format == Secs2Format.ASCII && child.Value is string s)
                {
                    // Only the first ASCII child supplies the text; later ASCII children are
                    // ignored.
                    if (text != null)
                    {
                        continue;
                    }

                    text = s.Trim();
                }
                else
                {
                    // Non-ASCII children are tried as numbers; those with no numeric value are
                    // dropped.
                    var n = ExtractNumericValue(child);
                    if (n.HasValue)
                    {
                        nums.Add(n.Value);
                    }
                }
            }

            if (nums.Count == 0 && string.IsNullOrWhiteSpace(text))
            {
                continue;
            }

            byte alcd = 0;
            long alid;
            // With two or more numbers, the first is ALCD (low byte) and the second ALID, and any
            // further numbers are ignored. With one number, it is the ALID and ALCD stays 0.
            if (nums.Count >= 2)
            {
                alcd = (byte)(nums[0] & 0xFF);
                alid = nums[1];
            }
            else if (nums.Count == 1)
            {
                alid = nums[0];
            }
            else
            {
                // An entry with text but no number has no ALID, so it is skipped.
                continue;
            }

            // A missing or blank text becomes "Alarm <alid>", e.g. "Alarm 1500".
            result.Add(new SecsAlarmDefinition
            {
                AlarmCode = alid.ToString(),
                AlarmText = string.IsNullOrWhiteSpace(text) ? $"Alarm {alid}" : text!,
                Alcd = alcd
            });
        }

        return result;
    }

    /// <summary>
    /// Extracts alarm definitions from raw S5F6 HSMS bytes (stream 5, function 6 only).
    /// </summary>
    public IReadOnlyList<SecsAlarmDefinition> ExtractAlarmDefinitionsFromHsms(byte[] data)
    {
        if (data == null || data.Length < MinHsmsLength)
        {
            return Array.Empty<SecsAlarmDefinition>();
        }

        try
        {
            // The W-bit is masked off, so S5F6 is accepted with or without it; the session and
            // sType bytes are not checked.
            var stream = data[6] & 0x7F;
            var function = data[7];
            if (stream != 5 || function != 6)
            {
                return Array.Empty<SecsAlarmDefinition>();
            }

            var body = data.Length > MinHsmsLength
                ? data[MinHsmsLength..]
                : Array.Empty<byte>();

            // A header-only S5F6 frame has nothing to parse and yields an empty list.
            if (body.Length == 0)
            {
                return Array.Empty<SecsAlarmDefinition>();
            }

            var parsed = _parser.Parse(body);
            return ExtractAlarmDefinitions(parsed);
        }
        catch (Exception ex)
        {
            // Parse errors are logged and returned as an empty list, never thrown.
            _logger?.LogWarning(ex, "Failed to extract S5F6 alarm definitions ({Length} bytes)", data.Length);
            return Array.Empty<SecsAlarmDefinition>();
        }
    }

    private void PopulateS6F11(SecsGemEvent evt, Secs2Item? parsed)
    {
        // Kind is set even when the body is missing or is not a list.
        evt.Kind = SecsGemEventKind.EventReport;

        // S6F11: L(3) [DATAID, CEID, RPTID_list]
        if (parsed is { Format: Secs2Format.List, Value: List<Secs2Item> items })
        {
            // DATAID is read from the first item and CEID from the second; the report list after
            // them is not read.
            if (items.Count >= 1)
            {
                var dataId = ExtractNumericValue(items[0]);
                if (dataId.HasValue)
                {
                    evt.Data["DataId"] = dataId.Value.ToString();
                }
            }
            if (items.Count >= 2)
            {
                var ceid = ExtractNumericValue(items[1]);
                if (ceid.HasValue)
                {
                    // The CEID becomes EventId and is also copied into Data.
                    evt.EventId = ceid.Value.ToString();
                    evt.Data["CEID"] = evt.EventId;
                }
            }
        }
    }

    /// <summary>
    /// Scalars convert directly. Sequences give their first element, and an empty sequence gives 0
    /// rather than null.
    /// </summary>
    private static long? ExtractNumericValue(Secs2Item item)
    {
        if (item.Value == null)
        {
            return null;
        }

        switch (item.Value)
        {
            case long l: return l;
            case int i: return i;
            case short s: return s;
            case byte b: return b;
            case IEnumerable<long> longs: return longs.FirstOrDefault();
            case IEnumerable<int> ints: return ints.FirstOrDefault();
            case IEnumerable<short> shorts: return shorts.FirstOrDefault();
            case IEnumerable<byte> bytes: return bytes.FirstOrDefault();
            default: return null;
        }
    }

    /// <summary>
    /// Depth-first search that returns the first non-empty string in a list. A top-level ASCII item
    /// is returned as is, even when empty, so callers test the result with IsNullOrWhiteSpace.
    /// </summary>
    private static string? TryExtractFirstAscii(Secs2Item? item)
    {
        if (item == null)
        {
            return null;
        }

        if (item.Format == Secs2Format.ASCII && item.Value is string s)
        {
            return s;
        }

        if (item is { Format: Secs2Format.List, Value: List<Secs2Item> children })
        {
            foreach (var child in children)
            {
                var nested = TryExtractFirstAscii(child);
                if (!string.IsNullOrEmpty(nested))
                {
                    return nested;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Unlisted codes are described by number, so sType 8 becomes "Control(8)".
    /// </summary>
    private static string DescribeControlSType(byte sType) => sType switch
    {
        1 => "Select.req",
        2 => "Select.rsp",
        3 => "Deselect.req",
        4 => "Deselect.rsp",
        5 => "Linktest.req",
        6 => "Linktest.rsp",
        7 => "Reject.req",
        9 => "Separate.req",
        _ => $"Control({sType})"
    };
}

using GarnoNex.Secs.Values;

namespace SecsHost.Mcp.Session;

/// <summary>
/// One classified inbound primary message (S6F11 event or S5F1 alarm) in
/// <see cref="EventBuffer"/>'s log. An Event and an Alarm differ by
/// <see cref="Kind"/>, not by row shape.
/// </summary>
public sealed record EventAlarmEntry
{
    /// <summary>Monotonic sequence number assigned by <see cref="EventBuffer"/>.</summary>
    public long Seq { get; init; }

    /// <summary>UTC timestamp when the message was classified and logged.</summary>
    public DateTime UtcTimestamp { get; init; }

    /// <summary>S6F11 / S5F1 / S5F2.</summary>
    public EventAlarmKind Kind { get; init; }

    /// <summary>
    /// S6F11 → CEID; S5F1 / S5F2 → ALID. Null when the body could not be
    /// decoded — <see cref="RawSml"/> still carries the message.
    /// </summary>
    public uint? CeidOrAlid { get; init; }

    /// <summary>
    /// Alarm set/clear state taken from the ALCD&lt;B&gt; byte on the wire.
    /// Null for S6F11 events.
    /// </summary>
    public bool? AlarmSetOrClear { get; init; }

    /// <summary>
    /// Report data of the message. Tree when the body
    /// decodes; null + <see cref="RawSml"/> otherwise.
    /// </summary>
    public SecsValue? ReportData { get; init; }

    /// <summary>One-line SML pretty-print — always present.</summary>
    public string RawSml { get; init; } = string.Empty;

    /// <summary>
    /// Unlike CeidOrAlid, this is not nullable, so an entry built without setting it reads 0.
    /// Matching on this field cannot tell an omitted id from an actual 0.
    /// </summary>
    public int TransactionId { get; init; }
}

using GarnoNex.Secs.Values;

namespace SecsHost.Mcp.Session;

/// <summary>
/// W3.1-T2 FR-13 — one classified inbound primary message in
/// <see cref="HostSession"/>'s Event/Alarm log.
///
/// Data shape mirrors <see cref="MessageLogEntry"/> (Naming Consistency:
/// the same concept must not carry two names — an Event and an Alarm differ
/// by <see cref="Kind"/>, not by row shape).
/// </summary>
public sealed record EventAlarmEntry
{
    /// <summary>Monotonic sequence number assigned under <c>eventAlarmLogLock</c>.</summary>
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

    public int TransactionId { get; init; }
}

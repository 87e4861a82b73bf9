using System;
using System.Collections.Generic;

namespace SyleRen.Core.SecsGem;

/// <summary>
/// A decoded inbound event from the tool, ready to normalize into the
/// telemetry pipeline. One per recognized SxFy — this is the type
/// <c>SecsGemHsmsClient.OnSecsGemEvent</c> delegates receive.
/// </summary>
public sealed class SecsGemEvent
{
    // ---- HSMS header fields (always present) ----
    public int Stream { get; set; }
    public int Function { get; set; }
    /// <summary>
    /// Wider than the 16-bit wire field, so any value copied from HsmsHeader.SessionId fits.
    /// </summary>
    public int SessionId { get; set; }
    /// <summary>
    /// A raw byte rather than HsmsSType; 0 marks a data message.
    /// </summary>
    public byte SType { get; set; }
    /// <summary>
    /// Needed to pair a reply with the request that carried the same system bytes.
    /// </summary>
    public uint SystemBytes { get; set; }
    public bool IsReply { get; set; }

    // ---- Derived classification ----

    /// <summary>
    /// What this event represents in telemetry terms. Alarms and equipment
    /// constants arrive as numbered messages, not as richer frame types —
    /// classify on the header before decoding the SECS-II body.
    /// </summary>
    public SecsGemEventKind Kind { get; set; }

    /// <summary>Alarm code from an S5F1/S5F5.</summary>
    public string? AlarmCode { get; set; }

    /// <summary>ALTX from an S5F1/S5F5.</summary>
    public string? AlarmText { get; set; }

    public int? Severity { get; set; }
    /// <summary>
    /// IsAlarm reads Kind, not this flag, so whoever fills the event has to keep the two
    /// consistent.
    /// </summary>
    public bool IsAlarmClear { get; set; }

    /// <summary>CEID from an S6F11/S6F13.</summary>
    public string? EventId { get; set; }

    public string? Description { get; set; }

    /// <summary>
    /// Generic catch-all for additional name/value data carried by the message.
    /// </summary>
    public Dictionary<string, string> Data { get; set; } = new();

    // ---- Context (for training, inference, RAG — not just logging) ----

    /// <summary>Required, not optional: HSMS-SS session/device IDs aren't equipment identity.</summary>
    public string EquipmentId { get; set; } = string.Empty;

    /// <summary>UTC arrival time at this process.</summary>
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Populated when the firmware defines an alarm via S5F3 and reports it
    /// later via S5F1 — gives the alarm ID a human-readable description.
    /// </summary>
    public List<SecsAlarmDefinition> AlarmDefinitions { get; set; } = new();

    /// <summary>
    /// For <see cref="Kind"/> == <see cref="SecsGemEventKind.ObserverOnline"/> only — the
    /// producer session (a <c>SessionLogWriter.CurrentSessionId</c>) this marker closes out.
    /// Null otherwise; never set by the live HSMS demux path.
    /// </summary>
    public string? CaptureSessionId { get; set; }

    /// <summary>
    /// For <see cref="Kind"/> == <see cref="SecsGemEventKind.ObserverOnline"/> only — the UTC
    /// moment <see cref="CaptureSessionId"/>'s capture began. Null otherwise.
    /// </summary>
    public DateTime? CaptureStartedUtc { get; set; }

    // ---- Convenience ----
    public string Summary => $"S{Stream}F{Function}{(IsReply ? " (reply)" : string.Empty)}";
    /// <summary>
    /// Derived from Kind alone; AlarmCode and IsAlarmClear play no part.
    /// </summary>
    public bool IsAlarm => Kind is SecsGemEventKind.AlarmSet or SecsGemEventKind.AlarmClear;

    /// <summary>True only for the synthetic observer-online marker emitted by
    /// <see cref="Hsms.HsmsSessionManager.EmitObserverOnline"/> — no SECS-II body, no real tool data.</summary>
    public bool IsObserverOnline => Kind == SecsGemEventKind.ObserverOnline;
}

/// <summary>
/// One ALID + ALTX pair from an S5F3 (alarm-definition broadcast), the
/// static counterpart to an S5F1's runtime detail. We record whatever the
/// firmware reports.
/// </summary>
public sealed class SecsAlarmDefinition
{
    /// <summary>
    /// The ALCD byte is stored as received; no bits are interpreted here.
    /// </summary>
    public byte Alcd { get; set; }
    /// <summary>
    /// Defaults to empty rather than null, so consumers can compare and join without null checks.
    /// </summary>
    public string AlarmCode { get; set; } = string.Empty;
    public string AlarmText { get; set; } = string.Empty;
}

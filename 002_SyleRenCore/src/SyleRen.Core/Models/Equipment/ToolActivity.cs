namespace SyleRen.Core.Models.Equipment;

/// <summary>
/// Category of a tool activity event shown in the aggregated timeline widget.
/// </summary>
public enum ToolActivityCategory
{
    /// <summary>
    /// Equipment alarm or fault raised by firmware or the control system.
    /// </summary>
    Alarm,

    /// <summary>
    /// Routine production run, batch completion, or process milestone.
    /// </summary>
    Production,

    /// <summary>
    /// Shift handoff, operator log entry, or end-of-shift note.
    /// </summary>
    ShiftHandoff,

    /// <summary>
    /// Operator note or manual observation recorded against the tool.
    /// </summary>
    OperatorNote,

    /// <summary>
    /// Safety incident or unplanned event requiring investigation.
    /// </summary>
    Incident,

    /// <summary>
    /// General state change
    /// </summary>
    StateChange
}

/// <summary>
/// A single timestamped event in the aggregated tool activity timeline.
/// </summary>
public sealed class ToolActivityEvent
{
    /// <summary>
    /// Stable identifier for the event, unique within the response payload.
    /// </summary>
    public string EventId { get; set; } = string.Empty;

    /// <summary>
    /// Timestamp in UTC at which the activity occurred.
    /// </summary>
    public DateTime TimestampUtc { get; set; }

    /// <summary>
    /// Category used by the widget to color-code and group events.
    /// </summary>
    public ToolActivityCategory Category { get; set; }

    /// <summary>
    /// Short headline suitable for a timeline card title.
    /// </summary>
    public string Title { get; set; } = string.Empty;

    /// <summary>
    /// Detailed body text rendered under the card title.
    /// </summary>
    public string Detail { get; set; } = null!;

    /// <summary>
    /// Source of the event, such as "alarm-stream" or "shift-log".
    /// </summary>
    public string Source { get; set; } = string.Empty;

    /// <summary>
    /// Optional alarm code when the event originates from a controller alarm.
    /// </summary>
    public string? AlarmCode { get; set; }

    /// <summary>
    /// Optional lot identifier linked to production events.
    /// </summary>
    public string? LotId { get; set; }

    /// <summary>
    /// Optional wafer count associated with production events.
    /// </summary>
    public int? WaferCount { get; set; }

    /// <summary>
    /// Optional free-form key/value diagnostics forwarded by the adapter.
    /// </summary>
    public Dictionary<string, string>? Metadata { get; set; }
}

/// <summary>
/// Request contract for fetching a tool activity timeline for a single equipment.
/// </summary>
public sealed class ToolActivityTimelineRequest
{
    /// <summary>
    /// Equipment identifier the timeline should be built for.
    /// </summary>
    public string EquipmentId { get; set; } = string.Empty;

    /// <summary>
    /// Lookback window measured backwards from <c>WindowEndUtc</c> (now by default).
    /// </summary>
    public TimeSpan? Lookback { get; set; }

    /// <summary>
    /// Explicit UTC start timestamp for the window; overrides <c>Lookback</c> when provided.
    /// </summary>
    public DateTime? WindowStartUtc { get; set; }

    /// <summary>
    /// Explicit UTC end timestamp for the window; defaults to <see cref="DateTime.UtcNow"/> when null.
    /// </summary>
    public DateTime? WindowEndUtc { get; set; }

    /// <summary>
    /// Optional filter limiting the response to a subset of activity categories.
    /// </summary>
    public ToolActivityCategory[]? Categories { get; set; }
}

/// <summary>
/// Rollup counters summarizing the activity returned in a single response.
/// </summary>
public sealed class ToolActivitySummary
{
    /// <summary>
    /// Total number of events in the response.
    /// </summary>
    public int TotalCount { get; set; }

    /// <summary>
    /// Count of events in the <see cref="ToolActivityCategory.Alarm"/> category.
    /// </summary>
    public int AlarmCount { get; set; }

    /// <summary>
    /// Count of events in the <see cref="ToolActivityCategory.Production"/> category.
    /// </summary>
    public int ProductionCount { get; set; }

    /// <summary>
    /// Count of events in the <see cref="ToolActivityCategory.ShiftHandoff"/> category.
    /// </summary>
    public int ShiftHandoffCount { get; set; }

    /// <summary>
    /// Count of events in the <see cref="ToolActivityCategory.OperatorNote"/> category.
    /// </summary>
    public int OperatorNoteCount { get; set; }

    /// <summary>
    /// Count of events in the <see cref="ToolActivityCategory.Incident"/> category.
    /// </summary>
    public int IncidentCount { get; set; }
}

/// <summary>
/// Response contract returned by the aggregated tool activity timeline endpoint.
/// </summary>
public sealed class ToolActivityTimelineResponse
{
    /// <summary>
    /// Equipment identifier the timeline was built for.
    /// </summary>
    public string EquipmentId { get; set; } = string.Empty;

    /// <summary>
    /// UTC timestamp at which the window starts (inclusive).
    /// </summary>
    public DateTime WindowStartUtc { get; set; }

    /// <summary>
    /// UTC timestamp at which the window ends (inclusive).
    /// </summary>
    public DateTime WindowEndUtc { get; set; }

    /// <summary>
    /// Human-readable note describing sources that contributed lower-confidence signal.
    /// </summary>
    public string CoverageNote { get; set; } = string.Empty;

    /// <summary>
    /// Events returned in the window, ordered newest first.
    /// </summary>
    public IReadOnlyList<ToolActivityEvent> Events { get; set; } = Array.Empty<ToolActivityEvent>();

    /// <summary>
    /// Rollup counters for the response payload.
    /// </summary>
    public ToolActivitySummary Summary { get; set; } = new();
}

/// <summary>
/// Lightweight response for the tool activity badge; returns only counters and bounds.
/// </summary>
public sealed class ToolActivityBadgeResponse
{
    /// <summary>
    /// Equipment identifier the badge belongs to.
    /// </summary>
    public string EquipmentId { get; set; } = string.Empty;

    /// <summary>
    /// Total number of events inside the configured badge window.
    /// </summary>
    public int Count { get; set; }

    /// <summary>
    /// UTC timestamp at which the badge window starts (inclusive).
    /// </summary>
    public DateTime WindowStartUtc { get; set; }

    /// <summary>
    /// UTC timestamp at which the badge window ends (inclusive).
    /// </summary>
    public DateTime WindowEndUtc { get; set; }

    /// <summary>
    /// UTC timestamp of the newest event inside the window, or null when the window is empty.
    /// </summary>
    public DateTime? NewestEventUtc { get; set; }

    /// <summary>
    /// Human-readable note describing adapter coverage decisions for this response.
    /// </summary>
    public string? CoverageNote { get; set; }
}

namespace SyleRen.Core.Models.Equipment;

/// <summary>
/// Category of tool activity
/// </summary>
public enum ToolActivityCategory
{
    /// <summary>
    /// Equipment alarm or error
    /// </summary>
    Alarm,

    /// <summary>
    /// Production event (start, stop, lot processing)
    /// </summary>
    Production,

    /// <summary>
    /// Shift handoff event
    /// </summary>
    ShiftHandoff,

    /// <summary>
    /// Operator note
    /// </summary>
    OperatorNote,

    /// <summary>
    /// Incident report
    /// </summary>
    Incident,

    /// <summary>
    /// General state change
    /// </summary>
    StateChange
}

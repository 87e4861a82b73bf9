namespace SyleRen.Core.SecsGem;

/// <summary>
/// SECS/GEM event kind.
/// </summary>
public enum SecsGemEventKind
{
    /// <summary>Other.</summary>
    Other = 0,

    /// <summary>Alarm set.</summary>
    AlarmSet = 1,

    /// <summary>Alarm clear.</summary>
    AlarmClear = 2,

    /// <summary>Event report.</summary>
    EventReport = 3,

    /// <summary>Status data.</summary>
    StatusData = 4,

    /// <summary>Terminal display.</summary>
    TerminalDisplay = 5,

    /// <summary>Control.</summary>
    Control = 6,

    /// <summary>Observer online.</summary>
    ObserverOnline = 7
}

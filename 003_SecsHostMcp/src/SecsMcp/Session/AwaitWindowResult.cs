namespace SecsHost.Mcp.Session;

/// <summary>
/// W3.1-T2 FR-13 — outcome of <c>HostSession.AwaitEventAsync</c>.
///
/// Deconstruct shape is canonical for polling-loop callers:
/// <c>var (ok, match, seen, from, to) = await session.AwaitEventAsync(...)</c>.
/// </summary>
public sealed record AwaitWindowResult(
    bool Matched,
    EventAlarmEntry? Match,
    IReadOnlyList<EventAlarmEntry> Seen,
    long FromSeq,
    long ToSeqExclusive);

namespace SecsHost.Mcp.Session;

/// <summary>
/// Outcome of <c>EventBuffer.AwaitEventAsync</c> and <c>AwaitAlarmAsync</c>.
///
/// Deconstruct shape is canonical for polling-loop callers:
/// <c>var (ok, match, seen, from, to) = await events.AwaitEventAsync(...)</c>.
/// </summary>
public sealed record AwaitWindowResult(
    bool Matched,
    EventAlarmEntry? Match,
    IReadOnlyList<EventAlarmEntry> Seen,
    long FromSeq,
    long ToSeqExclusive);

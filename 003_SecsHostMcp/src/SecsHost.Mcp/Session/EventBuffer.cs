/*
 * Keeps the latest S6F11 event reports and S5F1 alarm reports from one ISecService in a fixed-size
 * ring, and lets callers read them or wait for them. The constructor subscribes OnPrimary to
 * PrimaryMessageReceived, and Dispose removes it. OnPrimary parses each matching message with
 * BuildEvent or BuildAlarm, and Append then stamps it with the next sequence number. GetEvents and
 * GetAlarms copy the entries of one kind under the same lock, optionally from a given sequence
 * onward. The two await methods poll those copies until a matching id appears or the deadline
 * passes.
 */
using FactoryHostBackEnd.Interfaces;
using GarnoNex.Secs;
using GarnoNex.Secs.Sml;
using GarnoNex.Secs.Values;

namespace SecsHost.Mcp.Session;

/// <summary>
/// Ring buffer + await helpers for S6F11 event reports and S5F1 alarm reports on the primary data channel.
/// MCP-only; does not modify GEM file bindings — reads raw DATA body structure.
/// </summary>
public sealed class EventBuffer : IDisposable
{
    /// <summary>
    /// Slots are reused in arrival order, so once the ring is full each append overwrites the
    /// oldest entry.
    /// </summary>
    private readonly EventAlarmEntry[] _ring;
    private readonly ISecService _secs;
    private readonly string? _connectionFilter;
    /// <summary>
    /// Slot the next Append writes; together with _count it locates the oldest entry.
    /// </summary>
    private int _writeIndex;
    private int _count;
    private bool _disposed;
    /// <summary>
    /// Guards _ring, _writeIndex, _count and _nextSeq, because appends from the event handler can
    /// overlap reads by callers.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Sequence for the next appended entry, starting at 1, so a Seq of 0 means the entry has not
    /// been appended yet.
    /// </summary>
    private long _nextSeq = 1;

    public EventBuffer(ISecService secs, string? connectionNameFilter = null, int capacity = 2000)
    {
        _secs = secs ?? throw new ArgumentNullException(nameof(secs));
        _connectionFilter = connectionNameFilter;
        // Capacities below 16 are rejected; the default keeps 2000 entries.
        if (capacity < 16)
            throw new ArgumentOutOfRangeException(nameof(capacity));
        _ring = new EventAlarmEntry[capacity];
        // The subscription is made last, after the ring exists; Dispose is what removes it.
        _secs.PrimaryMessageReceived += OnPrimary;
    }

    public int Count
    {
        get { lock (_gate) return _count; }
    }

    public long NextSequence
    {
        get { lock (_gate) return _nextSeq; }
    }

    public IReadOnlyList<EventAlarmEntry> GetEvents(long? sinceSeq = null) =>
        Snapshot(EventAlarmKind.Event, sinceSeq);

    public IReadOnlyList<EventAlarmEntry> GetAlarms(long? sinceSeq = null) =>
        Snapshot(EventAlarmKind.Alarm, sinceSeq);

    public async Task<AwaitWindowResult> AwaitEventAsync(uint ceid, int timeoutMs, CancellationToken cancellationToken = default)
    {
        // Only entries appended after this point count, so an event already in the ring cannot
        // satisfy the wait.
        var fromSeq = NextSequence;
        // Negative timeouts are clamped to zero.
        var deadline = DateTime.UtcNow.AddMilliseconds(Math.Max(0, timeoutMs));
        while (DateTime.UtcNow <= deadline)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var slice = GetEvents(fromSeq);
            var hit = slice.FirstOrDefault(e => e.CeidOrAlid == ceid);
            if (hit is not null)
                return new AwaitWindowResult(true, hit, slice, fromSeq, NextSequence);
            var remaining = deadline - DateTime.UtcNow;
            if (remaining <= TimeSpan.Zero)
                break;
            // Polls every 50 ms, or sooner when less time remains; cancellation during the delay
            // comes out as an exception from Task.Delay.
            await Task.Delay(Min(remaining, TimeSpan.FromMilliseconds(50)), cancellationToken).ConfigureAwait(false);
        }

        // On timeout the result still carries every event received since fromSeq, so the caller
        // sees what arrived instead of the wanted CEID.
        return new AwaitWindowResult(false, null, GetEvents(fromSeq), fromSeq, NextSequence);
    }

    public async Task<AwaitWindowResult> AwaitAlarmAsync(
        uint alid,
        bool? alarmSet,
        int timeoutMs,
        CancellationToken cancellationToken = default)
    {
        var fromSeq = NextSequence;
        var deadline = DateTime.UtcNow.AddMilliseconds(Math.Max(0, timeoutMs));
        while (DateTime.UtcNow <= deadline)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var slice = GetAlarms(fromSeq);
            var hit = slice.FirstOrDefault(e =>
            {
                if (e.CeidOrAlid != alid)
                    return false;
                // A null alarmSet matches both set and clear reports for this ALID.
                if (alarmSet is null)
                    return true;
                return e.AlarmSetOrClear == alarmSet.Value;
            });
            if (hit is not null)
                return new AwaitWindowResult(true, hit, slice, fromSeq, NextSequence);
            var remaining = deadline - DateTime.UtcNow;
            if (remaining <= TimeSpan.Zero)
                break;
            await Task.Delay(Min(remaining, TimeSpan.FromMilliseconds(50)), cancellationToken).ConfigureAwait(false);
        }

        return new AwaitWindowResult(false, null, GetAlarms(fromSeq), fromSeq, NextSequence);
    }

    private static TimeSpan Min(TimeSpan a, TimeSpan b) => a < b ? a : b;

    public void Dispose()
    {
        // Repeated calls do nothing, so the handler is removed only once.
        if (_disposed)
            return;
        _disposed = true;
        _secs.PrimaryMessageReceived -= OnPrimary;
    }

    private void OnPrimary(object? sender, SecsPrimaryMessageEventArgs e)
    {
        // With a filter, only messages from the connection with exactly this name (case-sensitive)
        // are kept; with no filter, messages from every connection are kept.
        if (_connectionFilter is not null &&
            !string.Equals(e.ConnectionName, _connectionFilter, StringComparison.Ordinal))
            return;

        var msg = e.Message;
        // Only S6F11 and S5F1 are buffered; all other primary messages are ignored.
        if (msg.Stream == 6 && msg.Function == 11)
        {
            Append(BuildEvent(msg, e.TimestampUtc));
            return;
        }

        if (msg.Stream == 5 && msg.Function == 1)
        {
            Append(BuildAlarm(msg, e.TimestampUtc));
        }
    }

    private EventAlarmEntry BuildEvent(SecsMessage msg, DateTime utc)
    {
        uint? ceid = null;
        SecsValue body = msg.Body;
        // The body is read as a list whose second item is the CEID and third the report data; if
        // the body is not such a list, CEID stays null, and without a third item ReportData keeps
        // the whole body.
        if (msg.Body is LValue l && l.Value.Count >= 2)
        {
            ceid = ReadUInt(l.Value[1]);
            if (l.Value.Count >= 3)
                body = l.Value[2];
        }

        // Seq stays 0 here; Append assigns the real sequence.
        return new EventAlarmEntry
        {
            Seq = 0,
            UtcTimestamp = utc,
            Kind = EventAlarmKind.Event,
            CeidOrAlid = ceid,
            AlarmSetOrClear = null,
            ReportData = body,
            RawSml = SafeFormat(msg),
            TransactionId = msg.TransactionId
        };
    }

    private EventAlarmEntry BuildAlarm(SecsMessage msg, DateTime utc)
    {
        uint? alid = null;
        bool? alcd = null;
        SecsValue body = msg.Body;
        // The body is read as a list with ALCD first and ALID second, and the whole list is kept
        // as ReportData.
        if (msg.Body is LValue l && l.Value.Count >= 2)
        {
            alcd = ReadAlcdSet(l.Value[0]);
            alid = ReadUInt(l.Value[1]);
            body = l;
        }

        return new EventAlarmEntry
        {
            Seq = 0,
            UtcTimestamp = utc,
            Kind = EventAlarmKind.Alarm,
            CeidOrAlid = alid,
            AlarmSetOrClear = alcd,
            ReportData = body,
            RawSml = SafeFormat(msg),
            TransactionId = msg.TransactionId
        };
    }

    private static bool? ReadAlcdSet(SecsValue? alcd)
    {
        // Binary uses its first byte, U1 its value, and Boolean true counts as 0x80; any other
        // type yields null (unknown). For example, Binary 0x85 reads as set and 0x05 as clear.
        byte? bits = alcd switch
        {
            BiValue bi when bi.Value.Length > 0 => bi.Value[0],
            U1Value u1 => u1.Value,
            BoValue bo => bo.Value ? (byte)0x80 : (byte)0,
            _ => null
        };

        if (bits is null)
            return null;

        // ALCD bit 7 (0x80): 1 = alarm set, 0 = alarm clear
        return (bits.Value & 0x80) != 0;
    }

    /// <summary>
    /// Yields null for values that do not fit a uint: negative signed integers, U8 above
    /// uint.MaxValue, Binary that is not exactly one byte, and any other type.
    /// </summary>
    private static uint? ReadUInt(SecsValue? value) => value switch
    {
        U1Value u1 => u1.Value,
        U2Value u2 => u2.Value,
        U4Value u4 => u4.Value,
        U8Value u8 when u8.Value <= uint.MaxValue => (uint)u8.Value,
        I1Value i1 when i1.Value >= 0 => (uint)i1.Value,
        I2Value i2 when i2.Value >= 0 => (uint)i2.Value,
        I4Value i4 when i4.Value >= 0 => (uint)i4.Value,
        BiValue bi when bi.Value.Length == 1 => bi.Value[0],
        _ => null
    };

    /// <summary>
    /// If SmlFormatter throws, the message's ToString text is stored instead, so a body that will
    /// not format still gets buffered.
    /// </summary>
    private static string SafeFormat(SecsMessage msg)
    {
        try
        {
            return SmlFormatter.Format(msg);
        }
        catch
        {
            return msg.ToString() ?? string.Empty;
        }
    }

    private void Append(EventAlarmEntry entry)
    {
        lock (_gate)
        {
            // The sequence is stamped under the lock, so numbers are unique and follow ring order.
            entry = entry with { Seq = _nextSeq++ };
            _ring[_writeIndex] = entry;
            // Wraps to slot 0 after the last slot; for example, with capacity 16, 20 appends leave
            // _writeIndex at 4.
            _writeIndex = (_writeIndex + 1) % _ring.Length;
            if (_count < _ring.Length)
                _count++;
        }
    }

    private IReadOnlyList<EventAlarmEntry> Snapshot(EventAlarmKind kind, long? sinceSeq)
    {
        lock (_gate)
        {
            if (_count == 0)
                return Array.Empty<EventAlarmEntry>();
            var list = new List<EventAlarmEntry>(_count);
            // Oldest slot: with capacity 16, 20 appends and _writeIndex 4, start is (4 - 16 + 16)
            // % 16 = 4, which holds sequence 5; adding the length keeps the value non-negative
            // before the modulo.
            var start = (_writeIndex - _count + _ring.Length) % _ring.Length;
            for (var i = 0; i < _count; i++)
            {
                var e = _ring[(start + i) % _ring.Length];
                if (e.Kind != kind)
                    continue;
                // Keeps entries at or after sinceSeq; a null bound returns every retained entry of
                // this kind.
                if (sinceSeq is not null && e.Seq < sinceSeq.Value)
                    continue;
                list.Add(e);
            }

            return list;
        }
    }
}

using FactoryHostBackEnd.Messaging;

namespace SecsHost.Mcp.Session;

/// <summary>
/// Ring buffer of recent SECS/HSMS traffic, fed by subscribing to the
/// <see cref="ISecsTrafficBus"/>.
///
/// This type never opens the host TCP listener and never evaluates HSMS timers.
/// </summary>
public sealed class TraceBuffer : IDisposable {
    private readonly TraceEntry[] _ring;
    private readonly ISecsTrafficBus _bus;
    private int _writeIndex;
    private int _count;
    private bool _disposed;
    private readonly object _gate = new();

    private long _nextSeq = 1;

    public TraceBuffer(ISecsTrafficBus bus, int capacity = 2000) {
        _bus = bus ?? throw new ArgumentNullException(nameof(bus));
        if (capacity < 16) {
            throw new ArgumentOutOfRangeException(nameof(capacity), "Capacity must be at least 16.");
        }
        _ring = new TraceEntry[capacity];
        _bus.MessagePublished += OnMessagePublished;
    }

    /// <summary>Number of entries currently stored (may be less than capacity early in a session).</summary>
    public int Count {
        get {
            lock (_gate) {
                return _count;
            }
        }
    }

    /// <summary>Next sequence number that will be assigned (monotonic; not wall-clock).</summary>
    public long NextSequence {
        get {
            lock (_gate) {
                return _nextSeq;
            }
        }
    }

    /// <summary>
    /// Returns entries oldest→newest. <paramref name="count"/> limits to the last N.
    /// <paramref name="sinceSeq"/> returns only entries with Seq &gt;= sinceSeq (inclusive).
    /// </summary>
    public IReadOnlyList<TraceEntry> GetTrace(int? count = null, long? sinceSeq = null) {
        lock (_gate) {
            if (_count == 0) {
                return Array.Empty<TraceEntry>();
            }

            var all = new List<TraceEntry>(_count);
            // Index of oldest entry in ring
            var oldestIndex = (_writeIndex - _count + _ring.Length) % _ring.Length;
            for (var i = 0; i < _count; i++) {
                var idx = (oldestIndex + i) % _ring.Length;
                var e = _ring[idx];
                if (sinceSeq.HasValue && e.Seq < sinceSeq.Value) {
                    continue;
                }
                all.Add(e);
            }

            // The sinceSeq filter runs first, so count takes the last N of the filtered entries. A
            // negative count is ignored and everything is returned; a count of 0 returns an empty
            // range.
            if (count.HasValue && count.Value >= 0 && all.Count > count.Value) {
                return all.GetRange(all.Count - count.Value, count.Value);
            }

            return all;
        }
    }

    /// <summary>Most recent entry, or null if the buffer is empty.</summary>
    public TraceEntry? LastOrDefault() {
        lock (_gate) {
            if (_count == 0) {
                return null;
            }
            // The slot before writeIndex holds the newest entry. Adding the length turns
            // writeIndex 0 after a wrap into the last slot, not -1.
            var last = (_writeIndex - 1 + _ring.Length) % _ring.Length;
            return _ring[last];
        }
    }

    public void Dispose() {
        if (_disposed) {
            return;
        }
        // No lock is taken. Entries already stored stay readable after Dispose; only new traffic
        // stops.
        _disposed = true;
        _bus.MessagePublished -= OnMessagePublished;
    }

    private void OnMessagePublished(string method, object[] args) {
        // Only "MessageSent" publications are recorded. They need direction and payload; a third
        // argument, the timestamp, is optional.
        if (!string.Equals(method, "MessageSent", StringComparison.Ordinal)) {
            return;
        }
        if (args.Length < 2) {
            return;
        }

        var direction = args[0]?.ToString() ?? "?";
        var payload = args[1]?.ToString() ?? string.Empty;
        var rawTimestamp = args.Length >= 3 ? args[2]?.ToString() : null;

        var utc = NormalizeBusTimestamp(rawTimestamp);
        var sxfy = ExtractSxFy(payload);
        var tid = ExtractTid(payload);
        var smlHint = ToSmlHint(sxfy, payload);

        Append(new TraceEntry {
            Seq = 0, // assigned in Append
            UtcTimestamp = utc,
            RawTimestamp = rawTimestamp,
            Direction = NormalizeDirection(direction),
            SxFy = sxfy,
            Sml = smlHint,
            SystemBytes = tid,
            RawPayload = payload,
        });
    }

    /// <summary>
    /// Normalize a bus timestamp (round-trip date/time, bare time-of-day, or local date/time) to UTC.
    /// </summary>
    private static DateTime NormalizeBusTimestamp(string? raw) {
        if (string.IsNullOrWhiteSpace(raw)) {
            return DateTime.UtcNow;
        }

        // ISO round-trip 'o' (Kind-zero or Z).
        if (DateTime.TryParse(raw, null,
                System.Globalization.DateTimeStyles.RoundtripKind, out var roundTrip)) {
            // DateTime.TryParse also accepts a bare time such as "12:30:00" and puts it on today's
            // date with Unspecified kind. This guard sends such strings on to the TimeSpan branch,
            // where they are read as local time. An Unspecified value that passes the guard is
            // treated as UTC here but as local in the last branch.
            if (raw.Contains('T', StringComparison.OrdinalIgnoreCase) || raw.Contains('-')
                || roundTrip.Kind == DateTimeKind.Utc) {
                return roundTrip.Kind switch {
                    DateTimeKind.Utc => roundTrip,
                    DateTimeKind.Local => roundTrip.ToUniversalTime(),
                    _ => DateTime.SpecifyKind(roundTrip, DateTimeKind.Utc),
                };
            }
        }

        // Time-only: attach today's local calendar date, then convert to UTC.
        if (TimeSpan.TryParse(raw, out var timeOfDay)) {
            return DateTime.SpecifyKind(DateTime.Today.Add(timeOfDay), DateTimeKind.Local).ToUniversalTime();
        }

        if (DateTime.TryParse(raw, out var localish)) {
            return localish.Kind switch {
                DateTimeKind.Utc => localish,
                DateTimeKind.Local => localish.ToUniversalTime(),
                _ => DateTime.SpecifyKind(localish, DateTimeKind.Local).ToUniversalTime(),
            };
        }

        return DateTime.UtcNow;
    }

    private void Append(TraceEntry entry) {
        lock (_gate) {
            // Seq is assigned under the same lock as the ring write, so ring order and Seq order
            // always agree. Seq starts at 1, so NextSequence reads 1 before any traffic.
            entry = entry with { Seq = _nextSeq++ };
            _ring[_writeIndex] = entry;
            _writeIndex = (_writeIndex + 1) % _ring.Length;
            // Once full, _count stays at capacity and each write replaces the oldest entry in
            // place.
            if (_count < _ring.Length) {
                _count++;
            }
        }
    }

    private static string NormalizeDirection(string direction) {
        return direction switch {
            "Tx" or "H→E" or "H->E" => "Tx",
            "Rx" or "E→H" or "E->H" => "Rx",
            _ => direction,
        };
    }

    private static string ExtractSxFy(string payload) {
        // Takes the first SxFy pattern anywhere in the payload and rebuilds it in upper case; "?"
        // when none is found.
        var m = System.Text.RegularExpressions.Regex.Match(payload, @"S(\d+)F(\d+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        return m.Success ? $"S{m.Groups[1].Value}F{m.Groups[2].Value}" : "?";
    }

    private static int? ExtractTid(string payload) {
        // Published payload: "{body}|TID:{id}"
        var m = System.Text.RegularExpressions.Regex.Match(payload, @"\|TID:(-?\d+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        if (m.Success && int.TryParse(m.Groups[1].Value, out var id)) {
            return id;
        }
        return null;
    }

    private static string ToSmlHint(string sxfy, string payload) {
        // Strip TID suffix for a cleaner hint.
        var tidIndex = payload.IndexOf("|TID:", StringComparison.OrdinalIgnoreCase);
        // Cuts at the first "|TID:", matched case-insensitively like ExtractTid.
        var body = tidIndex >= 0 ? payload[..tidIndex] : payload;
        return $"{sxfy} /* bus */ {body}";
    }
}

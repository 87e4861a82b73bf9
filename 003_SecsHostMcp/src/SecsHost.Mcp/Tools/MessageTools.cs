/*
 * Exposes two MCP tools over a shared HostSession and TraceBuffer, each returning its outcome as
 * an indented camelCase JSON string. send_secs_message hands the SML text to
 * HostSession.SendSmlAsync. On failure it adds the newest trace entry, so the caller can see the
 * last logged traffic. get_trace checks the requested count against MaxTraceRequestCount before
 * reading the trace ring. It reports nextSequence, so a later call can ask only for newer entries.
 */
using System.ComponentModel;
using System.Text.Json;
using GarnoNex.Secs.Sml;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;
using SecsHost.Mcp.Session;

namespace SecsHost.Mcp.Tools;

[McpServerToolType]
public sealed class MessageTools
{
    private readonly HostSession _session;
    private readonly TraceBuffer _trace;

    public MessageTools(HostSession session, TraceBuffer trace)
    {
        _session = session ?? throw new ArgumentNullException(nameof(session));
        _trace = trace ?? throw new ArgumentNullException(nameof(trace));
    }

    [McpServerTool(Name = "send_secs_message")]
    [Description(
        "Send any SxFy as standard SML and optionally wait for the secondary reply. " +
        "This is the universal escape hatch when a typed GEM tool does not exist yet. " +
        "SML grammar: 'S' stream 'F' function optional 'W' (reply expected), optional body items like <L [n] ...>, <A \"text\">, <U4 1>, <BOOLEAN TRUE>, then terminating '.'. " +
        "Example (Are You There): S1F1 W.  " +
        "On success returns replySml (formatted via SmlFormatter). " +
        "On T3 timeout returns structured diagnosis: which timer, connection state, lastTraceSeq. " +
        "Malformed SML returns a parse error that names the offending token and character position.")]
    public async Task<string> SendSecsMessage(
        [Description("Complete SML message ending with '.'. Example: S1F1 W.")] string sml,
        [Description("When true, wait for a reply (forces W-bit even if omitted in SML).")] bool expectReply = true,
        [Description("Optional timeout hint in milliseconds (recorded in diagnosis; engine T3 is fixed at connect — currently 45000 ms).")] int? timeoutMs = null)
    {
        // Parsing, sending and waiting for the reply all happen in the session; this method only
        // shapes the result.
        var result = await _session.SendSmlAsync(sml, expectReply, timeoutMs).ConfigureAwait(false);

        // Read after the send completes, so it reflects whatever the trace logged by then.
        var lastTrace = _trace.LastOrDefault();

        if (!result.Success)
        {
            // The failure JSON keeps every diagnostic field even when it is null, since these
            // serializer options do not skip nulls.
            return JsonSerializer.Serialize(new
            {
                success = false,
                error = result.ErrorMessage,
                timedOutTimer = result.TimedOutTimer,
                connectionState = result.ConnectionState,
                transactionId = result.TransactionId,
                requestedTimeoutMs = result.RequestedTimeoutMs,
                elapsedMs = result.Elapsed?.TotalMilliseconds,
                lastTraceSeq = lastTrace?.Seq,
                lastTrace = lastTrace is null
                    ? null
                    : new
                    {
                        seq = lastTrace.Seq,
                        direction = lastTrace.Direction,
                        sxfy = lastTrace.SxFy,
                        sml = lastTrace.Sml,
                        systemBytes = lastTrace.SystemBytes
                    }
            }, JsonOptions);
        }

        return JsonSerializer.Serialize(new
        {
            success = true,
            sentSml = result.SentSml,
            replySml = result.ReplySml,
            transactionId = result.TransactionId,
            connectionState = result.ConnectionState,
            elapsedMs = result.Elapsed?.TotalMilliseconds
        }, JsonOptions);
    }

    [McpServerTool(Name = "get_trace")]
    [Description(
        "Return the decoded SECS traffic log (ring buffer, default capacity 2000). " +
        "Each entry has seq, utcTimestamp, direction (Tx=host→equipment, Rx=equipment→host), sxfy, sml-ish body, " +
        "and systemBytes when known. Optional count limits how many recent entries to return; " +
        "optional sinceSeq returns entries with seq >= sinceSeq. " +
        "Oversized count (>2000) returns a structured error. " +
        "NOTE: HSMS control messages (Select/Linktest/Separate) do NOT appear here — ISecsTrafficBus " +
        "only carries SECS-II data MessageSent events.")]
    public string GetTrace(
        [Description("Max number of recent entries to return (omit for all retained; max 2000).")] int? count = null,
        [Description("Only return entries with seq greater than or equal to this value.")] long? sinceSeq = null)
    {
        // Negative counts are rejected, while zero is passed through to TraceBuffer.GetTrace.
        if (count is < 0)
        {
            return JsonSerializer.Serialize(new
            {
                success = false,
                error = "count must be >= 0 when provided.",
                maxCount = MaxTraceRequestCount
            }, JsonOptions);
        }

        // A count above the maximum is refused rather than reduced, and the error includes
        // nextSequence so the caller can switch to sinceSeq.
        if (count is > MaxTraceRequestCount)
        {
            return JsonSerializer.Serialize(new
            {
                success = false,
                error =
                    $"Requested count {count} exceeds the trace ring capacity / max request size " +
                    $"({MaxTraceRequestCount}). Narrow with a smaller count or sinceSeq.",
                maxCount = MaxTraceRequestCount,
                nextSequence = _trace.NextSequence
            }, JsonOptions);
        }

        // A null count asks for every retained entry; both filters are handed to the TraceBuffer
        // as given.
        var entries = _trace.GetTrace(count, sinceSeq);

        return JsonSerializer.Serialize(new
        {
            success = true,
            returned = entries.Count,
            nextSequence = _trace.NextSequence,
            entries
        }, JsonOptions);
    }

    /// <summary>
    /// Upper bound for get_trace's count; the tool description states the same figure in its own
    /// text.
    /// </summary>
    public const int MaxTraceRequestCount = 2000;

    /// <summary>
    /// The camelCase policy mainly affects the property names of serialized trace entries, since
    /// the anonymous objects here already use camelCase names.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };
}

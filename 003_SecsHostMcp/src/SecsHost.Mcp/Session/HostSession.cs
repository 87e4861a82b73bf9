/*
 * Wraps one named SECS connection for the MCP server. Connect validates input, drops any prior
 * link, connects through ISecService and resets the cached SVID names. Disconnect clears the
 * stored parameters only when the service reports success. SendSmlAsync parses SML, sends it under
 * a one-slot semaphore that it shares with the name probe, and maps exceptions, failed results and
 * replies into SendResult. EnsureSvidNamesAsync runs at most one S1F11 probe per connection, picks
 * up the S1F12 through the primary-message event and fills the SVID name map.
 */
using FactoryHostBackEnd.Interfaces;
using FactoryHostBackEnd.Models;
using GarnoNex.Secs;
using GarnoNex.Secs.Sml;
using GarnoNex.Secs.Values;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;

namespace SecsHost.Mcp.Session;

/// <summary>
/// Façade over <see cref="ISecService"/> for the MCP server: connect, disconnect, send SML,
/// snapshot status/settings, and collect S1F11 SVID names (cached after first connect).
/// </summary>
public sealed class HostSession {
    /// <summary>
    /// Every parameter built by Connect uses this name, so ConnectionName equals it whether or not
    /// a link exists.
    /// </summary>
    public const string DefaultConnectionName = "mcp";
    public const int DefaultNameProbeTimeoutMs = 5000;

    private readonly ISecService _secs;
    private readonly ILogger<HostSession> _logger;
    /// <summary>
    /// One-slot gate shared by SendSmlAsync and the S1F11 probe, so only one send from this session
    /// goes through the service at a time.
    /// </summary>
    private readonly System.Threading.SemaphoreSlim _sendGate = new(1, 1);
    /// <summary>
    /// SVID-to-name map filled from the S1F12 reply; a repeated SVID overwrites the earlier name.
    /// </summary>
    private readonly Dictionary<uint, string> _svidNames = new();
    /// <summary>
    /// Set at the start of EnsureSvidNamesAsync, so a connection gets one probe attempt even when
    /// that attempt fails; Connect clears it.
    /// </summary>
    private bool _svidNamesResolved;
    /// <summary>
    /// Outcome text of the last probe; null after a probe that parsed at least one name.
    /// </summary>
    private string? _nameResolutionNote;
    /// <summary>
    /// Null before the first successful Connect and after a successful Disconnect; feeds
    /// ConnectionName and the address fields of SnapshotStatus.
    /// </summary>
    private SECSConnectionParameter? _parameter;
    private int _nameProbeTimeoutMs = DefaultNameProbeTimeoutMs;

    public HostSession(ISecService secs, ILogger<HostSession> logger) {
        _secs = secs ?? throw new ArgumentNullException(nameof(secs));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public string ConnectionName => _parameter?.ConnectionName ?? DefaultConnectionName;

    public bool IsConnected => _secs.IsConnected(ConnectionName);

    public SECSConnectionParameter? Parameter => _parameter;

    public IReadOnlyDictionary<uint, string> SvidNames => _svidNames;

    /// <summary>
    /// Application-level bound used for the one-shot S1F11 name probe. This is NOT HSMS T3.
    /// </summary>
    public int NameProbeTimeoutMs => _nameProbeTimeoutMs;

    /// <summary>
    /// Connect and select HSMS. Does not change T3.
    /// </summary>
    /// <param name="mode">"active" or "passive".</param>
    /// <param name="nameProbeTimeoutMs">Bounds the post-connect S1F11 probe only.</param>
    public void Connect(string ip, int port, int deviceId, string mode = "active",
        int nameProbeTimeoutMs = DefaultNameProbeTimeoutMs) {
        if (string.IsNullOrWhiteSpace(ip)) {
            throw new ArgumentException("ip is required", nameof(ip));
        }
        // Example: 0 and 70000 are rejected, 5000 passes; deviceId gets no range check.
        if (port is <= 0 or > 65535) {
            throw new ArgumentOutOfRangeException(nameof(port), "port must be 1–65535");
        }
        if (nameProbeTimeoutMs <= 0) {
            throw new ArgumentOutOfRangeException(nameof(nameProbeTimeoutMs), "nameProbeTimeoutMs must be > 0");
        }

        // Only "passive" in any casing selects passive; any other text, including null, gives
        // active.
        var isActive = !string.Equals(mode, "passive", StringComparison.OrdinalIgnoreCase);
        var parameter = new SECSConnectionParameter {
            ConnectionName = DefaultConnectionName,
            IPAddress = ip.Trim(),
            Port = port,
            DeviceId = deviceId,
            Mode = isActive ? "Active" : "Passive",
        };

        // Reconnect path: the old link is torn down first, and a failing disconnect is only logged
        // at debug level so the new connect still runs.
        if (_parameter != null) {
            try {
                _secs.Disconnect(_parameter.ConnectionName);
            } catch (Exception ex) {
                _logger.LogDebug(ex, "Prior disconnect during reconnect");
            }
        }

        // Stored before connecting, so the new probe bound stays in place even if the connect
        // below throws.
        _nameProbeTimeoutMs = nameProbeTimeoutMs;
        _logger.LogInformation(
            "HostSession connecting {Mode} {Ip}:{Port} deviceId={DeviceId} (T3 enforced in HsmsHostConnection; T5/T7/T8 settings-only)",
            parameter.Mode, parameter.IPAddress, parameter.Port, parameter.DeviceId);

        // If this throws, _parameter keeps its previous value, no event fires and the name cache
        // is not reset.
        _secs.Connect(parameter);
        _parameter = parameter;
        ConnectionStateChanged?.Invoke(this, EventArgs.Empty);

        // New connection → new actual equipment names.
        _svidNames.Clear();
        // Clearing the flag lets the next EnsureSvidNamesAsync probe the newly connected
        // equipment.
        _svidNamesResolved = false;
        _nameResolutionNote = null;
    }

    public bool Disconnect() {
        var ok = _secs.Disconnect(ConnectionName);
        // On failure the parameters stay, so status keeps showing the old address; the event fires
        // in both cases.
        if (ok) {
            _parameter = null;
        }
        ConnectionStateChanged?.Invoke(this, EventArgs.Empty);
        return ok;
    }

    public ConnectionStatus SnapshotStatus() {
        // Read once so IsConnected and SelectedState agree within one snapshot.
        var connected = IsConnected;
        // Timer figures are constants set here, not read from the service; T6 and T8 reuse the
        // 5000 ms probe default.
        return new ConnectionStatus {
            ConnectionName = ConnectionName,
            IsConnected = connected,
            SelectedState = connected ? "Selected" : "NotSelected",
            IpAddress = _parameter?.IPAddress,
            Port = _parameter?.Port,
            DeviceId = _parameter?.DeviceId,
            Mode = _parameter?.Mode,
            TimerConfig = new TimerConfigDto {
                T3ReplyMs = 45000,
                // Stand-ins exposed for discoverability; actual enforcement noted below.
                T5ConnectSeparationMs = 10000,
                T6ControlMs = DefaultNameProbeTimeoutMs,
                T7NotSelectedMs = 10000,
                T8NetworkIntercharacterMs = DefaultNameProbeTimeoutMs,
                Notes = "T3 enforced by HsmsHostConnection.SendMessageAndWaitForReply; T6 partially used for "
                    + "active TCP connect wait; T5/T7/T8 configured on ConnectionSettings but not fully enforced "
                    + "in the engine today.",
            },
        };
    }

    public event EventHandler? ConnectionStateChanged;

    /// <summary>
    /// Send SML on the active HSMS link. When <paramref name="expectReply"/> is set, ExpectsReply is forced true.
    /// Never adjusts T3 here.
    /// </summary>
    public async Task<SendResult> SendSmlAsync(string sml, bool expectReply = true, int? timeoutMs = null) {
        // Exits before parsing when the link is down, reporting "NotSelected".
        if (!IsConnected) {
            return new SendResult {
                Success = false,
                ErrorMessage = $"Not connected (connection '{ConnectionName}' is not SELECTED).",
                ConnectionState = "NotSelected",
            };
        }

        SecsMessage message;
        try {
            // Only SmlParseException becomes a failed result; any other parse exception propagates
            // to the caller.
            message = SmlParser.Parse(sml);
        } catch (SmlParseException ex) {
            return new SendResult {
                Success = false,
                ErrorMessage = ex.Message,
                ConnectionState = SnapshotStatus().SelectedState,
            };
        }
        // Passing false leaves whatever the parsed SML set; it never clears a W flag.
        if (expectReply) {
            message.ExpectsReply = true;
        }

        // Taken after parsing, so bad SML never holds the gate; the wait has no timeout.
        await _sendGate.WaitAsync().ConfigureAwait(false);
        SecsMessageResult result;
        try {
            // The service is always told to wait for a reply; timeoutMs is not passed on and only
            // comes back as RequestedTimeoutMs.
            result = await _secs.SendRawMessageAsync(ConnectionName, message, waitForReply: true).ConfigureAwait(false);
        } catch (Exception ex) when (ex is System.IO.IOException or ObjectDisposedException or InvalidOperationException or TimeoutException) {
            // Only the four listed exception types become failed results, with TimeoutException
            // reported as T3; others propagate, and the finally still releases the gate.
            return new SendResult {
                Success = false,
                ErrorMessage = $"HSMS send failed (link may have dropped or connection disposed): {ex.Message}",
                ConnectionState = SnapshotStatus().SelectedState,
                TimedOutTimer = ex is TimeoutException ? "T3" : null,
                RequestedTimeoutMs = timeoutMs,
            };
        } finally {
            _sendGate.Release();
        }

        // For a failure the service reports, TimedOutTimer comes from the result or else from the
        // message text: "Reply T3 timeout" gives "T3", "socket closed" gives null.
        if (!result.Success) {
            return new SendResult {
                Success = false,
                ErrorMessage = result.ErrorMessage,
                TimedOutTimer = result.TimedOutTimer
                    ?? (result.ErrorMessage?.Contains("T3", StringComparison.OrdinalIgnoreCase) == true ? "T3" : null),
                ConnectionState = SnapshotStatus().SelectedState,
                TransactionId = result.TransactionId,
                RequestedTimeoutMs = timeoutMs,
                Elapsed = result.ResponseTime,
            };
        }

        string? replySml = null;
        // A successful send can carry no reply, in which case ReplySml stays null.
        if (result.ReplyMessage != null) {
            replySml = SmlFormatter.Format(result.ReplyMessage);
        }

        // SentSml is formatted from the parsed message after ExpectsReply may have been forced, so
        // it can differ from the caller's text.
        return new SendResult {
            Success = true,
            ReplySml = replySml,
            ReplyMessage = result.ReplyMessage,
            TransactionId = result.TransactionId,
            SentSml = SmlFormatter.Format(message),
            ConnectionState = SnapshotStatus().SelectedState,
            Elapsed = result.ResponseTime,
            RequestedTimeoutMs = timeoutMs,
        };
    }

    /// <summary>
    /// Fetch actual SVID names from the connected equipment via a single S1F11 W / S1F12.
    /// Result is cached on this instance until the next successful Connect.
    /// Bounded by NameProbeTimeoutMs (application bound); failures are non-fatal.
    /// </summary>
    public async Task<string?> EnsureSvidNamesAsync() {
        // Later calls return the stored note without probing again; null means names were found.
        if (_svidNamesResolved) {
            return _nameResolutionNote;
        }
        // Set before any await, so repeated callers on the same connection skip the probe.
        _svidNamesResolved = true;

        if (!IsConnected) {
            _nameResolutionNote = "S1F11 name probe skipped (not SELECTED); numeric SVIDs will be returned.";
            return _nameResolutionNote;
        }

        SecsMessage probe;
        try {
            // An S1F11 with an empty list, parsed from fixed text.
            probe = SmlParser.Parse("S1F11 W\n<L [0]>\n.");
            probe.ExpectsReply = true;
        } catch (SmlParseException ex) {
            _nameResolutionNote = "S1F11 name probe SML parse failed; numeric SVIDs will be returned. " + ex.Message;
            return _nameResolutionNote;
        }

        // RunContinuationsAsynchronously keeps the awaiting code off the thread that raises the
        // event.
        var replyTcs = new TaskCompletionSource<SecsMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Stays 0 until the send returns; until then the handler accepts any S1F12 on this
        // connection.
        var expectedTid = 0;
        // Captured so the handler compares against the name in effect when the probe started.
        var connectionName = ConnectionName;

        void OnPrimary(object? sender, SecsPrimaryMessageEventArgs e) {
            if (!string.Equals(e.ConnectionName, connectionName, StringComparison.OrdinalIgnoreCase)) {
                return;
            }
            // Only S1F12 messages complete the probe; other primaries are ignored here.
            if (e.Message.Stream != 1 || e.Message.Function != 12) {
                return;
            }
            // Match transaction id when known.
            if (expectedTid != 0 && e.TransactionId != expectedTid) {
                return;
            }
            replyTcs.TrySetResult(e.Message);
        }

        // Subscribed before sending so a fast reply isn't missed; the outer finally unsubscribes
        // on every exit path.
        _secs.PrimaryMessageReceived += OnPrimary;
        try {
            await _sendGate.WaitAsync().ConfigureAwait(false);
            try {
                // Sent without the service's own reply wait; the reply arrives through the event
                // handler instead.
                var result = await _secs.SendRawMessageAsync(ConnectionName, probe, waitForReply: false)
                    .ConfigureAwait(false);
                if (!result.Success) {
                    _nameResolutionNote = "S1F11 name probe send failed; numeric SVIDs will be returned. "
                        + (result.ErrorMessage ?? string.Empty);
                    return _nameResolutionNote;
                }
                // Falls back to the probe's own id when the result carries none.
                expectedTid = result.TransactionId ?? probe.TransactionId;
            } finally {
                _sendGate.Release();
            }

            // Application-side bound only — never shortcut HSMS T3. If this elapses we stop waiting
            // and return numeric SVIDs.
            var timeoutTask = Task.Delay(_nameProbeTimeoutMs);
            // If the delay wins, a later S1F12 has no effect, because the handler is removed in
            // the finally.
            var completed = await Task.WhenAny(replyTcs.Task, timeoutTask).ConfigureAwait(false);
            if (completed != replyTcs.Task) {
                _nameResolutionNote = $"S1F11 name probe timed out after {_nameProbeTimeoutMs} ms "
                    + "(application-level bound; T3 unchanged); numeric SVIDs will be returned.";
                return _nameResolutionNote;
            }

            var reply = await replyTcs.Task.ConfigureAwait(false);
            // Expected shape is a list of pairs, e.g. <L <L <U4 1001> <A "Temp">>> maps 1001 to
            // "Temp".
            if (reply.Body is not LValue list) {
                _nameResolutionNote = "S1F12 body was not a list; numeric SVIDs will be returned.";
                return _nameResolutionNote;
            }

            foreach (var item in list.Value) {
                // Malformed items are skipped rather than failing the whole probe.
                if (item is not LValue pair || pair.Value.Count < 2) {
                    continue;
                }
                var svid = ReadUInt(pair.Value[0]);
                // Non-ASCII names fall back to the value's ToString text.
                var name = pair.Value[1] is AValue named ? named.Value : pair.Value[1].ToString();
                if (svid.HasValue && !string.IsNullOrWhiteSpace(name)) {
                    _svidNames[svid.Value] = name;
                }
            }

            // Nulling the note tells callers the probe succeeded.
            _nameResolutionNote = _svidNames.Count == 0
                ? "Equipment replied to S1F11 but no SVID names were parsed; using numeric SVIDs."
                : null;
            return _nameResolutionNote;
        } finally {
            _secs.PrimaryMessageReceived -= OnPrimary;
        }
    }

    /// <summary>
    /// Only unsigned item types map; signed types, and a U8 above uint.MaxValue such as 5000000000,
    /// give null, so that pair is skipped.
    /// </summary>
    private static uint? ReadUInt(SecsValue value) => value switch {
        U1Value u1 => u1.Value,
        U2Value u2 => u2.Value,
        U4Value u4 => u4.Value,
        U8Value u8 => u8.Value <= uint.MaxValue ? (uint)u8.Value : null,
        _ => null,
    };

    /// <summary>Build an S1F3 status-variable request for the given SVIDs.</summary>
    public static string BuildS1F3Sml(IReadOnlyList<uint>? svids = null) {
        var sb = new System.Text.StringBuilder();
        sb.Append("S1F3 W\n");
        // Null or an empty list produces "S1F3 W\n<L [0]>\n.".
        if (svids == null || svids.Count == 0) {
            sb.Append("<L [0]>\n.");
            return sb.ToString();
        }
        // Example: [7, 42] yields "S1F3 W\n<L [2]\n  <U4 7>\n  <U4 42>\n>\n.", with every id sent
        // as U4.
        sb.Append("<L [").Append(svids.Count).Append("]\n");
        foreach (var id in svids) {
            sb.Append("  <U4 ").Append(id).Append(">\n");
        }
        sb.Append(">\n.");
        return sb.ToString();
    }
}

/// <summary>Snapshot of the session link for MCP tools.</summary>
public sealed class ConnectionStatus {
    /// <summary>
    /// Defaults describe an unconnected session.
    /// </summary>
    public string ConnectionName { get; init; } = HostSession.DefaultConnectionName;
    public bool IsConnected { get; init; }
    public string SelectedState { get; init; } = "NotSelected";
    public string? IpAddress { get; init; }
    public int? Port { get; init; }
    public int? DeviceId { get; init; }
    public string? Mode { get; init; }
    public TimerConfigDto TimerConfig { get; init; } = new();
}

public sealed class TimerConfigDto {
    public int T3ReplyMs { get; init; }
    public int T5ConnectSeparationMs { get; init; }
    public int T6ControlMs { get; init; }
    public int T7NotSelectedMs { get; init; }
    public int T8NetworkIntercharacterMs { get; init; }
    public string Notes { get; init; } = string.Empty;
}

/// <summary>
/// SendSmlAsync returns this for every outcome except exceptions it does not catch; on failure
/// ErrorMessage is set and the reply fields stay null.
/// </summary>
public sealed class SendResult {
    public bool Success { get; init; }
    public string? ReplySml { get; init; }
    public SecsMessage? ReplyMessage { get; init; }
    public string? SentSml { get; init; }
    public string? ErrorMessage { get; init; }
    /// <summary>Set when HSMS T3 (or a transaction wait) timed out — the exact timer that applied.</summary>
    public string? TimedOutTimer { get; init; }
    public string? ConnectionState { get; init; }
    public int? TransactionId { get; init; }
    /// <summary>
    /// Echo of the caller's timeoutMs; it does not bound the send.
    /// </summary>
    public int? RequestedTimeoutMs { get; init; }
    public TimeSpan? Elapsed { get; init; }
}

/*
 * Keeps one HSMS session alive over a TCP socket and routes each frame it reads. Connect starts a
 * single dispatch loop and then either an outbound socket or an accept loop; each attached socket
 * gets its own read loop that passes frames to Handle. Handle answers control messages at once,
 * completes the waiter stored in _pending under a reply's system bytes, and queues other data
 * messages in _inbox for the dispatch loop to raise as events. Writes and the swap of the current
 * socket share _writeLock, and CloseSession clears the socket, resets SELECTED and fails
 * outstanding waits.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading.Channels;
using GarnoNex.Secs.Messages;
using Microsoft.Extensions.Logging;
using SyleRen.Core.SecsGem;

namespace GarnoNex.Secs.Hsms;

/// <summary>Carries an incoming primary data message.</summary>
public sealed class PrimaryMessageReceivedEventArgs : EventArgs
{
    public PrimaryMessageReceivedEventArgs(SecsMessage message)
    {
        Message = message;
    }

    public SecsMessage Message { get; }
}

/// <summary>
/// One HSMS-SS session (SEMI E37) over TCP, Active (connects out) or Passive (listens).
/// Control messages (Select, Deselect, Linktest, Separate, Reject) are handled here; data
/// messages that answer a pending request complete that request, every other data message
/// raises <see cref="PrimaryMessageReceived"/> and then <see cref="PrimaryMessageHandled"/>
/// (in arrival order, off the socket's read loop). Framing and SECS-II decoding come from
/// SyleRen.Core.SecsGem.
/// </summary>
public sealed class HsmsHostConnection : IDisposable
{
    private readonly ConnectionSettings _settings;
    private readonly ILogger? _logger;
    /// <summary>
    /// Serialises frame writes so two callers never interleave bytes on the stream, and guards the
    /// swap of _client and _stream.
    /// </summary>
    private readonly object _writeLock = new();
    /// <summary>
    /// Reply waiters keyed by system bytes; Handle and CloseSession remove entries as they complete
    /// them, and the sender removes its own in a finally block.
    /// </summary>
    private readonly ConcurrentDictionary<uint, TaskCompletionSource<SecsMessage?>> _pending = new();
    private readonly ManualResetEventSlim _selected = new(false);
    /// <summary>
    /// Unbounded, so the read loop never blocks on slow event handlers; the dispatch loop drains it
    /// in arrival order.
    /// </summary>
    private readonly Channel<SecsMessage> _inbox = Channel.CreateUnbounded<SecsMessage>();
    /// <summary>
    /// Shared by the accept and read loops and never replaced: once Disconnect cancels it, it stays
    /// cancelled for this object's lifetime.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();
    private TcpListener? _listener;
    private TcpClient? _client;
    private NetworkStream? _stream;
    /// <summary>
    /// Counter for outgoing system bytes; the first call to NextSystemBytes returns 0x10000001.
    /// </summary>
    private int _nextSystemBytes = 0x10000000;
    private bool _disposed;
    /// <summary>
    /// 0 until the first Connect; Interlocked.Exchange sets it to 1, so only one dispatch loop is
    /// ever started, even across repeated Connect calls.
    /// </summary>
    private int _dispatchStarted;

    public HsmsHostConnection(string connectionName, ConnectionSettings settings, ILogger? logger)
    {
        ConnectionName = connectionName;
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        _logger = logger;
    }

    private string ConnectionName { get; }

    /// <summary>True while the HSMS session is SELECTED.</summary>
    public bool IsSelected => _selected.IsSet;

    public event EventHandler<PrimaryMessageReceivedEventArgs>? PrimaryMessageReceived;

    public event EventHandler<PrimaryMessageReceivedEventArgs>? PrimaryMessageHandled;

    /// <summary>
    /// Active: connects to IP:Port (T6 bounds the wait), then sends Select.req.
    /// Passive: listens on IP:Port and serves one session at a time, answering Select.req.
    /// Returns without waiting for SELECTED; see <see cref="WaitForConnected"/>.
    /// </summary>
    public void Connect()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        // Only the caller that swaps 0 to 1 starts the loop; later Connect calls see 1 and skip
        // it.
        if (Interlocked.Exchange(ref _dispatchStarted, 1) == 0)
        {
            _ = Task.Run(DispatchLoopAsync);
        }

        // IPAddress.Parse accepts only a literal address, so a host name throws FormatException
        // here before any socket is created.
        IPAddress address = IPAddress.Parse(_settings.IpAddress);
        if (_settings.Mode == HsmsConnectionMode.Passive)
        {
            _listener = new TcpListener(address, _settings.Port);
            _listener.Start();
            _ = Task.Run(AcceptLoopAsync);
            return;
        }

        var client = new TcpClient { NoDelay = true };
        try
        {
            // Blocks the calling thread for up to T6Control; a refused connection surfaces from
            // Wait as an AggregateException wrapping the SocketException.
            if (!client.ConnectAsync(address, _settings.Port).Wait(_settings.T6Control))
            {
                throw new TimeoutException($"T6: no TCP connection to {address}:{_settings.Port} within {_settings.T6Control.TotalMilliseconds} ms.");
            }
        }
        catch (AggregateException ex) when (ex.InnerException is SocketException se)
        {
            client.Dispose();
            throw new IOException($"Cannot connect to {address}:{_settings.Port}: {se.Message}", se);
        }
        catch
        {
            // Also catches the T6 TimeoutException thrown above, so the half-open client is
            // disposed on every failure path before the exception propagates.
            client.Dispose();
            throw;
        }

        // The read loop starts before Select.req goes out, so a fast Select.rsp is read and sets
        // SELECTED.
        _ = Attach(client);
        Write(HsmsFrame.BuildSelectReq(_settings.DeviceId, NextSystemBytes()));
    }

    /// <summary>Blocks until the session is SELECTED; <see cref="TimeoutException"/> otherwise.</summary>
    public void WaitForConnected(TimeSpan timeout)
    {
        if (!_selected.Wait(timeout))
        {
            throw new TimeoutException($"HSMS connection '{ConnectionName}' was not selected within {timeout.TotalMilliseconds} ms.");
        }
    }

    /// <summary>Sends Separate.req, closes the link and fails every pending wait.</summary>
    public void Disconnect()
    {
        if (_disposed)
        {
            return;
        }
        // Separate.req is sent only while SELECTED; a failed write is logged and teardown
        // continues.
        if (_selected.IsSet)
        {
            try
            {
                Write(HsmsFrame.BuildControl(_settings.DeviceId, HsmsSType.SeparateReq, 0, 0, NextSystemBytes()));
            }
            catch (Exception ex) when (ex is IOException or InvalidOperationException or ObjectDisposedException)
            {
                _logger?.LogDebug(ex, "Separate.req not sent on {ConnectionName}", ConnectionName);
            }
        }
        // Cancelling first stops the accept and read loops; completing the inbox last lets the
        // dispatch loop drain queued messages and then end.
        _cts.Cancel();
        _listener?.Stop();
        CloseSession();
        _inbox.Writer.TryComplete();
    }

    /// <summary>Sends a data message: session id = DeviceId, W-bit = ExpectsReply, system bytes = TransactionId.</summary>
    public void SendMessage(SecsMessage message)
    {
        // Only primaries (odd function) get fresh system bytes; a reply keeps the TransactionId it
        // was given, so it echoes its primary's value.
        if (message.TransactionId == 0 && message.Function % 2 == 1)
        {
            message.TransactionId = (int)NextSystemBytes();
        }

        // Stream and function are cut to one byte each; a null body encodes to zero bytes, giving
        // a header-only message.
        byte[] frame = HsmsFrame.BuildData(_settings.DeviceId, (byte)message.Stream, (byte)message.Function,
            message.ExpectsReply, (uint)message.TransactionId, SecsItemCodec.Encode(message.Body));
        Write(frame);
    }

    /// <summary>
    /// Blocks the calling thread until the reply, a T3 timeout or a disconnect.
    /// </summary>
    public SecsMessage? SendMessageAndWaitForReply(SecsMessage message)
        => SendMessageAndWaitForReplyAsync(message, CancellationToken.None).GetAwaiter().GetResult();

    /// <summary>
    /// Sends a primary and waits for the reply with the same system bytes: <see cref="TimeoutException"/>
    /// after T3, <see cref="OperationCanceledException"/> on cancellation.
    /// </summary>
    public async Task<SecsMessage?> SendMessageAndWaitForReplyAsync(SecsMessage message, CancellationToken cancellationToken = default)
    {
        // Unlike SendMessage, a zero id is replaced here whatever the function, since the waiter
        // needs a key.
        if (message.TransactionId == 0)
        {
            message.TransactionId = (int)NextSystemBytes();
        }
        uint systemBytes = (uint)message.TransactionId;
        // RunContinuationsAsynchronously keeps the awaiting caller's continuation off the read
        // loop thread that calls TrySetResult.
        var waiter = new TaskCompletionSource<SecsMessage?>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Registered before sending, so a reply that arrives before the write returns still finds
        // its waiter.
        _pending[systemBytes] = waiter;
        try
        {
            SendMessage(message);
            // A disconnect fails the waiter with IOException, which passes through unchanged, as
            // does cancellation.
            return await waiter.Task.WaitAsync(_settings.T3Reply, cancellationToken).ConfigureAwait(false);
        }
        catch (TimeoutException)
        {
            throw new TimeoutException($"T3: no reply to S{message.Stream}F{message.Function} on '{ConnectionName}' within {_settings.T3Reply.TotalMilliseconds} ms.");
        }
        finally
        {
            // A no-op when Handle or CloseSession has already removed the entry.
            _pending.TryRemove(systemBytes, out _);
        }
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }
        // Disconnect runs before _disposed is set because Write refuses to send once _disposed is
        // true, and Separate.req would be lost.
        Disconnect();
        _disposed = true;
        _cts.Dispose();
    }

    private uint NextSystemBytes() => (uint)Interlocked.Increment(ref _nextSystemBytes);

    private void Write(byte[] frame)
    {
        // Throws InvalidOperationException when no socket is attached, for example before Connect
        // or after CloseSession.
        ObjectDisposedException.ThrowIf(_disposed, this);
        lock (_writeLock)
        {
            NetworkStream stream = _stream
                ?? throw new InvalidOperationException($"HSMS connection '{ConnectionName}' is not connected.");
            stream.Write(frame);
        }
    }

    /// <summary>
    /// Replaces the current socket without closing the previous one; that socket's read loop finds
    /// it is no longer current and disposes it. The returned task is the new read loop.
    /// </summary>
    private Task Attach(TcpClient client)
    {
        lock (_writeLock)
        {
            _client = client;
            _stream = client.GetStream();
        }
        return Task.Run(() => ReadLoopAsync(client));
    }

    private async Task AcceptLoopAsync()
    {
        while (!_cts.IsCancellationRequested)
        {
            TcpClient client;
            try
            {
                client = await _listener!.AcceptTcpClientAsync(_cts.Token).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is OperationCanceledException or SocketException or ObjectDisposedException)
            {
                return;
            }
            client.NoDelay = true;
            // Awaiting the read loop means the next connection is accepted only after the current
            // session ends, so Passive mode serves one session at a time.
            await Attach(client).ConfigureAwait(false);
        }
    }

    private async Task ReadLoopAsync(TcpClient client)
    {
        NetworkStream stream = client.GetStream();
        try
        {
            while (!_cts.IsCancellationRequested)
            {
                // A null frame means the peer closed the stream, which ends the loop the same way
                // Separate.req does.
                byte[]? frame = await HsmsStreamReader.ReadFrameAsync(stream, _cts.Token).ConfigureAwait(false);
                if (frame == null)
                {
                    break;
                }
                if (!Handle(frame))
                {
                    break;
                }
            }
        }
        catch (Exception ex) when (ex is IOException or ObjectDisposedException or InvalidDataException or InvalidOperationException or OperationCanceledException)
        {
            _logger?.LogDebug(ex, "HSMS read loop ended on {ConnectionName}", ConnectionName);
        }
        finally
        {
            // Only the socket that is still current tears down shared state; a replaced socket is
            // just disposed, so it cannot clear a newer session.
            if (ReferenceEquals(_client, client))
            {
                CloseSession();
            }
            else
            {
                client.Dispose();
            }
        }
    }

    /// <summary>Handles one frame; false ends the session (Separate.req).</summary>
    private bool Handle(byte[] frame)
    {
        HsmsHeader header = HsmsHeader.Parse(frame);
        switch (header.SType)
        {
            case HsmsSType.DataMessage:
                // The data body follows the 4-byte length prefix and 10-byte header, 14 bytes in
                // all.
                byte[] body = frame.AsSpan(14).ToArray();
                var message = new SecsMessage(header.Stream, header.Function, SecsItemCodec.Decode(body),
                    header.WBit, (int)header.SystemBytes);
                // Matching uses system bytes alone, so any data message with a pending request's
                // system bytes completes that request, whatever its stream and function.
                if (_pending.TryRemove(header.SystemBytes, out var waiter))
                {
                    waiter.TrySetResult(message);
                }
                else
                {
                    _inbox.Writer.TryWrite(MessageTypeMap.Promote(message));
                }
                return true;
            case HsmsSType.SelectReq:
                // Every Select.req is accepted and answered before SELECTED is set.
                Write(HsmsFrame.BuildSelectRsp(header.SessionId, header.SystemBytes));
                _selected.Set();
                return true;
            case HsmsSType.SelectRsp:
                // Status 0 accepts the select; any other value leaves the session unselected, and
                // a waiter on WaitForConnected then times out.
                if (header.Byte3 == 0)
                {
                    _selected.Set();
                }
                else
                {
                    _logger?.LogWarning("Select refused on {ConnectionName} with status {Status}", ConnectionName, header.Byte3);
                }
                return true;
            case HsmsSType.DeselectReq:
                Write(HsmsFrame.BuildDeselectRsp(header.SessionId, header.SystemBytes));
                _selected.Reset();
                return true;
            case HsmsSType.LinktestReq:
                Write(HsmsFrame.BuildLinktestRsp(header.SessionId, header.SystemBytes));
                return true;
            case HsmsSType.SeparateReq:
                // False breaks the read loop, and its finally block closes the session.
                return false;
            case HsmsSType.DeselectRsp:
            case HsmsSType.LinktestRsp:
            case HsmsSType.RejectReq:
                // These arrive only as answers or notices, so they change no state and get no
                // reply.
                return true;
            default:
                // Reject.req: byte 2 = the rejected SType, byte 3 = reason 1 (SType not supported)
                Write(HsmsFrame.BuildControl(header.SessionId, HsmsSType.RejectReq, (byte)header.SType, 1, header.SystemBytes));
                return true;
        }
    }

    /// <summary>
    /// The socket is detached under the lock and disposed outside it, so a writer waiting on the
    /// lock then sees a null stream and fails with InvalidOperationException.
    /// </summary>
    private void CloseSession()
    {
        TcpClient? client;
        lock (_writeLock)
        {
            client = _client;
            _client = null;
            _stream = null;
        }
        _selected.Reset();
        client?.Dispose();
        // Each waiter is removed before it is failed, so a sender's own TryRemove in its finally
        // block finds nothing; waiters fail with IOException.
        foreach (uint key in _pending.Keys)
        {
            if (_pending.TryRemove(key, out var waiter))
            {
                waiter.TrySetException(new IOException($"HSMS connection '{ConnectionName}' disconnected."));
            }
        }
    }

    private async Task DispatchLoopAsync()
    {
        // A single consumer, so handlers run one message at a time in arrival order; the loop ends
        // when Disconnect completes the inbox and it is empty.
        await foreach (SecsMessage message in _inbox.Reader.ReadAllAsync().ConfigureAwait(false))
        {
            var args = new PrimaryMessageReceivedEventArgs(message);
            try
            {
                PrimaryMessageReceived?.Invoke(this, args);
                // Runs after every PrimaryMessageReceived handler returns; if one throws, this is
                // skipped for that message, the error is logged and the loop goes on.
                PrimaryMessageHandled?.Invoke(this, args);
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Primary message handler failed on {ConnectionName} for S{Stream}F{Function}",
                    ConnectionName, message.Stream, message.Function);
            }
        }
    }
}

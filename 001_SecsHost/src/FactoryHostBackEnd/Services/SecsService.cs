/*
 * Keeps a registry of live HSMS host connections keyed by connection name and sends SECS messages
 * over them. Connect opens a session, waits until it is SELECTED, attaches the per-connection
 * handler and a relay that re-raises every primary message through PrimaryMessageReceived, and
 * then registers the entry. Disconnect, replacement and reconnection first remove the entry from
 * the registry and then tear it down while holding its LifecycleGate. Every send path takes that
 * same gate, so a send and a teardown on one connection never overlap, while different connections
 * run independently. Stored messages are loaded by id through a scoped ISecsMessageService and
 * converted recursively into SecsValue trees; the two async send methods report failures in a
 * SecsMessageResult instead of throwing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FactoryHostBackEnd.Helpers;
using FactoryHostBackEnd.Interfaces;
using FactoryHostBackEnd.Messaging;
using FactoryHostBackEnd.Models;
using GarnoNex.Secs;
using GarnoNex.Secs.Hsms;
using GarnoNex.Secs.Messages;
using GarnoNex.Secs.Values;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace FactoryHostBackEnd.Services
{
    public class SecsService : ISecService, IDisposable
    {
        #region Fields and Properties

        private readonly ILogger<SecsService> _logger;
        /// <summary>
        /// Used three ways: to create a scope for each stored-message send, to resolve the traffic
        /// bus from the root provider, and as a dependency handed to each ConnectionHandler.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        // Registry of live HSMS host connections. Guarded by _registryLock.
        private readonly object _registryLock = new object();
        /// <summary>
        /// Keys compare ordinally, so lookups match the connection name exactly, case included;
        /// only RemoveRegisteredConnection falls back to a case-insensitive match.
        /// </summary>
        private readonly Dictionary<string, RegisteredConnection> _registry =
            new Dictionary<string, RegisteredConnection>(StringComparer.Ordinal);

        // One registry entry per connection. LifecycleGate serializes send + disconnect
        // (and connect) across concurrent callers.
        private sealed class RegisteredConnection : IDisposable
        {
            public RegisteredConnection(
                HsmsHostConnection connection,
                ConnectionHandler handler,
                SECSConnectionParameter parameter)
            {
                Connection = connection;
                Handler = handler;
                Parameter = parameter;
            }

            public HsmsHostConnection Connection { get; }
            public ConnectionHandler Handler { get; }
            public SECSConnectionParameter Parameter { get; }
            /// <summary>
            /// An initial and maximum count of 1 makes this a mutex: one caller holds it while the
            /// others wait.
            /// </summary>
            public SemaphoreSlim LifecycleGate { get; } = new SemaphoreSlim(1, 1);
            /// <summary>
            /// The relay lambda is kept here so DetachHandlers can unsubscribe the same delegate
            /// instance. A newly built lambda would not match the subscribed one.
            /// </summary>
            public EventHandler<PrimaryMessageReceivedEventArgs>? PrimaryRelay { get; set; }

            /// <summary>
            /// Disposes only the gate. The HSMS connection is disposed by
            /// TearDownConnectionUnderGate, and every caller disposes the entry only after
            /// releasing the gate.
            /// </summary>
            public void Dispose() => LifecycleGate.Dispose();
        }

        /// <summary>
        /// Static, so all SecsService instances and all connections share one transaction id
        /// sequence.
        /// </summary>
        private static int _transactionId = 1;
        private static readonly object _transactionLock = new object();
        private bool _disposed = false;

        // Raised for every primary message received on any connection,
        // so the UI can surface messages nobody is waiting for (e.g. S6F11).
        public event EventHandler<SecsPrimaryMessageEventArgs>? PrimaryMessageReceived;

        #endregion

        #region Constructor

        public SecsService(ILogger<SecsService> logger, IServiceProvider serviceProvider)
        {
            _logger = logger;
            _serviceProvider = serviceProvider;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// The counter is incremented before it is read, under the lock. Because the field starts
        /// at 1, the first id returned is 2, then 3, and so on, and no two callers get the same id.
        /// </summary>
        private static int GetNextTransactionId()
        {
            lock (_transactionLock)
            {
                _transactionId++;
                if (_transactionId > int.MaxValue)
                {
                    _transactionId = 1; // Reset if we reach maximum value
                }
                return _transactionId;
            }
        }

        /// <summary>
        /// Case-insensitive substring test on the exception message; for example "Socket closed by
        /// peer" matches on "socket". Callers use it only to add a warning log, so it never changes
        /// the result returned.
        /// </summary>
        private static bool IsConnectionError(Exception ex)
        {
            return ex.Message.Contains("disconnected", StringComparison.OrdinalIgnoreCase) ||
                   ex.Message.Contains("connection", StringComparison.OrdinalIgnoreCase) ||
                   ex.Message.Contains("network", StringComparison.OrdinalIgnoreCase) ||
                   ex.Message.Contains("not connected", StringComparison.OrdinalIgnoreCase) ||
                   ex.Message.Contains("socket", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Produces display text for a reply body. It first reads a public Body property by
        /// reflection and uses that value's ToString. If that gives nothing useful, it falls back
        /// to slicing the whole message's ToString. Any failure is logged at debug level and gives
        /// an empty string.
        /// </summary>
        private string ExtractResponseBodyContent(SecsMessage message)
        {
            try
            {
                // Try to get the Body property directly first
                var bodyProperty = message.GetType().GetProperty("Body");
                if (bodyProperty != null)
                {
                    var bodyValue = bodyProperty.GetValue(message);
                    if (bodyValue != null)
                    {
                        string bodyText = bodyValue.ToString() ?? string.Empty;
                        // Three cases are rejected: empty text, an empty list rendered as "<LIST
                        // />", and the plain type name, which is what object.ToString returns when
                        // the body type has no override of its own.
                        if (!string.IsNullOrEmpty(bodyText) && bodyText != "<LIST />" && bodyText != bodyValue.GetType().ToString())
                        {
                            return bodyText;
                        }
                    }
                }

                // Fallback: Extract from the full message ToString
                string fullMessage = message.ToString() ?? string.Empty;
                if (fullMessage.Contains("<") && fullMessage.Contains(">"))
                {
                    int start = fullMessage.IndexOf('<');
                    int end = fullMessage.LastIndexOf('>');
                    if (start >= 0 && end > start)
                    {
                        // Takes everything from the first '<' to the last '>'. For example "hdr <A
                        // abc> tail" gives "<A abc>". Results of 3 characters or fewer, or equal
                        // to "<LIST />", fall through to the empty string.
                        string content = fullMessage.Substring(start, end - start + 1);
                        if (content != "<LIST />" && content.Length > 3)
                        {
                            return content;
                        }
                    }
                }

                return string.Empty;
            }
            catch (Exception ex)
            {
                _logger.LogDebug("Error extracting response body content: {Error}", ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Reports false for a null connection and also when reading IsSelected throws, so callers
        /// never see that exception.
        /// </summary>
        private bool IsConnectionActive(HsmsHostConnection connection)
        {
            try
            {
                // Check if connection exists and is selected
                return connection != null && connection.IsSelected;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Matches the name exactly. It returns null when the name is absent and never falls back
        /// to a case-insensitive match.
        /// </summary>
        private RegisteredConnection? TryGetRegisteredConnection(string connectionName)
        {
            lock (_registryLock)
            {
                return _registry.TryGetValue(connectionName, out var entry) ? entry : null;
            }
        }

        /// <summary>
        /// Overwrites any entry already stored under the same name without tearing it down, so
        /// Connect removes and tears down the old entry before calling this.
        /// </summary>
        private void AddRegisteredConnection(RegisteredConnection entry)
        {
            lock (_registryLock)
            {
                _registry[entry.Parameter.ConnectionName] = entry;
            }
        }

        /// <summary>
        /// Tries an exact match first, then a case-insensitive one: if the registry holds "Tool1",
        /// a request for "TOOL1" removes "Tool1". If several keys differ only in case, the first
        /// key found in enumeration order is removed.
        /// </summary>
        private RegisteredConnection? RemoveRegisteredConnection(string connectionName)
        {
            lock (_registryLock)
            {
                if (_registry.TryGetValue(connectionName, out var entry))
                {
                    _registry.Remove(connectionName);
                    return entry;
                }

                // Fall back to case-insensitive match so callers don't need exact casing
                var matchingKey = _registry.Keys.FirstOrDefault(k =>
                    string.Equals(k, connectionName, StringComparison.OrdinalIgnoreCase));
                if (matchingKey != null && _registry.TryGetValue(matchingKey, out entry))
                {
                    _registry.Remove(matchingKey);
                    return entry;
                }

                return null;
            }
        }

        /// <summary>
        /// Builds the list inside the lock, so the caller gets a snapshot that later registry
        /// changes do not affect.
        /// </summary>
        private List<string> GetSelectedConnectionNames()
        {
            lock (_registryLock)
            {
                return _registry.Values
                    .Where(e => e.Connection.IsSelected)
                    .Select(e => e.Parameter.ConnectionName)
                    .ToList();
            }
        }

        /// <summary>
        /// Returns a SELECTED registry entry, replacing the HSMS session when the stored
        /// one is stale.
        /// </summary>
        private async Task<RegisteredConnection?> EnsureActiveConnectionAsync(string connectionName)
        {
            // Returns null when the name is not registered (exact match), so no new session is
            // ever created for an unknown name.
            var entry = TryGetRegisteredConnection(connectionName);
            if (entry == null)
                return null;

            if (entry.Connection.IsSelected)
                return entry;

            _logger.LogWarning(
                "Connection {ConnectionName} is present but not SELECTED. Replacing HSMS session...",
                connectionName);

            // A registered but unselected entry is swapped for a new session with the same
            // parameters. A null result means the reconnect failed.
            return await ReconnectRegisteredConnectionAsync(entry).ConfigureAwait(false);
        }

        /// <summary>
        /// Replaces a stale registry entry with a fresh HSMS session (same settings).
        /// </summary>
        private async Task<RegisteredConnection?> ReconnectRegisteredConnectionAsync(
            RegisteredConnection staleEntry)
        {
            var parameter = staleEntry.Parameter;

            // The entry is removed before waiting on its gate, so concurrent lookups stop finding
            // the stale entry while it is being torn down.
            RemoveRegisteredConnection(parameter.ConnectionName);

            // Serialize teardown so an in-flight SendMessage on the stale entry can
            // finish or fail before we dispose the socket.
            await staleEntry.LifecycleGate.WaitAsync().ConfigureAwait(false);
            try
            {
                TearDownConnectionUnderGate(staleEntry, "Error during disconnect while replacing {ConnectionName}");
            }
            finally
            {
                staleEntry.LifecycleGate.Release();
                // The semaphore is disposed only after Release, so the caller that held the gate
                // never touches a disposed object.
                staleEntry.Dispose();
            }

            try
            {
                // Connect registers the new entry itself. It reports failure by throwing, which is
                // caught below and turned into a null result.
                if (!Connect(parameter))
                    return null;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "Reconnect failed for {ConnectionName}", parameter.ConnectionName);
                return null;
            }

            // The registry is read again because Connect returns only a bool; the result is
            // whatever is now registered under that name.
            return TryGetRegisteredConnection(parameter.ConnectionName);
        }

        /// <summary>
        /// Detaches handlers, disconnects, and disposes. Caller must hold
        /// entry.LifecycleGate so this cannot interleave with an in-flight
        /// send on the same connection.
        /// </summary>
        private void TearDownConnectionUnderGate(
            RegisteredConnection entry,
            string disconnectWarningTemplate)
        {
            // Handlers come off before the socket closes, so the dying connection cannot deliver
            // events to the handler or the relay.
            DetachHandlers(entry);
            try
            {
                entry.Connection.Disconnect();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex,
                    disconnectWarningTemplate, entry.Parameter.ConnectionName);
            }
            // Dispose runs even when Disconnect failed, because that failure is caught and only
            // logged.
            entry.Connection.Dispose();
        }

        private void DetachHandlers(RegisteredConnection entry)
        {
            entry.Connection.PrimaryMessageHandled -= entry.Handler.PrimaryMessageHandled;
            entry.Connection.PrimaryMessageReceived -= entry.Handler.PrimaryMessageReceived;
            if (entry.PrimaryRelay != null)
            {
                entry.Connection.PrimaryMessageReceived -= entry.PrimaryRelay;
            }
            // The reference is cleared so a second detach on the same entry does not try to remove
            // the relay again.
            entry.PrimaryRelay = null;
        }

        private void AttachHandlers(RegisteredConnection entry)
        {
            // Handler attachment order determines delivery order: the connection
            // handler is attached before the relay.
            entry.Connection.PrimaryMessageHandled += entry.Handler.PrimaryMessageHandled;
            entry.Connection.PrimaryMessageReceived += entry.Handler.PrimaryMessageReceived;

            var connectionName = entry.Parameter.ConnectionName;
            // Each connection gets its own relay, which captures that connection's name and stamps
            // each event with the UTC time at which it is relayed.
            EventHandler<PrimaryMessageReceivedEventArgs> relay = (_, e) =>
            {
                try
                {
                    PrimaryMessageReceived?.Invoke(this,
                        new SecsPrimaryMessageEventArgs(connectionName, e.Message, DateTime.UtcNow));
                }
                catch (Exception ex)
                {
                    // Exceptions thrown by subscribers are logged here and do not propagate into
                    // the connection that raised the event.
                    _logger.LogError(ex,
                        "PrimaryMessageReceived relay subscriber threw for {ConnectionName}", connectionName);
                }
            };
            entry.PrimaryRelay = relay;
            entry.Connection.PrimaryMessageReceived += relay;
        }

        #endregion

        #region Public Methods - Connection

        public bool Connect(SECSConnectionParameter parameter)
        {
            // Any session already stored under this name, including one matched
            // case-insensitively, is torn down first. The blocking Wait lets an in-flight send on
            // it finish first.
            var existing = RemoveRegisteredConnection(parameter.ConnectionName);
            if (existing != null)
            {
                _logger.LogWarning("Connection {ConnectionName} already exists. Replacing existing HSMS session.",
                    parameter.ConnectionName);
                // Same lifecycle-gate-serialized teardown as the disconnect path.
                existing.LifecycleGate.Wait();
                try
                {
                    TearDownConnectionUnderGate(existing, "Error disconnecting stale connection {ConnectionName}");
                }
                finally
                {
                    existing.LifecycleGate.Release();
                    existing.Dispose();
                }
            }

            // Only a case-insensitive "Passive" selects passive mode. "passive" becomes "Passive",
            // while "active", an empty string, null or any other text becomes "Active".
            var mode = string.Equals(parameter.Mode, "Passive", StringComparison.OrdinalIgnoreCase)
                ? "Passive" : "Active";

            // The settings string is built from the parameter's device id, mode, address and port,
            // followed by fixed trailing values that no parameter changes.
            var settings = ConnectionSettings.CreateFromString(
                $"HSMS,{parameter.DeviceId},{mode},{parameter.IPAddress},{parameter.Port},45000,10000,5000,10000,5000,3");

            try
            {
                var connection = new HsmsHostConnection(parameter.ConnectionName, settings, null);

                _logger.LogInformation("Attempting to connect to {ConnectionName} at {IPAddress}:{Port} with DeviceId {DeviceId} mode {Mode}",
                    parameter.ConnectionName, parameter.IPAddress, parameter.Port, parameter.DeviceId, mode);

                // Connect starts the session, and WaitForConnected then blocks for up to 10
                // seconds waiting for SELECTED.
                connection.Connect();

                // Wait until the HSMS session is actually SELECTED before handing control
                // back to the UI or sending any messages.
                try
                {
                    connection.WaitForConnected(TimeSpan.FromSeconds(10));
                    _logger.LogInformation("Connection established for {ConnectionName}", parameter.ConnectionName);
                }
                catch (TimeoutException)
                {
                    _logger.LogError("HSMS Select handshake timed out for {ConnectionName} at {IPAddress}:{Port}",
                        parameter.ConnectionName, parameter.IPAddress, parameter.Port);
                    // The half-open connection is disposed before the rethrow, and nothing is
                    // registered. The outer catch logs the error again and rethrows it to the
                    // caller.
                    connection.Dispose();
                    throw new TimeoutException(
                        $"Reached {parameter.IPAddress}:{parameter.Port} but the HSMS Select handshake did not complete. " +
                        $"Confirm the endpoint is an HSMS-SS passive (listening) entity, it is not already bound to another host, " +
                        $"and the Device/Session ID ({parameter.DeviceId}) is correct.");
                }

                // The handler is created per connection and named after it, so each registered
                // connection has its own handler instance.
                var handler = new ConnectionHandler(parameter.ConnectionName, _serviceProvider);
                var entry = new RegisteredConnection(connection, handler, parameter);
                // Handlers are attached before the entry is added, so every entry in the registry
                // already has its handler and relay wired.
                AttachHandlers(entry);
                AddRegisteredConnection(entry);

                _logger.LogInformation("Successfully connected to {ConnectionName}", parameter.ConnectionName);
                // This path only ever returns true; every failure reaches the caller as an
                // exception.
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to connect to {ConnectionName}: {ErrorMessage}", parameter.ConnectionName, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Loads the stored message by id, converts it to a SECS body, and sends it under the
        /// connection's gate, waiting for a reply when the stored message expects one. Every
        /// failure is returned in the result instead of thrown, and ResponseTime is measured from
        /// the start of the call.
        /// </summary>
        public async Task<SecsMessageResult> SendMessageAsync(string connectionName, int messageId, CancellationToken cancellationToken = default)
        {
            var startTime = DateTime.UtcNow;
            var result = new SecsMessageResult();

            try
            {
                if (string.IsNullOrWhiteSpace(connectionName))
                {
                    _logger.LogError("Connection name is required to send SECS messages");
                    result.Success = false;
                    result.ErrorMessage = "Connection name is required to send SECS messages";
                    return result;
                }

                // May replace an unselected session before sending. Null covers both an unknown
                // name and a reconnect that failed.
                var entry = await EnsureActiveConnectionAsync(connectionName).ConfigureAwait(false);
                if (entry == null)
                {
                    _logger.LogError("Cannot find SECS connection: {ConnectionName}", connectionName);
                    result.Success = false;
                    result.ErrorMessage = $"Cannot find SECS connection: {connectionName}";
                    return result;
                }

                // Create scope to get scoped ISecsMessageService
                using var scope = _serviceProvider.CreateScope();
                var secsMessageService = scope.ServiceProvider.GetRequiredService<ISecsMessageService>();

                // Any ArgumentException from this point on is reported by the outer catch as
                // "Message not found".
                var message = await secsMessageService.GetSecsMessageByIdAsync(messageId);
                _logger.LogInformation("Retrieved message {MessageId}: {MessageName} for sending. Stream: S{Stream}F{Function}",
                    messageId, message.Name, message.StreamNumber, message.FunctionNumber);

                var body = FormatSecsMessageBody(message);
                _logger.LogInformation("Formatted message body for S{Stream}F{Function}: {Body}",
                    message.StreamNumber, message.FunctionNumber, body.ToString());

                // Log raw message structure
                if (message.Value != null)
                {
                    _logger.LogDebug("Message has {Count} top-level values", message.Value.Count);
                    foreach (var val in message.Value)
                    {
                        _logger.LogDebug("  Value: Label={Label}, DataType={DataType}, HasListValue={HasList}, ListCount={Count}",
                            val.Label, val.DataType, val.ListValue != null, val.ListValue?.Count ?? 0);
                    }
                }

                // The transaction id comes from the shared static counter. Loading and formatting
                // happen before the gate is taken, so they do not block other callers on this
                // connection.
                var secsMessage = new SecsMessage(message.StreamNumber, message.FunctionNumber, body, message.ExpectsReply, GetNextTransactionId());

                _logger.LogInformation("Sending SECS message S{Stream}F{Function} to {ConnectionName} (ExpectsReply: {ExpectsReply})",
                    message.StreamNumber, message.FunctionNumber, connectionName, message.ExpectsReply);

                SecsMessage? response = null;

                await entry.LifecycleGate.WaitAsync().ConfigureAwait(false);
                try
                {
                    var connection = entry.Connection;
                    try
                    {
                        _logger.LogInformation("DEBUG: About to send SignalR notification for OUTGOING message");

                        if (message.ExpectsReply)
                        {
                            _logger.LogDebug("Waiting for reply from {ConnectionName}...", connectionName);
                            // The cancellation token goes to the reply wait, so cancelling ends
                            // the wait with OperationCanceledException.
                            response = await connection.SendMessageAndWaitForReplyAsync(secsMessage, cancellationToken).ConfigureAwait(false);
                            _logger.LogInformation("Received reply from {ConnectionName}: {Response}", connectionName, response?.ToString());
                        }
                        else
                        {
                            // Check cancellation before sending since send isn't cancellable at the SDK level
                            cancellationToken.ThrowIfCancellationRequested();

                            _logger.LogDebug("Sending message without expecting reply to {ConnectionName}", connectionName);
                            // Here the token only stops Task.Run from starting the work; once
                            // SendMessage is running, cancelling does not interrupt it.
                            await Task.Run(() => connection.SendMessage(secsMessage), cancellationToken).ConfigureAwait(false);
                            _logger.LogInformation("Message sent successfully to {ConnectionName} (no reply expected)", connectionName);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        _logger.LogInformation("Send aborted for message {MessageId} on {ConnectionName}",
                            messageId, connectionName);
                        result.Success = false;
                        result.ErrorMessage = "Send aborted";
                        result.ResponseTime = DateTime.UtcNow - startTime;
                        return result;
                    }
                    catch (TimeoutException timeoutEx)
                    {
                        // A reply timeout leaves the entry registered and the session open, so
                        // later sends can use the same connection.
                        _logger.LogWarning(timeoutEx, "Timeout waiting for reply to message {MessageId} on {ConnectionName}. Connection will remain active.",
                            messageId, connectionName);
                        result.Success = false;
                        result.ErrorMessage = "Device response timeout";
                        result.ResponseTime = DateTime.UtcNow - startTime;
                        return result;
                    }
                    catch (Exception sendEx)
                    {
                        _logger.LogError(sendEx, "Error sending message {MessageId} to {ConnectionName}: {ErrorMessage}",
                            messageId, connectionName, sendEx.Message);

                        // Check if it's a connection-related error
                        if (IsConnectionError(sendEx))
                        {
                            _logger.LogWarning("Connection error detected for {ConnectionName}. Will attempt to maintain connection.", connectionName);
                        }

                        result.Success = false;
                        result.ErrorMessage = $"Error sending message: {sendEx.Message}";
                        result.ResponseTime = DateTime.UtcNow - startTime;
                        return result;
                    }

                    // The end time is taken before display formatting, so ResponseTime covers only
                    // loading, conversion and the send itself.
                    var endTime = DateTime.UtcNow;
                    result.Success = true;

                    // Format sent message using body content
                    try
                    {
                        result.SentContent = SecsMessageDisplayFormatter.FormatSecsValue(body);
                    }
                    catch (Exception formatEx)
                    {
                        _logger.LogWarning(formatEx, "Could not format sent content for S{Stream}F{Function}", message.StreamNumber, message.FunctionNumber);
                        // If the formatter throws, the raw ToString of the body is stored instead,
                        // so SentContent is still filled.
                        result.SentContent = body.ToString();
                    }

                    result.TransactionId = secsMessage.TransactionId;

                    if (response != null)
                    {
                        // Extract only the body content from the response for cleaner display
                        string responseBodyContent = ExtractResponseBodyContent(response);
                        // The reply is shown as its stream and function followed by the normalized
                        // body in parentheses, for example "S1F2 (...)".
                        result.Response = $"S{response.Stream}F{response.Function} ({SecsMessageDisplayFormatter.NormalizeAngleBracketContent(responseBodyContent)})";
                    }
                    else
                    {
                        // A null reply counts as success. The text tells a reply-expecting message
                        // that got nothing apart from a send where no reply was expected.
                        result.Response = message.ExpectsReply ? "No response received" : "Message sent successfully";
                    }

                    result.ResponseTime = endTime - startTime;

                    // Only the first 100 characters of the response are logged.
                    _logger.LogInformation("SECS message operation completed for {ConnectionName}. Response: {Response}, ResponseTime: {ResponseTime}ms",
                        connectionName, result.Response?.Substring(0, Math.Min(100, result.Response.Length)), result.ResponseTime?.TotalMilliseconds);
                }
                finally
                {
                    entry.LifecycleGate.Release();
                }

                return result;
            }
            catch (ArgumentException argEx)
            {
                // Every ArgumentException that reaches this catch is reported as a missing message
                // id, whatever threw it.
                _logger.LogError(argEx, "Message not found: {MessageId}", messageId);
                result.Success = false;
                result.ErrorMessage = $"Message not found: {messageId}";
                result.ResponseTime = DateTime.UtcNow - startTime;
                return result;
            }
            catch (TimeoutException timeoutEx)
            {
                // Handles timeouts raised outside the gated send, which has its own timeout
                // handler.
                _logger.LogError(timeoutEx, "Timeout while sending message {MessageId} to {ConnectionName}",
                    messageId, connectionName);
                result.Success = false;
                result.ErrorMessage = $"Timeout while sending message to {connectionName}";
                result.ResponseTime = DateTime.UtcNow - startTime;
                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error sending message {MessageId} to {ConnectionName}", messageId, connectionName);
                result.Success = false;
                result.ErrorMessage = ex.Message;
                result.ResponseTime = DateTime.UtcNow - startTime;
                return result;
            }
        }

        /// <summary>
        /// Zero values give an empty list. One value is returned as converted, without a wrapper.
        /// Several values are wrapped in one list; for example an ASCII value and a U4 value become
        /// a list of two.
        /// </summary>
        private SecsValue FormatSecsMessageBody(SECSMessage message)
        {
            if (message.Value == null || message.Value.Count == 0)
            {
                return new LValue(new List<SecsValue>());
            }

            // A single root value is returned as converted.
            if (message.Value.Count == 1)
            {
                return ConvertToSecsValue(message.Value[0]);
            }

            // Multiple top-level items presented as a list
            var list = new List<SecsValue>();
            foreach (var body in message.Value)
            {
                list.Add(ConvertToSecsValue(body));
            }
            return new LValue(list);
        }

        /// <summary>
        /// Maps one body node to a SecsValue and recurses through lists, so the result has the same
        /// nesting depth as the stored body.
        /// </summary>
        private SecsValue ConvertToSecsValue(SECSMessageBody body)
        {
            switch (body.DataType)
            {
                case SecsValueType.ASCII:
                    // A null string becomes an empty ASCII item, not an error.
                    return new AValue(body.StringValue ?? string.Empty);

                case SecsValueType.BOOLEAN:
                case SecsValueType.INT1:
                case SecsValueType.INT2:
                case SecsValueType.INT4:
                case SecsValueType.INT8:
                case SecsValueType.UINT1:
                case SecsValueType.UINT2:
                case SecsValueType.UINT4:
                case SecsValueType.UINT8:
                case SecsValueType.FLOAT4:
                case SecsValueType.FLOAT8:
                    // Typed scalar bodies
                    return SecsScalarValueHelper.ConvertBodyScalarToSecsValue(body);

                // Binary picks its first usable source: the byte array, then the integer, then a
                // single zero byte.
                case SecsValueType.Binary:
                    if (body.BinaryValue != null && body.BinaryValue.Length > 0)
                    {
                        return new BiValue(body.BinaryValue);
                    }
                    // Fallback for Binary with single IntValue
                    if (body.IntValue.HasValue)
                    {
                        // Only the low byte of IntValue is kept. For example 300 & 0xFF gives 44,
                        // which is sent as one byte.
                        return new BiValue(new byte[] { (byte)(body.IntValue.Value & 0xFF) });
                    }
                    // Empty fallback defaults to a single zero byte
                    _logger.LogWarning("Binary type with null/empty BinaryValue and no IntValue. Label={Label}. Defaulting to 0.", body.Label);
                    return new BiValue(new byte[] { 0 });

                case SecsValueType.List:
                    if (body.ListValue == null || body.ListValue.Count == 0)
                    {
                        return new LValue(new List<SecsValue>());
                    }
                    var childList = new List<SecsValue>();
                    foreach (var childBody in body.ListValue)
                    {
                        // Children are converted in stored order, so the wire list keeps the order
                        // of the stored body.
                        childList.Add(ConvertToSecsValue(childBody));
                    }
                    return new LValue(childList);

                default:
                    // Unsupported types are logged and sent as an empty list, so the send still
                    // goes ahead.
                    _logger.LogWarning($"Unsupported SECS data type: {body.DataType}");
                    return new GarnoNex.Secs.Values.LValue(new List<GarnoNex.Secs.Values.SecsValue>());
            }
        }

        /// <summary>
        /// Sends S7F19 and collects the ASCII names in the reply. It throws
        /// InvalidOperationException for an unknown name and does not replace an unselected
        /// session, unlike the async send paths.
        /// </summary>
        public List<string> GetRecipeList(string connectionName)
        {
            var entry = TryGetRegisteredConnection(connectionName)
                ?? throw new InvalidOperationException("Could not find requested secs connection");
            // Blocking wait on the gate, so this waits behind any in-flight send or teardown on
            // the same connection.
            entry.LifecycleGate.Wait();
            try
            {
                // S7F19 requests the equipment's process program directory (header only).
                SecsMessage s7F19 = new SecsMessage(7, 19, null, true, GetNextTransactionId());

                List<string> recipeList = new List<string>();

                var response = entry.Connection.SendMessageAndWaitForReply(s7F19);

                // Only ASCII items directly inside a top-level list are collected; other item
                // types are skipped. A null reply or a reply that is not a list gives an empty
                // list.
                if (response?.Body is LValue lValue)
                {
                    foreach (AValue aValue in lValue.Value.OfType<AValue>())
                    {
                        recipeList.Add(aValue.Value);
                    }
                }

                return recipeList;
            }
            finally
            {
                entry.LifecycleGate.Release();
            }
        }

        /// <summary>
        /// Send a fully constructed SECS message (ad-hoc) on an existing connection.
        /// </summary>
        public async Task<SecsMessageResult> SendRawMessageAsync(string connectionName, SecsMessage message, bool waitForReply = true)
        {
            var startTime = DateTime.UtcNow;
            var result = new SecsMessageResult();

            if (message == null)
            {
                result.Success = false;
                result.ErrorMessage = "message is required";
                return result;
            }

            if (string.IsNullOrWhiteSpace(connectionName))
            {
                result.Success = false;
                result.ErrorMessage = "Connection name is required to send SECS messages";
                return result;
            }

            try
            {
                var entry = await EnsureActiveConnectionAsync(connectionName).ConfigureAwait(false);
                if (entry == null)
                {
                    result.Success = false;
                    result.ErrorMessage = $"Cannot find SECS connection: {connectionName}";
                    return result;
                }

                // A zero transaction id is treated as unset and replaced from the shared counter.
                // A nonzero id the caller supplies is kept unchanged.
                if (message.TransactionId == 0)
                {
                    message.TransactionId = GetNextTransactionId();
                }

                result.TransactionId = message.TransactionId;
                try
                {
                    // SentContent is worked out before the gate is taken. If the formatter throws,
                    // the body's ToString is used instead, or null when there is no body.
                    result.SentContent = message.Body != null
                        ? SecsMessageDisplayFormatter.FormatSecsValue(message.Body)
                        : string.Empty;
                }
                catch
                {
                    result.SentContent = message.Body?.ToString();
                }

                await entry.LifecycleGate.WaitAsync().ConfigureAwait(false);
                try
                {
                    var connection = entry.Connection;

                    // Publish the outgoing message so the global message log
                    // shows host-initiated traffic too.
                    await PublishMessageSentAsync("Tx", message.Stream, message.Function,
                        message.Body, message.TransactionId).ConfigureAwait(false);

                    SecsMessage? response = null;
                    // Both flags must be true to wait for a reply. With waitForReply false and
                    // ExpectsReply true, the message is sent without waiting and the result says
                    // "No response received".
                    if (waitForReply && message.ExpectsReply)
                    {
                        // The blocking calls run on the thread pool with no cancellation, so a raw
                        // send ends only on a reply, a timeout or an error.
                        response = await Task.Run(() => connection.SendMessageAndWaitForReply(message))
                            .ConfigureAwait(false);
                    }
                    else
                    {
                        await Task.Run(() => connection.SendMessage(message)).ConfigureAwait(false);
                    }

                    if (response != null)
                    {
                        await PublishMessageSentAsync("Rx", response.Stream, response.Function,
                            response.Body, response.TransactionId).ConfigureAwait(false);

                        // The reply object itself is returned alongside its display text, so
                        // callers can read its structured body.
                        result.ReplyMessage = response;
                        string body = ExtractResponseBodyContent(response);
                        result.Response = $"S{response.Stream}F{response.Function} ({SecsMessageDisplayFormatter.NormalizeAngleBracketContent(body)})";
                    }
                    else
                    {
                        result.Response = message.ExpectsReply ? "No response received" : "Message sent successfully";
                    }

                    result.Success = true;
                    result.ResponseTime = DateTime.UtcNow - startTime;
                    return result;
                }
                catch (TimeoutException toEx)
                {
                    _logger.LogWarning(toEx,
                        "T3 timeout on raw send S{Stream}F{Function} to {ConnectionName}",
                        message.Stream, message.Function, connectionName);
                    result.Success = false;
                    result.ErrorMessage = toEx.Message;
                    // Any TimeoutException here is labeled "T3", the reply timeout in HSMS.
                    result.TimedOutTimer = "T3";
                    result.ResponseTime = DateTime.UtcNow - startTime;
                    return result;
                }
                finally
                {
                    entry.LifecycleGate.Release();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error on raw send to {ConnectionName}", connectionName);
                result.Success = false;
                result.ErrorMessage = ex.Message;
                result.ResponseTime = DateTime.UtcNow - startTime;
                return result;
            }
        }

        // Best-effort publication of a sent/received message to all clients
        // of the traffic bus.
        private async Task PublishMessageSentAsync(string direction, int stream, int function, SecsValue? body, int transactionId)
        {
            try
            {
                var bus = _serviceProvider.GetRequiredService<ISecsTrafficBus>();
                string bodyStr = body?.ToString() ?? string.Empty;
                string messageLabel = $"S{stream}F{function} ({bodyStr})|TID:{transactionId}";
                await bus.Clients.All.SendAsync(
                    "MessageSent", direction, messageLabel, DateTime.Now.ToString("HH:mm:ss.fff"))
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Publish failures are logged only at debug level, so a bus problem never fails
                // the send that triggered it.
                _logger.LogDebug(ex,
                    "Traffic bus publish failed for {Direction} S{Stream}F{Function}",
                    direction, stream, function);
            }
        }

        /// <summary>
        /// Returns true whether or not the name was registered, so repeated calls are harmless. It
        /// returns false only when teardown itself throws, and by then the entry has already been
        /// removed from the registry.
        /// </summary>
        public bool Disconnect(string connectionName)
        {
            try
            {
                _logger.LogWarning("DISCONNECT REQUEST for {ConnectionName} - Source: {CallerMethod}",
                    connectionName, System.Diagnostics.Activity.Current?.OperationName ?? "Unknown");
                _logger.LogInformation("Attempting to disconnect {ConnectionName}", connectionName);

                // Matches exact or case-insensitive names, like every removal.
                var entry = RemoveRegisteredConnection(connectionName);
                if (entry == null)
                {
                    List<string> connectionNames;
                    lock (_registryLock)
                    {
                        connectionNames = _registry.Keys.ToList();
                    }
                    _logger.LogWarning("Connection {ConnectionName} not in live registry (already disconnected). Available: {AvailableConnections}",
                        connectionName, string.Join(", ", connectionNames));
                    return true;
                }

                _logger.LogInformation("Found connection {ConnectionName}, proceeding with disconnection", connectionName);

                // Wait out any in-flight send before tearing the session down.
                entry.LifecycleGate.Wait();
                try
                {
                    TearDownConnectionUnderGate(entry, "Error during disconnect for {ConnectionName}");
                }
                finally
                {
                    entry.LifecycleGate.Release();
                    entry.Dispose();
                }

                _logger.LogInformation("Successfully disconnected {ConnectionName}", connectionName);

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error disconnecting {ConnectionName}: {ErrorMessage}", connectionName, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Sends S2F37 with Enable set and throws InvalidOperationException when the name is not
        /// registered. It does not replace an unselected session, the reply is discarded, and send
        /// exceptions reach the caller after the gate is released.
        /// </summary>
        public void EnableCollectionReport(string connectionName)
        {
            var entry = TryGetRegisteredConnection(connectionName)
                ?? throw new InvalidOperationException("Could not find requested secs connection");
            entry.LifecycleGate.Wait();
            try
            {
                // Send S2F37 Enable message
                S2F37 enableMessage = new S2F37
                {
                    Enable = true
                };
                entry.Connection.SendMessageAndWaitForReply(enableMessage);
            }
            finally
            {
                entry.LifecycleGate.Release();
            }
        }

        /// <summary>
        /// Disconnects each registered connection in turn, based on a snapshot of the names.
        /// </summary>
        public void DisconnectAll()
        {
            _logger.LogInformation("Disconnecting all SECS connections");

            List<string> connectionNames;
            lock (_registryLock)
            {
                // The keys are copied under the lock because Disconnect removes entries, and
                // changing the dictionary while enumerating it would throw.
                connectionNames = _registry.Keys.ToList();
            }

            foreach (var connectionName in connectionNames)
            {
                try
                {
                    Disconnect(connectionName);
                }
                catch (Exception ex)
                {
                    // Disconnect already catches its own errors; this catch also keeps one failure
                    // from stopping the remaining disconnects.
                    _logger.LogError(ex, "Error disconnecting {ConnectionName}", connectionName);
                }
            }
        }

        /// <summary>
        /// Lists only SELECTED sessions; registered connections that have dropped out of SELECTED
        /// are left out.
        /// </summary>
        public List<string> GetConnectedDevices()
        {
            var connectedDevices = GetSelectedConnectionNames();

            _logger.LogInformation("GetConnectedDevices called. Found {Count} devices: {Devices}",
                connectedDevices.Count, string.Join(", ", connectedDevices));

            return connectedDevices;
        }

        /// <summary>
        /// Needs an exact name match and a SELECTED session. An entry that is registered but not
        /// selected reports false.
        /// </summary>
        public bool IsConnected(string connectionName)
        {
            var entry = TryGetRegisteredConnection(connectionName);
            var isConnected = entry != null && entry.Connection.IsSelected;

            _logger.LogInformation("IsConnected called for {ConnectionName}: {IsConnected}", connectionName, isConnected);

            return isConnected;
        }

        #endregion

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// DisconnectAll runs only on the first explicit dispose. The flag is set afterwards, so a
        /// second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed && disposing)
            {
                DisconnectAll();
                _disposed = true;
            }
        }

        #endregion
    }
}

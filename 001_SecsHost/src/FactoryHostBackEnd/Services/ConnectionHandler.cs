using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using GarnoNex.Secs;
using GarnoNex.Secs.Hsms;
using GarnoNex.Secs.Messages;
using GarnoNex.Secs.Values;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using FactoryHostBackEnd.Messaging;
using FactoryHostBackEnd.Helpers;

namespace FactoryHostBackEnd.Services
{
    /// <summary>
    /// Dedicated handler for individual HSMS connections providing clean event isolation
    /// Each connection gets its own handler instance to avoid event mixing and infinite loops
    /// </summary>
    public class ConnectionHandler
    {
        /// <summary>
        /// Each instance serves one connection name. The name is only used in log text here.
        /// </summary>
        private readonly ILogger<ConnectionHandler> _logger;
        private readonly IServiceProvider _serviceProvider; // Service provider used to create scopes
        
        public ConnectionHandler(string connectionName, IServiceProvider serviceProvider)
        {
            // The logger comes from a private console-only factory, not from the host's logging
            // setup. Its default minimum level is Information, so the LogDebug calls in this class
            // produce no output unless that changes.
            _logger = LoggerFactory.Create(builder => builder.AddConsole()).CreateLogger<ConnectionHandler>();
            // The provider is kept instead of resolved services because the notification tasks run
            // after the event returns. Each task creates and disposes its own scope.
            _serviceProvider = serviceProvider; // Store for creating new scopes
            ConnectionName = connectionName;
        }
        
        public string ConnectionName { get; }
        

        
        /// <summary>
        /// Handle primary messages (requests) from equipment with proper reply routing
        /// This is for processing incoming requests and sending responses
        /// </summary>
        public void PrimaryMessageReceived(object sender, PrimaryMessageReceivedEventArgs e)
        {
            // Steps run in this order: logging, a queued Rx notification, the auto-reply, then the
            // stream-specific handler. The auto-reply table covers S1F1/13/15/17 and S6F11, while
            // the stream handlers reply to S5F1, S5F9, S7F1, S7F19 and S10F1. Each primary
            // therefore gets at most one reply, and adding a pair to both places would send two.
            _logger.LogInformation("DEBUG: PrimaryMessageReceived triggered - Stream: S{Stream}F{Function}, Transaction: {TransactionId}", 
                e.Message.Stream, e.Message.Function, e.Message.TransactionId);
                
            // Determine message type and log accordingly
            string messageTypeDescription = FactoryHostBackEnd.Helpers.MessageDescriptionHelper.GetMessageTypeDescription(e.Message.Stream, e.Message.Function);
            
            // Log message receipt with clear indication of automatic vs equipment-initiated
            if (IsAutomaticMessage(e.Message.Stream, e.Message.Function))
            {
                _logger.LogInformation("AUTOMATIC message received on {ConnectionName}: S{Stream}F{Function} ({MessageType}) - Transaction: {TransactionId}", 
                    ConnectionName, e.Message.Stream, e.Message.Function, messageTypeDescription, e.Message.TransactionId);
            }
            else
            {
                _logger.LogInformation("EQUIPMENT message received on {ConnectionName}: S{Stream}F{Function} ({MessageType}) - Transaction: {TransactionId}", 
                    ConnectionName, e.Message.Stream, e.Message.Function, messageTypeDescription, e.Message.TransactionId);
            }

            // Log the message body (truncated)
            string messageBody = e.Message.ToString();
            // Only the log copy is cut. For example, a 500-character body logs as its first 200
            // characters followed by "..." (203 in all).
            if (messageBody.Length > 200) messageBody = messageBody.Substring(0, 200) + "...";
            _logger.LogInformation("Message body on {ConnectionName}: {MessageBody}", ConnectionName, messageBody);

            // Notify the traffic bus in its own scope to avoid disposed object access
            _ = Task.Run(async () => 
            {
                // This runs on the thread pool so the event handler does not wait for the SignalR
                // send. Nothing awaits the task, so every failure must be caught here or it is
                // lost. The closure reads e.Message after the handler may already have returned.
                try
                {
                    _logger.LogInformation("DEBUG: About to send SignalR for equipment message S{Stream}F{Function}", e.Message.Stream, e.Message.Function);
                    
                    using var scope = _serviceProvider.CreateScope();
                    var trafficBus = scope.ServiceProvider.GetRequiredService<ISecsTrafficBus>();
                    
                    // Use actual extracted content format
                    string direction = "Rx";
                    string streamFunction = $"S{e.Message.Stream}F{e.Message.Function}";
                    string actualContent = ExtractSecsContent(e.Message);
                    // The result looks like "S6F11 (<...>)|TID:42": stream/function, the extracted
                    // body in parentheses, then the transaction id after "|TID:".
                    string messageWithTid = $"{streamFunction} ({actualContent})|TID:{e.Message.TransactionId}";
                    
                    _logger.LogInformation("SENDING SignalR notification for EQUIPMENT MESSAGE: {Message} on {ConnectionName}", 
                        messageWithTid, ConnectionName);
                    
                    // Send notification for EVERY equipment message with correct format
                    await trafficBus.Clients.All.SendAsync("MessageSent", direction, messageWithTid, DateTime.Now.ToString("HH:mm:ss.fff"));
                        
                    _logger.LogInformation("SUCCESS - SignalR notification sent for equipment message: {Message}", messageWithTid);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "FAILED to send SignalR notification from PrimaryMessageReceived");
                }
            });
            
            // Reply to the primary message where an automatic reply is defined
            if (sender is HsmsHostConnection connection)
            {
                // Only a sender of type HsmsHostConnection can be replied to; any other sender
                // gets no auto-reply and no log line.
                AutoReplyToPrimary(connection, e.Message);
            }
            
            // Handle specific message types
            switch (e.Message.Stream)
            {
                // The switch is on the stream alone, and each handler checks the function itself.
                // Streams not listed are only logged at Debug level.
                case 10: // Terminal Services
                    HandleTerminalMessage(sender, e.Message);
                    break;
                case 5: // Exception Reporting
                    HandleExceptionPostMessage(sender, e.Message);
                    break;
                case 7: // Process Program Management
                    HandleProcessProgramMessage(sender, e.Message);
                    break;
                case 1: // Equipment Status
                    HandleEquipmentStatusMessage(e.Message);
                    break;
                case 2: // Equipment Control
                    HandleEquipmentControlMessage(e.Message);
                    break;
                case 6: // Data Collection
                    HandleEventReportMessage(e.Message);
                    break;
                default:
                    _logger.LogDebug("Received unhandled message type S{Stream}F{Function} on {ConnectionName}", e.Message.Stream, e.Message.Function, ConnectionName);
                    break;
            }
        }
        
        /// <summary>
        /// Send automatic reply for primary messages that require responses
        /// </summary>
        private void AutoReplyToPrimary(HsmsHostConnection connection, SecsMessage message)
        {
            try
            {
                // Every reply reuses the primary's TransactionId so the equipment can pair it with
                // its request. The W-bit is false because a secondary expects no answer. The S1F14
                // body is a list holding a one-byte binary 0 and an empty list.
                SecsMessage? replyMessage = (message.Stream, message.Function) switch
                {
                    // S1F1 (Are You There) -> S1F2 (On-Line Data)
                    (1, 1) => new SecsMessage(1, 2, new LValue(new List<SecsValue>()), false, message.TransactionId),
                    
                    // S1F13 (Establish Communications Request) -> S1F14 (Establish Communications Reply)
                    (1, 13) => new SecsMessage(1, 14, new LValue(new List<SecsValue> { new BiValue(new byte[] { 0 }), new LValue(new List<SecsValue>()) }), false, message.TransactionId),
                    
                    // S1F15 (Request OFF-LINE Data) -> S1F16 (OFF-LINE Data Acknowledge)
                    (1, 15) => new SecsMessage(1, 16, new BiValue(new byte[] { 0 }), false, message.TransactionId),
                    
                    // S1F17 (Request On-Line) -> S1F18 (On-Line Acknowledge)
                    (1, 17) => new SecsMessage(1, 18, new BiValue(new byte[] { 0 }), false, message.TransactionId),
                    
                    // S6F11 (Alternative Event Report Send) -> S6F12 (Event Report Acknowledge)
                    (6, 11) => new SecsMessage(6, 12, new BiValue(new byte[] { 0 }), false, message.TransactionId),
                    
                    // No other primary messages require automatic reply
                    _ => null
                };
                
                // A null result means this primary has no entry in the table and is left to the
                // stream handlers.
                if (replyMessage != null)
                {
                    connection.SendMessage(replyMessage);
                    _logger.LogInformation("Auto-replied S{ReplyStream}F{ReplyFunction} to equipment S{Stream}F{Function} (TID {Tid}) on {ConnectionName}", 
                        replyMessage.Stream, replyMessage.Function, message.Stream, message.Function, message.TransactionId, ConnectionName);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed so the stream dispatch that follows still runs.
                _logger.LogError(ex, "Failed to auto-reply to equipment primary S{Stream}F{Function} on {ConnectionName}", 
                    message.Stream, message.Function, ConnectionName);
            }
        }
        
        /// <summary>
        /// Extract actual SECS content from message with enhanced extraction strategies
        /// Multiple extraction methods to ensure real SECS items are captured
        /// </summary>
        private string ExtractSecsContent(SecsMessage message)
        {
            // Strategies run in a fixed order and the first non-empty result wins, so a Body value
            // always takes precedence over the property scans. Every successful path is
            // normalized; the catch path returns raw ToString output instead.
            try
            {
                // Get the basic message string representation
                string messageString = message.ToString() ?? string.Empty;
                _logger.LogDebug("Extracting SECS content for S{Stream}F{Function}, Message toString: {MessageString}", 
                    message.Stream, message.Function, messageString);
                
                // Multiple extraction strategies
                
                // Strategy 1: Check if message has Body property with actual content
                string content = TryExtractFromBody(message);
                if (!string.IsNullOrEmpty(content))
                {
                    return SecsMessageDisplayFormatter.NormalizeAngleBracketContent(content);
                }
                
                // Strategy 2: Look for Data property
                content = TryExtractFromProperty(message, "Data");
                if (!string.IsNullOrEmpty(content))
                {
                    return SecsMessageDisplayFormatter.NormalizeAngleBracketContent(content);
                }
                
                // Strategy 3: Look for Content property
                content = TryExtractFromProperty(message, "Content");
                if (!string.IsNullOrEmpty(content))
                {
                    return SecsMessageDisplayFormatter.NormalizeAngleBracketContent(content);
                }
                
                // Strategy 4: Scan all properties for SECS-like content
                content = TryExtractFromAnyProperty(message);
                if (!string.IsNullOrEmpty(content))
                {
                    return SecsMessageDisplayFormatter.NormalizeAngleBracketContent(content);
                }
                
                // Strategy 5: Parse from toString if it contains SECS format
                content = TryExtractFromToString(messageString);
                if (!string.IsNullOrEmpty(content))
                {
                    return SecsMessageDisplayFormatter.NormalizeAngleBracketContent(content);
                }
                
                // Strategy 6: Reconstruct from individual properties
                content = TryReconstructFromProperties(message);
                if (!string.IsNullOrEmpty(content))
                {
                    return SecsMessageDisplayFormatter.NormalizeAngleBracketContent(content);
                }
                
                _logger.LogWarning("Could not extract SECS content for S{Stream}F{Function}, using raw message string", 
                    message.Stream, message.Function);
                return SecsMessageDisplayFormatter.NormalizeAngleBracketContent(messageString);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error extracting SECS content from S{Stream}F{Function}, using fallback", 
                    message.Stream, message.Function);
                // S{s}F{f} is used only when ToString returns null.
                return message.ToString() ?? $"S{message.Stream}F{message.Function}";
            }
        }
        
        /// <summary>
        /// Try to extract content from Body property
        /// </summary>
        private string TryExtractFromBody(SecsMessage message)
        {
            try
            {
                var messageType = message.GetType();
                var bodyProperty = messageType.GetProperty("Body");
                if (bodyProperty != null)
                {
                    var body = bodyProperty.GetValue(message);
                    if (body != null)
                    {
                        // Typed SECS values go through the formatter. Other body types fall back
                        // to their ToString output and the filter below.
                        if (body is SecsValue secsValue)
                        {
                            return SecsMessageDisplayFormatter.FormatSecsValue(secsValue);
                        }

                        // Preserve existing Body string logic for non-SecsValue bodies
                        string bodyString = body.ToString() ?? string.Empty;
                        _logger.LogDebug("Found Body property: {Content} (Type: {Type})", bodyString, body.GetType().Name);
                        
                        // This rejects the default ToString (the type's full name), empty text,
                        // and "<LIST />" for an empty list. Rejected values get a one-level search
                        // of their own properties instead.
                        if (bodyString != body.GetType().ToString() && !string.IsNullOrEmpty(bodyString) && bodyString != "<LIST />")
                        {
                            return bodyString;
                        }
                        else
                        {
                            // Try to dig deeper into the body object
                            return TryExtractFromComplexObject(body);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogDebug("Error extracting from Body property: {Error}", ex.Message);
            }
            return string.Empty;
        }
        
        /// <summary>
        /// Try to extract from specific property name
        /// </summary>
        private string TryExtractFromProperty(SecsMessage message, string propertyName)
        {
            try
            {
                var messageType = message.GetType();
                // This uses the same filter as the Body strategy but has no special path for
                // SecsValue.
                var property = messageType.GetProperty(propertyName);
                if (property != null)
                {
                    var value = property.GetValue(message);
                    if (value != null)
                    {
                        string valueString = value.ToString() ?? string.Empty;
                        _logger.LogDebug("Found {PropertyName} property: {Content} (Type: {Type})", 
                            propertyName, valueString, value.GetType().Name);
                        
                        if (valueString != value.GetType().ToString() && !string.IsNullOrEmpty(valueString) && valueString != "<LIST />")
                        {
                            return valueString;
                        }
                        else
                        {
                            return TryExtractFromComplexObject(value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogDebug("Error extracting from {PropertyName} property: {Error}", propertyName, ex.Message);
            }
            return string.Empty;
        }
        
        /// <summary>
        /// Scan all properties for SECS-like content
        /// </summary>
        private string TryExtractFromAnyProperty(SecsMessage message)
        {
            try
            {
                var messageType = message.GetType();
                // Reflection does not promise any property order, so when several properties
                // qualify, which one wins is not fixed.
                var properties = messageType.GetProperties();
                
                foreach (var property in properties)
                {
                    // A try around each property keeps one failing getter from ending the scan.
                    // Indexed properties throw on a parameterless GetValue and are skipped here.
                    try
                    {
                        var value = property.GetValue(message);
                        if (value != null)
                        {
                            string valueString = value.ToString() ?? string.Empty;
                            
                            // Look for SECS-like content patterns
                            if (IsSecsContent(valueString, value))
                            {
                                _logger.LogDebug("Found SECS content in property {Name}: {Value}", property.Name, valueString);
                                return valueString;
                            }
                            
                            // If the value is a complex object, try to extract from it
                            if (valueString == value.GetType().ToString())
                            {
                                // The search goes one level deeper only for objects whose ToString
                                // is the default type name.
                                string complexContent = TryExtractFromComplexObject(value);
                                if (!string.IsNullOrEmpty(complexContent))
                                {
                                    _logger.LogDebug("Extracted SECS content from complex property {Name}: {Value}", property.Name, complexContent);
                                    return complexContent;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogDebug("Error accessing property {Name}: {Error}", property.Name, ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogDebug("Error scanning properties: {Error}", ex.Message);
            }
            return string.Empty;
        }
        
        /// <summary>
        /// Try to extract SECS content from toString representation
        /// </summary>
        private string TryExtractFromToString(string messageString)
        {
            try
            {
                // Look for SECS patterns in the toString output
                if (messageString.Contains("<") && messageString.Contains(">"))
                {
                    // Extract content between < and > that might be SECS items
                    int start = messageString.IndexOf('<');
                    int end = messageString.LastIndexOf('>');
                    if (start >= 0 && end > start)
                    {
                        // This takes the text from the first '<' through the last '>', inclusive.
                        // For example, "x <A 1> y" gives "<A 1>". The length check drops fragments
                        // of three characters or fewer, such as "<A>".
                        string extracted = messageString.Substring(start, end - start + 1);
                        // Only return if it looks like SECS content and isn't empty
                        if (extracted != "<LIST />" && extracted.Length > 3)
                        {
                            _logger.LogDebug("Extracted SECS format from toString: {Content}", extracted);
                            return extracted;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogDebug("Error extracting from toString: {Error}", ex.Message);
            }
            return string.Empty;
        }
        
        /// <summary>
        /// Reconstruct SECS content from individual message properties
        /// </summary>
        private string TryReconstructFromProperties(SecsMessage message)
        {
            try
            {
                var messageType = message.GetType();
                var properties = messageType.GetProperties();
                var secsItems = new List<string>();
                
                foreach (var property in properties)
                {
                    try
                    {
                        var value = property.GetValue(message);
                        // Metadata-like names are filtered out before formatting, so stream,
                        // function and transaction values never reach the rebuilt list.
                        if (value != null && IsDataProperty(property.Name, value))
                        {
                            string itemString = FormatPropertyValue(property.Name, value);
                            if (!string.IsNullOrEmpty(itemString))
                            {
                                secsItems.Add(itemString);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogDebug("Error processing property {Name}: {Error}", property.Name, ex.Message);
                    }
                }
                
                if (secsItems.Count > 0)
                {
                    // Items are joined with no separator, e.g.
                    // "<LST><UI4>5</UI4><ASC>x</ASC></LST>".
                    string reconstructed = "<LST>" + string.Join("", secsItems) + "</LST>";
                    _logger.LogDebug("Reconstructed SECS content: {Content}", reconstructed);
                    return reconstructed;
                }
            }
            catch (Exception ex)
            {
                _logger.LogDebug("Error reconstructing from properties: {Error}", ex.Message);
            }
            return string.Empty;
        }
        
        /// <summary>
        /// Check if content looks like SECS data
        /// </summary>
        private bool IsSecsContent(string content, object value)
        {
            // SECS content usually starts with < and contains proper SECS formatting
            return !string.IsNullOrEmpty(content) && 
                   content.Contains("<") && 
                   content.Contains(">") && 
                   content != "<LIST />" &&
                   content != value.GetType().ToString() &&
                   content.Length > 3;
        }
        
        /// <summary>
        /// Check if a property contains actual data (vs metadata)
        /// </summary>
        private bool IsDataProperty(string propertyName, object value)
        {
            // The tests are case-insensitive substring matches, and the exclusions come first.
            // "DataType" is therefore skipped for "type" even though it contains "data", while any
            // name containing "id" (for example "Video") counts as data.
            string name = propertyName.ToLowerInvariant();
            var type = value.GetType();
            
            // Skip metadata properties
            if (name.Contains("type") || name.Contains("stream") || name.Contains("function") || 
                name.Contains("transaction") || name.Contains("session") || name.Contains("device"))
                return false;
            
            // Look for actual data
            return type.IsPrimitive || type == typeof(string) || type == typeof(decimal) ||
                   name.Contains("id") || name.Contains("code") || name.Contains("text") || 
                   name.Contains("value") || name.Contains("data") || name.Contains("content");
        }
        
        /// <summary>
        /// Format a property value as SECS item
        /// </summary>
        private string FormatPropertyValue(string propertyName, object value)
        {
            try
            {
                // The tag depends only on the runtime type. Signed and unsigned ints both become
                // UI4, byte, sbyte and bool become BIN (bool as 1/0), and everything else becomes
                // ASC.
                var type = value.GetType();
                string strValue = value.ToString() ?? string.Empty;
                
                // Format based on type
                if (type == typeof(byte) || type == typeof(sbyte))
                    return $"<BIN>{strValue}</BIN>";
                else if (type == typeof(int) || type == typeof(uint) || type == typeof(short) || type == typeof(ushort))
                    return $"<UI4>{strValue}</UI4>";
                else if (type == typeof(long) || type == typeof(ulong))
                    return $"<UI8>{strValue}</UI8>";
                else if (type == typeof(float))
                    return $"<F4>{strValue}</F4>";
                else if (type == typeof(double))
                    return $"<F8>{strValue}</F8>";
                else if (type == typeof(string))
                    return $"<ASC>{strValue}</ASC>";
                else if (type == typeof(bool))
                    return $"<BIN>{((bool)value ? "1" : "0")}</BIN>";
                else
                    return $"<ASC>{strValue}</ASC>"; // Default to ASCII
            }
            catch
            {
                return string.Empty;
            }
        }
        
        /// <summary>
        /// Try to extract content from complex objects by examining their properties
        /// </summary>
        private string TryExtractFromComplexObject(object obj)
        {
            try
            {
                // The search goes only one level deep and the first qualifying sub-property wins.
                // There is no per-property try here, so one throwing getter ends the search for
                // this whole object.
                var objType = obj.GetType();
                var subProperties = objType.GetProperties();
                
                foreach (var subProp in subProperties)
                {
                    var subValue = subProp.GetValue(obj);
                    if (subValue != null)
                    {
                        string subValueString = subValue.ToString() ?? string.Empty;
                        if (IsSecsContent(subValueString, subValue))
                        {
                            return subValueString;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogDebug("Error extracting from complex object: {Error}", ex.Message);
            }
            return string.Empty;
        }
        
        /// <summary>
        /// Handle primary messages after they were handled - logs the host response sent to equipment
        /// </summary>
        public void PrimaryMessageHandled(object sender, PrimaryMessageReceivedEventArgs e)
        {
            // Nothing is sent from here. The Tx line is built from the ExpectsReply and
            // GenerateResponseContent tables, not from the reply message that was actually sent.
            _logger.LogInformation("DEBUG: PrimaryMessageHandled triggered - Stream: S{Stream}F{Function}, Transaction: {TransactionId}", 
                e.Message.Stream, e.Message.Function, e.Message.TransactionId);
                
            _logger.LogInformation("Message handled on {ConnectionName}: S{Stream}F{Function}", 
                ConnectionName, e.Message.Stream, e.Message.Function);
            
            // This is where we log the HOST RESPONSE that was just sent to equipment
            _ = Task.Run(async () => 
            {
                try
                {
                    // Primaries judged not to expect a reply produce no Tx line.
                    if (!ExpectsReply(e.Message.Stream, e.Message.Function))
                    {
                        _logger.LogDebug("Message S{Stream}F{Function} does not expect reply; no host response logged", e.Message.Stream, e.Message.Function);
                        return;
                    }

                    // Both notifications run on separate thread-pool tasks. The 50 ms delay below
                    // is the only thing that puts this Tx line after the matching Rx line.
                    using var scope = _serviceProvider.CreateScope();
                    var trafficBus = scope.ServiceProvider.GetRequiredService<ISecsTrafficBus>();

                    // Small delay to ensure PrimaryMessageReceived has completed
                    // This prevents the sorting issue where responses appear before requests
                    await Task.Delay(50);
                    
                    // Log the host response immediately after handling
                        _logger.LogDebug("Logging host response for equipment message S{Stream}F{Function}", e.Message.Stream, e.Message.Function);
                        
                        // Create response message notification with CORRECT format
                        string direction = "Tx";
                        // The reply function is the primary's plus one, e.g. S7F19 becomes S7F20.
                        int responseFunction = e.Message.Function + 1;
                        string streamFunction = $"S{e.Message.Stream}F{responseFunction}";
                        string actualResponse = GenerateResponseContent(e.Message.Stream, e.Message.Function);
                        string responseWithTid = $"{streamFunction} ({actualResponse})|TID:{e.Message.TransactionId}";
                        
                        _logger.LogInformation("SENDING SignalR notification for HOST RESPONSE: {Message} on {ConnectionName}", 
                            responseWithTid, ConnectionName);
                        
                        // Send notification
                        await trafficBus.Clients.All.SendAsync("MessageSent", direction, responseWithTid, DateTime.Now.ToString("HH:mm:ss.fff"));
                        
                        _logger.LogInformation("SUCCESS - SignalR notification sent for host response: {Message}", responseWithTid);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "FAILED to send SignalR notification for host response");
                }
            });
        }

        private static bool ExpectsReply(int stream, int function)
        {
            // The listed pairs are all odd and would pass the fallback anyway. What actually
            // decides is stream 3 always giving false, then odd functions giving true. For
            // example, S2F41 gives true, S3F17 gives false, and any even function gives false.
            return (stream, function) switch
            {
                (1, 1) => true, // S1F1
                (1, 13) => true, // S1F13
                (1, 15) => true, // S1F15
                (1, 17) => true, // S1F17
                (2, 13) => true, // S2F13
                (2, 15) => true, // S2F15
                (2, 49) => true, // S2F49
                (6, 11) => true, // S6F11
                (5, 1) => true, // S5F1
                (7, 1) => true, // S7F1
                (7, 3) => true, // S7F3
                (7, 5) => true, // S7F5
                (7, 17) => true, // S7F17
                (7, 19) => true, // S7F19
                (7, 25) => true, // S7F25
                (7, 27) => true, // S7F27
                (16, 1) => true, // S16F1
                (16, 5) => true, // S16F5
                (16, 11) => true, // S16F11
                (16, 13) => true, // S16F13
                (16, 15) => true, // S16F15
                (16, 17) => true, // S16F17
                (16, 19) => true, // S16F19
                (16, 21) => true, // S16F21
                (16, 23) => true, // S16F23
                (16, 25) => true, // S16F25
                (16, 27) => true, // S16F27
                (16, 29) => true, // S16F29
                (16, 65) => true, // S16F65
                (4, 29) => true, // S4F29
                (3, _) => false,
                _ => function % 2 == 1,
            };
        }
        
        /// <summary>
        /// Generate realistic response content based on message type
        /// </summary>
        private string GenerateResponseContent(int stream, int function)
        {
            // These are display strings only, used for the Tx traffic line. Any pair not listed
            // shows "<BIN>0</BIN>".
            return (stream, function) switch
            {
                // S1 - Equipment Status
                (1, 1) => "<LIST />",  // Online Data response - empty list is correct
                (1, 13) => "<LIST><ASC>0</ASC><ASC>ACCEPTED</ASC></LIST>",  // Establish Communications accepted
                (1, 15) => "<BIN>0</BIN>",  // Offline Data response
                (1, 17) => "<BIN>0</BIN>",  // Online Data response
                
                // S2 - Equipment Control  
                (2, 13) => "<LIST />",  // Equipment Constant response - empty list is correct
                (2, 15) => "<BIN>0</BIN>",  // Equipment Constant response
                (2, 49) => "<LIST><BIN>0</BIN><LIST /></LIST>",  // Enhanced Remote Command response
                
                // S5 - Exception Reporting
                (5, 1) => "<BIN>0</BIN>",  // Alarm Report response
                
                // S7 - Process Program Management
                (7, 1) => "<BIN>0</BIN>",  // Process Program Load response
                (7, 3) => "<BIN>0</BIN>",  // Process Program Load response
                (7, 5) => "<LIST />",  // Process Program Request response
                (7, 17) => "<BIN>0</BIN>",  // Delete Process Program response
                (7, 19) => "<LIST />",  // Current EPPD Request response
                (7, 25) => "<LIST />",  // Formatted Process Program Request response
                (7, 27) => "<BIN>0</BIN>",  // Process Program Verification response
                
                // S6 - Information and Data Collection
                (6, 11) => "<BIN>0</BIN>",  // Event Report response
                
                // S16 - Processing Management
                (16, 1) => "<U1>0</U1>",  // Process Job Create response
                (16, 5) => "<LIST><ASC>PRJOBID</ASC><U1>0</U1></LIST>",  // Process Job Command response
                (16, 11) => "<LIST><ASC>PRJOBID</ASC><U1>0</U1></LIST>",  // Process Job Alter Request response
                (16, 13) => "<LIST><ASC>PRJOBID</ASC><U1>0</U1></LIST>",  // Process Job Alter Select response
                (16, 15) => "<LIST />",  // Process Job Data Request response
                (16, 17) => "<U1>0</U1>",  // Process Job Enhanced Remote Command response
                (16, 19) => "<LIST />",  // Process Job List Names Request response
                (16, 21) => "<U4>0</U4>",  // Set Validation Lead Time response
                (16, 23) => "<U1>0</U1>",  // Create Control Job response
                (16, 25) => "<U1>0</U1>",  // Control Job Command response
                (16, 27) => "<LIST><ASC>CJOBID</ASC><U1>0</U1></LIST>",  // Control Job Alter Request response
                (16, 29) => "<U1>0</U1>",  // Control Job Alter Select response
                (16, 65) => "<LIST><BIN>0</BIN><LIST /></LIST>",  // List Seamless Enhanced Remote Command Status response
                
                // S4 - Material Status
                (4, 29) => "<LIST />",  // Material Status response
                
                _ => "<BIN>0</BIN>" // Default acknowledgment
            };
        }
        
        /// <summary>
        /// Handle equipment status messages (S1Fx)
        /// </summary>
        private void HandleEquipmentStatusMessage(SecsMessage message)
        {
            // This only logs; any replies for stream 1 come from AutoReplyToPrimary.
            switch (message.Function)
            {
                case 13: // Establish Communications Request
                    _logger.LogInformation("AUTOMATIC Establish Communication Request received on {ConnectionName} - this is normal SECS behavior", ConnectionName);
                    break;
                case 14: // Establish Communications Response
                    _logger.LogInformation("AUTOMATIC Establish Communication Response received on {ConnectionName} - communication established", ConnectionName);
                    break;
                case 1: // Are You There Request
                    _logger.LogInformation("Are You There Request received on {ConnectionName}", ConnectionName);
                    break;
                case 2: // Are You There Response
                    _logger.LogInformation("Are You There Response received on {ConnectionName}", ConnectionName);
                    break;
                default:
                    _logger.LogInformation("Equipment status message S{Stream}F{Function} received on {ConnectionName}", message.Stream, message.Function, ConnectionName);
                    break;
            }
        }
        
        /// <summary>
        /// Handle equipment control messages (S2Fx)
        /// </summary>
        private void HandleEquipmentControlMessage(SecsMessage message)
        {
            _logger.LogInformation("Equipment control message S{Stream}F{Function} received on {ConnectionName}", message.Stream, message.Function, ConnectionName);
        }
        
        /// <summary>
        /// Handle event report messages (S6F11 Event Report Send)
        /// NOTE: This handles Event Reports from STREAM 6, NOT other equipment alerts
        /// </summary>
        private void HandleEventReportMessage(SecsMessage message)
        {
            // The S6F11 acknowledge has already been sent by AutoReplyToPrimary, so this branch
            // only logs.
            if (message.Stream == 6 && message.Function == 11) // Event Report Send
            {
                // Extract real event data from S6F11 message
                try
                {
                    // S6F11 Contains: COLLECTION_EVENT_ID, RPTID, V (array of variables)
                    var s6f11Message = message as S6F11;
                    // The cast succeeds only when the library delivered its S6F11 type; a plain
                    // SecsMessage falls to the generic log line.
                    if (s6f11Message != null)
                    {
                        // Extract actual event ID and report data
                        var eventId = s6f11Message.CollectionEventId;
                        _logger.LogInformation("Received Collection event {EventId} on {ConnectionName}", eventId, ConnectionName);
                    }
                    else
                    {
                        _logger.LogInformation("Received event report S6F11 on {ConnectionName}: {Message}", ConnectionName, message.ToString());
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error processing event report on {ConnectionName}", ConnectionName);
                }
            }
            else
            {
                _logger.LogInformation("Data collection message S{Stream}F{Function} received on {ConnectionName}", message.Stream, message.Function, ConnectionName);
            }
        }
        
        /// <summary>
        /// Handle Terminal Services messages (S10Fx) and send auto-replies
        /// </summary>
        private void HandleTerminalMessage(object sender, SecsMessage message)
        {
            // Only S10F1 is answered. S10F3 and S10F4 are just logged, and other stream 10
            // functions are ignored without a log line.
            if (message.Stream == 10 && message.Function == 1) // S10F1 Terminal Message
            {
                try
                {
                    _logger.LogInformation("Received S10F1 Terminal Message on {ConnectionName}. Auto-replying with S10F2 ACK=0", ConnectionName);
                    
                    // Get the connection from sender
                    if (sender is HsmsHostConnection connection)
                    {
                        // Create S10F2 reply - BiValue for binary acknowledgment (0 = success)
                        var s10f2Body = new BiValue(new byte[] { 0 }); // Binary acknowledgment - simplified for response
                        
                        var s10f2Message = new SecsMessage(
                            stream: 10,
                            function: 2,
                            body: s10f2Body,
                            wbit: false,
                            transactionId: message.TransactionId  // CRITICAL: Use transaction ID, NOT session ID
                        );
                        
                        // The reply is sent synchronously on the event thread, before this handler
                        // returns, with the request's transaction id.
                        _logger.LogInformation("Sending S10F2 reply: Stream={Stream}, Function={Function}, Body={Body}, TransactionId={Tid}", 
                            s10f2Message.Stream, s10f2Message.Function, s10f2Message.Body?.ToString() ?? "null", s10f2Message.TransactionId);
                        
                        // Send synchronously to keep the transaction ID matched
                        connection.SendMessage(s10f2Message);
                        
                        _logger.LogInformation("Sent S10F2 ACK to equipment for TID {Tid}", message.TransactionId);
                    }
                    else
                    {
                        _logger.LogWarning("Sender is not a HsmsHostConnection, cannot send S10F2 reply. Sender type: {Type}", sender?.GetType().Name ?? "null");
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to auto-reply S10F2 to S10F1 on {ConnectionName}", ConnectionName);
                }
            }
            else if (message.Stream == 10 && message.Function == 3) // S10F3 Terminal Display
            {
                _logger.LogInformation("S10F3 Terminal Display sent to equipment on {ConnectionName}", ConnectionName);
            }
            else if (message.Stream == 10 && message.Function == 4) // S10F4 Terminal Display Acknowledge
            {
                _logger.LogInformation("Received S10F4 Terminal Display Acknowledge on {ConnectionName}", ConnectionName);
            }
        }

        /// <summary>
        /// Handle Process Program Management messages (S7Fx) and send auto-replies
        /// </summary>
        private void HandleProcessProgramMessage(object sender, SecsMessage message)
        {
            try
            {
                // Only S7F1 and S7F19 get replies; other stream 7 functions are dropped without a
                // log line.
                if (message.Function == 1) // S7F1 Process Program Load Inquire
                {
                    _logger.LogInformation("Received S7F1 Process Program Load Inquire from Equipment on {ConnectionName}. Auto-replying with S7F2 GRANT=0", ConnectionName);
                    
                    if (sender is HsmsHostConnection connection)
                    {
                        // S7F2 GRANT = 0 (grant permission)
                        // BiValue for binary acknowledgment (0 = grant)
                        var s7f2Body = new BiValue(new byte[] { 0 }); // Grant = 0
                        
                        var s7f2Message = new SecsMessage(
                            stream: 7,
                            function: 2,
                            body: s7f2Body,
                            wbit: false,
                            transactionId: message.TransactionId
                        );
                        
                        connection.SendMessage(s7f2Message);
                        _logger.LogInformation("Sent S7F2 GRANT=0 to equipment for TID {Tid}", message.TransactionId);
                    }
                }
                else if (message.Function == 19) // S7F19 Process Program Load Inquire (alternate)
                {
                    _logger.LogInformation("Received S7F19 Process Program Load Inquire (Alternate) from Equipment on {ConnectionName}. Auto-replying with S7F20", ConnectionName);
                    
                    // The reply body is a list of [PPID, GRANT 0] pairs, one for each ASCII item
                    // in the request. For example, L[A "P1", A "P2"] gives L[L[A "P1", B 0], L[A
                    // "P2", B 0]].
                    if (sender is HsmsHostConnection connection)
                    {
                        // Create structured S7F20 response with PPID and GRANT pairs for each PPID in S7F19
                        var s7f20ResponseItems = new List<SecsValue>();
                        
                        // Extract PPIDs from S7F19 and create corresponding GRANT responses
                        if (message.Body is LValue s7f19Body && s7f19Body.Value != null)
                        {
                            // Only AValue items produce a pair; items of any other type in the
                            // request list are skipped.
                            foreach (var item in s7f19Body.Value)
                            {
                                if (item is AValue ppidAValue)
                                {
                                    // Extract PPID from the AValue item
                                    string ppidString = ppidAValue.Value ?? string.Empty;
                                    _logger.LogDebug("Processing PPID from S7F19: {PPID}", ppidString);
                                    
                                    // Create structured response: [ASCII(PPID), Binary(GRANT)]
                                    var responseItem = new List<SecsValue>
                                    {
                                        new AValue(ppidString),                    // PPID from request
                                        new BiValue(new byte[] { 0 })              // GRANT = 0 (accept)
                                    };
                                    
                                    // Wrap each PPID-GRANT pair in an LValue to preserve structure
                                    s7f20ResponseItems.Add(new LValue(responseItem));
                                }
                            }
                        }
                        
                        // If no PPIDs found, create a default response
                        if (s7f20ResponseItems.Count == 0)
                        {
                            // An empty, missing or non-list body still gets one pair, with an
                            // empty PPID.
                            _logger.LogWarning("Could not extract PPIDs from S7F19 message body. Creating default response.", Array.Empty<object>());
                            var defaultResponseItems = new List<SecsValue>
                            {
                                new AValue(string.Empty),         // Empty PPID
                                new BiValue(new byte[] { 0 })     // GRANT = 0 (accept)
                            };
                            
                            // Wrap default response in LValue to preserve structure
                            s7f20ResponseItems.Add(new LValue(defaultResponseItems));
                        }
                        
                        // Create S7F20 with structured response body
                        var s7f20ResponseBody = new LValue(s7f20ResponseItems);
                        
                        var s7f20Message = new SecsMessage(
                            stream: 7,
                            function: 20,
                            body: s7f20ResponseBody,
                            wbit: false,
                            transactionId: message.TransactionId
                        );
                        
                        connection.SendMessage(s7f20Message);
                        _logger.LogInformation("Sent S7F20 with {Count} PPID/GRANT pairs to equipment for TID {Tid}", 
                            s7f20ResponseItems.Count, message.TransactionId);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to auto-reply to S7 message on {ConnectionName}", ConnectionName);
            }
        }

        /// <summary>
        /// Handle Exception Reporting messages (S5Fx) and send auto-replies
        /// </summary>
        private void HandleExceptionPostMessage(object sender, SecsMessage message)
        {
            try
            {
                // Only S5F1 and S5F9 are answered; other stream 5 functions get no reply.
                if (message.Function == 1) // S5F1 Alarm Report
                {
                    _logger.LogInformation("Received S5F1 Alarm Report from Equipment on {ConnectionName}. Auto-replying with S5F2 ACK=0", ConnectionName);
                    
                    if (sender is HsmsHostConnection connection)
                    {
                        // BiValue for binary acknowledgment (0 = success)
                        var s5f2Body = new BiValue(new byte[] { 0 }); // ACK = 0
                        
                        var s5f2Message = new SecsMessage(
                            stream: 5,
                            function: 2,
                            body: s5f2Body,
                            wbit: false,
                            transactionId: message.TransactionId
                        );
                        
                        connection.SendMessage(s5f2Message);
                        _logger.LogInformation("Sent S5F2 ACK to equipment for TID {Tid}", message.TransactionId);
                    }
                }
                else if (message.Function == 9) // S5F9 Exception Post Notify
                {
                    _logger.LogInformation("Received S5F9 Exception Post Notify from Equipment on {ConnectionName}. Auto-replying with S5F10 Confirm", ConnectionName);
                    
                    // S5F10 is sent with a null body, so the reply carries a header only.
                    if (sender is HsmsHostConnection connection)
                    {
                        // S5F10 Exception Post Confirm (empty body)
                        var s5f10Message = new SecsMessage(
                            stream: 5,
                            function: 10,
                            body: null,  // Empty body for confirm
                            wbit: false,
                            transactionId: message.TransactionId
                        );
                        
                        connection.SendMessage(s5f10Message);
                        _logger.LogInformation("Sent S5F10 Confirm to equipment for TID {Tid}", message.TransactionId);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to auto-reply to S5 message on {ConnectionName}", ConnectionName);
            }
        }

        
        /// <summary>
        /// Determines if a message is an automatic message that should appear in Automatic tab
        /// Focuses only on truly automatic messages
        /// </summary>
        private static bool IsAutomaticMessage(int stream, int function)
        {

            // Only these specific messages should appear in Automatic tab
            if (stream == 1)
            {
                // This decides only the AUTOMATIC or EQUIPMENT log label. S1F15 and S1F17 are
                // auto-replied but still labelled EQUIPMENT.
                switch (function)
                {
                    case 1: return true;   // S1F1 - Are You There Request
                    case 2: return true;   // S1F2 - Are You There Response  
                    case 13: return true;  // S1F13 - Establish Communications Request
                    case 14: return true;  // S1F14 - Establish Communications Response
                }
            }
            
            // Everything else goes to Equipment tab
            return false;
        }
    }
}

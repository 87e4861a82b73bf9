/*
 * Drives a terminal chat screen: host text goes to equipment as an S10F3 message, and inbound
 * S10F1 traffic from a live SignalR feed is shown as equipment chat lines. The constructor starts
 * the SignalR subscription, loads connection names, and starts a 3-second timer that probes a GEM
 * health endpoint. The probe result sets IsGemServiceRunning, which clears AskGemBot when the
 * service becomes unreachable. Each send builds a message from a backend template, sends it on the
 * selected connection and then deletes it. Dispose stops the timer, cancels any probe in flight
 * and unhooks the event handlers.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using FactoryHostClient.Wpf.Helpers;
using FactoryHostClient.Wpf.Models;
using FactoryHostClient.Wpf.Services;

namespace FactoryHostClient.Wpf.ViewModels
{
    public class TerminalViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Backend client used to list connections and to fetch templates, create, send and delete
        /// messages.
        /// </summary>
        private readonly SecsBackendService _backend;
        private readonly DispatcherTimer _gemServicePollTimer;
        /// <summary>
        /// Kept in a field so Dispose can remove the same delegate instance from the timer.
        /// </summary>
        private EventHandler? _gemServicePollTickHandler;
        /// <summary>
        /// Set to 0 or 1 only through Interlocked, so probes started by the timer, the constructor
        /// or RefreshLogDisplay never overlap.
        /// </summary>
        private int _gemHealthProbeBusy;
        /// <summary>
        /// Only ever true while the GEM service was reported running when it was set.
        /// </summary>
        private bool _askGemBot;
        private bool _isGemServiceRunning;
        /// <summary>
        /// Shared by every instance, with a 2-second timeout on each request.
        /// </summary>
        private static readonly HttpClient s_gemServiceHttp = new() { Timeout = TimeSpan.FromSeconds(2) };
        private readonly SignalRService _signalRService = new();
        /// <summary>
        /// Cancelled in Dispose; probes link to it so a pending health check stops early.
        /// </summary>
        private readonly CancellationTokenSource _disposeCts = new();
        private string _selectedConnection = string.Empty;
        private string _terminalId = "1";
        private string _messageText = string.Empty;

        public TerminalViewModel()
        {
            _backend = new SecsBackendService();
            Connections = new ObservableCollection<string>();
            ChatMessages = new ObservableCollection<TerminalChatMessage>();

            // The three input setters raise CanExecuteChanged so the button state follows CanSend.
            SendCommand = new AsyncRelayCommandImpl(SendAsync, CanSend);

            ChatMessages.CollectionChanged += OnChatMessagesChanged;
            _signalRService.MessageReceived += OnSignalRMessageReceived;

            // Both startup tasks run without being awaited and report their own failures into the
            // chat.
            _ = InitializeSignalRAsync();
            _ = LoadFromBackendAsync();
            // The task is discarded; probe failures are caught inside
            // RefreshGemServiceAvailabilityAsync.
            _gemServicePollTickHandler = (_, _) => _ = RefreshGemServiceAvailabilityAsync();
            _gemServicePollTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
            _gemServicePollTimer.Tick += _gemServicePollTickHandler;
            _gemServicePollTimer.Start();
            // Probes at once so availability is known before the first 3-second tick.
            _ = RefreshGemServiceAvailabilityAsync();
        }

        public ObservableCollection<string> Connections { get; }

        public ObservableCollection<TerminalChatMessage> ChatMessages { get; }

        public event EventHandler? ChatScrollRequested;

        public string SelectedConnection
        {
            get => _selectedConnection;
            set
            {
                if (_selectedConnection != value)
                {
                    _selectedConnection = value;
                    OnPropertyChanged();
                    (SendCommand as AsyncRelayCommandImpl)?.RaiseCanExecuteChanged();
                }
            }
        }

        public string TerminalId
        {
            get => _terminalId;
            set
            {
                if (_terminalId != value)
                {
                    _terminalId = value;
                    OnPropertyChanged();
                    (SendCommand as AsyncRelayCommandImpl)?.RaiseCanExecuteChanged();
                }
            }
        }

        public string MessageText
        {
            get => _messageText;
            set
            {
                if (_messageText != value)
                {
                    _messageText = value;
                    OnPropertyChanged();
                    (SendCommand as AsyncRelayCommandImpl)?.RaiseCanExecuteChanged();
                }
            }
        }

        public bool AskGemBot
        {
            get => _askGemBot;
            set
            {
                // A request to turn this on while the service is unreachable is stored as false.
                var effective = value && IsGemServiceRunning;
                if (_askGemBot != effective)
                {
                    _askGemBot = effective;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// True when SECSGEMService is reachable (GEM ask can be used).
        /// </summary>
        public bool IsGemServiceRunning
        {
            get => _isGemServiceRunning;
            // When the service goes down, AskGemBot is cleared as well, and both it and
            // AskGemToolTip are re-notified so the checkbox and tooltip update.
            private set
            {
                if (_isGemServiceRunning == value)
                {
                    return;
                }

                _isGemServiceRunning = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(AskGemToolTip));

                if (!value && _askGemBot)
                {
                    _askGemBot = false;
                    OnPropertyChanged(nameof(AskGemBot));
                }
            }
        }

        /// <summary>
        /// Tooltip for the checkbox when GEM service availability changes.
        /// </summary>
        public string AskGemToolTip =>
            IsGemServiceRunning
                ? "Prefix the terminal message with Ask: so SECSGEMService routes it to GEM."
                : "Ask GEM requires SECSGEMService (GEMService) to be running on this machine.";

        public ICommand SendCommand { get; }

        /// <summary>
        /// Whitespace-only values count as empty and disable sending.
        /// </summary>
        private bool CanSend(object? obj)
        {
            return !string.IsNullOrWhiteSpace(SelectedConnection)
                && !string.IsNullOrWhiteSpace(TerminalId)
                && !string.IsNullOrWhiteSpace(MessageText);
        }

        private async Task RefreshGemServiceAvailabilityAsync()
        {
            // Exchange returns the previous value; 1 means another probe is already running, so
            // this call does nothing.
            if (Interlocked.Exchange(ref _gemHealthProbeBusy, 1) == 1)
            {
                return;
            }

            try
            {
                if (_disposeCts.IsCancellationRequested)
                {
                    return;
                }

                var baseUrl = (Environment.GetEnvironmentVariable("GARNONEX_GEMSERVICE_URL") ?? "http://localhost:5015").TrimEnd('/');
                using var linked = CancellationTokenSource.CreateLinkedTokenSource(_disposeCts.Token);
                // Both probe requests share this single 2-second budget.
                linked.CancelAfter(TimeSpan.FromSeconds(2));

                // The service counts as running if either /health or /api/health answers with a
                // success status.
                var running = await ProbeGemServiceAsync(baseUrl + "/health", linked.Token).ConfigureAwait(false);
                if (!running)
                {
                    running = await ProbeGemServiceAsync(baseUrl + "/api/health", linked.Token).ConfigureAwait(false);
                }

                // After ConfigureAwait(false) the code may not be on the UI thread, so the
                // property is set through the dispatcher; with no application it is set directly.
                var dispatcher = Application.Current?.Dispatcher;
                if (dispatcher != null)
                {
                    await dispatcher.InvokeAsync(() => IsGemServiceRunning = running);
                }
                else
                {
                    IsGemServiceRunning = running;
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch
            {
                // Any other failure marks the service as not running.
                var dispatcher = Application.Current?.Dispatcher;
                if (dispatcher != null)
                {
                    await dispatcher.InvokeAsync(() => IsGemServiceRunning = false);
                }
                else
                {
                    IsGemServiceRunning = false;
                }
            }
            finally
            {
                // Runs on every path, including the early return after disposal, so the next tick
                // can probe again.
                Interlocked.Exchange(ref _gemHealthProbeBusy, 0);
            }
        }

        /// <summary>
        /// Returns false on any non-success status, network error or cancellation, and never
        /// throws.
        /// </summary>
        private static async Task<bool> ProbeGemServiceAsync(string url, CancellationToken cancellationToken)
        {
            try
            {
                using var response = await s_gemServiceHttp.GetAsync(url, cancellationToken).ConfigureAwait(false);
                return response.IsSuccessStatusCode;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Prefixes the text only when asking GEM, e.g. "status?" becomes "Ask:status?", while "
        /// ask: x" is left as it is to avoid a double prefix.
        /// </summary>
        private static string BuildTerminalText(string messageText, bool askGemBot)
        {
            if (!askGemBot)
            {
                return messageText;
            }

            if (messageText.TrimStart().StartsWith("Ask:", StringComparison.OrdinalIgnoreCase))
            {
                return messageText;
            }

            return $"Ask:{messageText}";
        }

        /// <summary>
        /// Removes a leading "Ask:" in any letter case for display, e.g. " Ask:  hi " becomes "hi";
        /// [4..] drops exactly the four characters of "Ask:".
        /// </summary>
        private static string ToChatDisplayText(string wireText)
        {
            var trimmed = wireText.TrimStart();
            if (trimmed.StartsWith("Ask:", StringComparison.OrdinalIgnoreCase))
            {
                return trimmed[4..].TrimStart();
            }

            return wireText.Trim();
        }

        private void AddChatMessage(TerminalChatSide side, string text)
        {
            // Blank text adds no chat line; other text is stored trimmed with a local timestamp.
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            ChatMessages.Add(new TerminalChatMessage
            {
                Side = side,
                Text = text.Trim(),
                Timestamp = DateTime.Now,
            });
        }

        private void OnChatMessagesChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Only additions request a scroll; removals and resets do not.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                ChatScrollRequested?.Invoke(this, EventArgs.Empty);
            }
        }

        private async Task SendAsync(object? obj)
        {
            if (string.IsNullOrWhiteSpace(SelectedConnection) ||
                string.IsNullOrWhiteSpace(TerminalId) ||
                string.IsNullOrWhiteSpace(MessageText))
            {
                return;
            }

            // Availability is checked again at send time in case it changed after the checkbox was
            // set.
            var useGemBot = AskGemBot && IsGemServiceRunning;
            var textToSend = BuildTerminalText(MessageText, useGemBot);
            // The host line is added before the backend call, so it appears even if the send
            // fails.
            AddChatMessage(TerminalChatSide.Host, ToChatDisplayText(textToSend));
            SecsMessageDto? createdMessage = null;
            const string templateName = "S10F3";

            try
            {
                var template = await _backend.GetTemplateAsync(templateName);
                if (template == null)
                {
                    AddChatMessage(TerminalChatSide.System, $"Send failed: template '{templateName}' not found.");
                    return;
                }

                // Build body list for S10F3 structure: L[TID, TEXT]
                var bodies = new List<SecsMessageBodyDto>
                {
                    new SecsMessageBodyDto
                    {
                        Label = "TID_TEXT_List",
                        OrderPosition = 0,
                        DataType = "L",
                        Value = new List<SecsMessageBodyDto>
                        {
                            new SecsMessageBodyDto
                            {
                                // A TerminalId that is not a number from 0 to 255, such as "300"
                                // or "abc", is sent as a single zero byte.
                                Label = "TID",
                                OrderPosition = 0,
                                DataType = "Bi",
                                Value = byte.TryParse(TerminalId, out var tid) ? new[] { tid } : new byte[] { 0 }
                            },
                            new SecsMessageBodyDto
                            {
                                Label = "TEXT",
                                OrderPosition = 1,
                                DataType = "A",
                                Value = textToSend
                            }
                        }
                    }
                };

                createdMessage = await _backend.CreateMessageFromTemplateAsync(template, bodies);
                var result = await _backend.SendMessageAsync(createdMessage.Id, SelectedConnection);
                // Success is read from the word "successfully" in the result message, in any case;
                // a null message counts as a failure, and Error is shown in preference to Message.
                if (result.Message?.Contains("successfully", StringComparison.OrdinalIgnoreCase) != true)
                {
                    var errorMessage = !string.IsNullOrWhiteSpace(result.Error) ? result.Error : result.Message;
                    AddChatMessage(TerminalChatSide.System, $"Send failed: {errorMessage}");
                }
                else
                {
                    // The input is cleared only on success, so the user can retry a failed send.
                    MessageText = string.Empty;
                }
                // The temporary message is removed after the send attempt; a failed delete is
                // ignored.
                try { await _backend.DeleteMessageAsync(createdMessage.Id); } catch { }
            }
            catch (Exception ex)
            {
                // Any exception is turned into a System chat line instead of reaching the command.
                AddChatMessage(TerminalChatSide.System, $"Send failed: {ex.Message}");
            }
        }

        private async Task InitializeSignalRAsync()
        {
            try
            {
                await _signalRService.StartAsync();
            }
            catch (Exception ex)
            {
                // Sending still goes through the backend when live monitoring cannot start.
                AddChatMessage(TerminalChatSide.System, $"Live traffic monitoring unavailable: {ex.Message}");
            }
        }

        private void OnSignalRMessageReceived(string direction, string message, string timestamp)
        {
            // Takes the first S<n>F<n> in the text, e.g. "S10F1 W ..." gives stream 10 and
            // function 1.
            var messageMatch = Regex.Match(message, @"S(\d+)F(\d+)");
            if (!messageMatch.Success)
            {
                return;
            }

            var normalizedMessage = $"S{messageMatch.Groups[1].Value}F{messageMatch.Groups[2].Value}";

            // TerminalViewModel is a chat interface and should only render inbound S10F1 equipment replies.
            if (normalizedMessage != "S10F1" || direction != "Rx")
            {
                return;
            }

            // Prefers the terminal display text and falls back to generic content extraction when
            // that is empty.
            var terminalText = SecsDisplayFormatHelper.ExtractTerminalDisplayText(message);
            if (string.IsNullOrWhiteSpace(terminalText))
            {
                terminalText = SecsDisplayFormatHelper.ExtractContentFromResponse(message);
            }

            // Equipment text loses an "Ask:" prefix the same way host text does.
            var displayText = ToChatDisplayText(terminalText);
            if (string.IsNullOrWhiteSpace(displayText))
            {
                return;
            }

            // Runs on the UI thread because ChatMessages is bound to the view; with no application
            // the line is dropped.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                AddChatMessage(TerminalChatSide.Equipment, displayText);
            });
        }

        private async Task LoadFromBackendAsync()
        {
            try
            {
                // The previous selection is kept if that name is still in the refreshed list.
                var current = SelectedConnection;
                var count = await ConnectionListHelper.RefreshNamesAsync(Connections, _backend);
                SelectedConnection = ConnectionListHelper.ResolveSelection(Connections, current);
                // An empty list is reported with a hint instead of leaving the chat blank.
                if (count == 0)
                {
                    AddChatMessage(TerminalChatSide.System,
                        "No connections configured. Add one in Message Workspace → Manage…");
                }
            }
            catch (Exception ex)
            {
                AddChatMessage(TerminalChatSide.System, $"Could not load connections: {ex.Message}");
            }
        }

        /// <summary>
        /// Re-notifies the bound chat list, requests a scroll and triggers a fresh GEM probe.
        /// </summary>
        public void RefreshLogDisplay()
        {
            OnPropertyChanged(nameof(ChatMessages));
            ChatScrollRequested?.Invoke(this, EventArgs.Empty);
            _ = RefreshGemServiceAvailabilityAsync();
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public void Dispose()
        {
            // The timer stops first so no new probe starts while the token is being cancelled.
            _gemServicePollTimer.Stop();
            if (_gemServicePollTickHandler != null)
            {
                _gemServicePollTimer.Tick -= _gemServicePollTickHandler;
            }

            // Cancelling ends any probe waiting on the linked token.
            _disposeCts.Cancel();
            _disposeCts.Dispose();
            ChatMessages.CollectionChanged -= OnChatMessagesChanged;
            _signalRService.MessageReceived -= OnSignalRMessageReceived;
            _signalRService.Dispose();
        }

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            // CallerMemberName fills in the calling property's name when none is passed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Async ICommand whose busy flag keeps it from running again while a previous call is
        /// still awaiting, so a double click sends only once.
        /// </summary>
        private sealed class AsyncRelayCommandImpl : ICommand
        {
            private readonly Func<object?, Task> _execute;
            private readonly Func<object?, bool>? _canExecute;
            private bool _isExecuting;

            public AsyncRelayCommandImpl(Func<object?, Task> execute, Func<object?, bool>? canExecute = null)
            {
                _execute = execute ?? throw new ArgumentNullException(nameof(execute));
                _canExecute = canExecute;
            }

            public event EventHandler? CanExecuteChanged;
            public bool CanExecute(object? parameter) => !_isExecuting && (_canExecute?.Invoke(parameter) ?? true);

            /// <summary>
            /// Declared async void because ICommand.Execute returns void.
            /// </summary>
            public async void Execute(object? parameter)
            {
                if (!CanExecute(parameter)) return;
                try
                {
                    // The flag is set and CanExecuteChanged raised before awaiting, so the bound
                    // button disables during the send.
                    _isExecuting = true;
                    RaiseCanExecuteChanged();
                    await _execute(parameter);
                }
                finally
                {
                    // Reset in finally so the command becomes usable again even if the task
                    // throws.
                    _isExecuting = false;
                    RaiseCanExecuteChanged();
                }
            }

            public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

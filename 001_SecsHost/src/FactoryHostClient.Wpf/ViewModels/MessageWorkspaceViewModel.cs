/*
 * Drives a WPF workspace for sending SECS messages over HSMS. One view model loads connections,
 * message templates and saved messages from a backend service, fills a parameter editor from the
 * selected template, and sends the edited message to the selected connection. Templates are kept
 * as value-free body skeletons in a shared id map under negated ids, while saved messages sit in
 * the same map under their backend ids and in per-template lists. Sent messages, replies taken
 * from send results and traffic pushed over SignalR all feed one activity log, which backs the
 * text log, the filtered views and the paired host/equipment view. Connection status refreshes
 * carry a generation number, so a slow backend answer is discarded once a newer refresh has
 * started or the selection has changed.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using FactoryHostClient.Wpf.Converters;
using FactoryHostClient.Wpf.Helpers;
using FactoryHostClient.Wpf.Models;
using FactoryHostClient.Wpf.Services;
using FactoryHostClient.Wpf.Views;
using MWPath = System.IO.Path;

namespace FactoryHostClient.Wpf.ViewModels;

/// <summary>
/// Exposes bindable state and commands. Setters raise change notices only when the value really
/// changes. Several flags (HasConnections, CanConnectLive, CanDisconnectLive, CanYieldToMcp) are
/// computed and have no setter, so every path that changes their inputs raises them by hand.
/// </summary>
public class MessageWorkspaceViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Backend client used for devices, templates, saved messages, message creation, sending and
    /// deletion; one instance serves the whole lifetime of this view model.
    /// </summary>
    private readonly SecsBackendService _backend = new();
    /// <summary>
    /// Source of live traffic; its MessageReceived handler is attached in the constructor before
    /// the connection is started.
    /// </summary>
    private readonly SignalRService _signalRService = new();
    /// <summary>
    /// Holds two kinds of entries in one map: saved messages under their backend ids, and template
    /// body skeletons under the negated template id. For example, template 269 is stored at -269.
    /// GetTemplateBody, SaveAsMessageAsync and SendAsync read the negated entries.
    /// </summary>
    private readonly Dictionary<int, SecsMessageDto> _messagesById = new();
    /// <summary>
    /// Owns the Parameters collection shown in the grid. ApplyTemplate fills it, and
    /// BuildParameterValues turns the edited rows back into message bodies.
    /// </summary>
    private readonly MessageParameterEditor _parameterEditor = new();
    private string _logText = ">> Ready. Select a connection and template, edit parameters, then click Send." + Environment.NewLine;
    private string _lastSendStatus = "Last send: --";
    private string _connectionStatus = "Connection: not selected";
    private string _hsmsOwnerChipText = "HSMS owner: Idle";
    /// <summary>
    /// ECIDs from the last S2F13 built in the editor. Used when an S2F14 is viewed and no matching
    /// S2F13 is found in the host log; null when the ECID row was empty.
    /// </summary>
    private IReadOnlyList<string>? _lastS2F13Ecids;
    private string _templateSearchText = string.Empty;
    /// <summary>
    /// The Info choice means no level filtering in LogEntryFilter, so all entries show at start-up.
    /// </summary>
    private string _selectedLogLevel = "Info";
    private bool _isLogExpanded = true;
    private bool _autoScrollLog = true;
    private string? _selectedConnection;
    /// <summary>
    /// Set while code writes _selectedConnection directly during a list rebuild, so that any
    /// SelectedConnection assignment in that window does not start a status refresh.
    /// </summary>
    private bool _suppressConnectionStatusRefresh;
    /// <summary>
    /// Incremented by every RefreshConnectionStatusAsync call. A call whose number is no longer the
    /// latest drops its result instead of applying it.
    /// </summary>
    private int _connectionStatusGeneration;
    private MessageTemplateSample? _selectedTemplate;
    private bool _isConnectionActive;
    private bool _isSending;
    /// <summary>
    /// Token source of the send in progress, or null when idle. AbortSend cancels it, and SendAsync
    /// disposes and clears it in its finally block.
    /// </summary>
    private CancellationTokenSource? _sendCts;

    /// <summary>
    /// Path of a connections file under local application data; it is used only to delete that file
    /// at start-up.
    /// </summary>
    private static readonly string ConnectionsFilePath = MWPath.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "VirtualFactoryHost",
        "connections.json");

    // Shared HttpClient for pushing alarm definitions to GEMService; reused to avoid socket exhaustion.
    private static readonly HttpClient s_gemServiceHttp = new() { Timeout = TimeSpan.FromSeconds(10) };

    /// <summary>
    /// Deletes the file if it exists. Any I/O or permission error is swallowed, so start-up carries
    /// on regardless.
    /// </summary>
    private void MigrateAwayFromLegacyConnectionsFile()
    {
        try
        {
            if (File.Exists(ConnectionsFilePath))
                File.Delete(ConnectionsFilePath);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Returns the editor's own collection, so clearing or refilling it here changes what the
    /// editor holds and what BuildParameterValues later reads.
    /// </summary>
    public ObservableCollection<ParameterSample> Parameters => _parameterEditor.Parameters;
    /// <summary>
    /// Default collection views over Templates and LogEntries. Both are assigned once in the
    /// constructor, which also attaches the filters, the grouping and the sort.
    /// </summary>
    public ICollectionView FilteredTemplates { get; private set; }
    public ICollectionView FilteredLogEntries { get; private set; }

    /// <summary>
    /// A changed selection starts a fire-and-forget status refresh unless a rebuild has suppressed
    /// it. OnPropertyChanged also re-checks the Send and Save commands and raises the
    /// connect/disconnect flags.
    /// </summary>
    public string? SelectedConnection
    {
        get => _selectedConnection;
        set
        {
            if (value == _selectedConnection)
                return;

            _selectedConnection = value;
            OnPropertyChanged(nameof(SelectedConnection));

            if (!_suppressConnectionStatusRefresh)
                _ = RefreshConnectionStatusAsync();
        }
    }

    /// <summary>
    /// Selecting a non-null template rebuilds the parameter editor from that template's stored
    /// skeleton. Setting null leaves the current parameter rows in place.
    /// </summary>
    public MessageTemplateSample? SelectedTemplate
    {
        get => _selectedTemplate;
        set
        {
            if (value != _selectedTemplate)
            {
                _selectedTemplate = value;
                OnPropertyChanged(nameof(SelectedTemplate));
                if (value != null)
                    ApplyTemplateToDetail(value);
            }
        }
    }

    /// <summary>
    /// The whole log as one growing string. AppendLogLine extends it and ClearLog empties it.
    /// </summary>
    public string LogText
    {
        get => _logText;
        private set
        {
            if (value != _logText)
            {
                _logText = value;
                OnPropertyChanged(nameof(LogText));
            }
        }
    }

    public string LastSendStatus
    {
        get => _lastSendStatus;
        private set
        {
            if (value != _lastSendStatus)
            {
                _lastSendStatus = value;
                OnPropertyChanged(nameof(LastSendStatus));
            }
        }
    }

    public string ConnectionStatus
    {
        get => _connectionStatus;
        private set
        {
            if (value != _connectionStatus)
            {
                _connectionStatus = value;
                OnPropertyChanged(nameof(ConnectionStatus));
            }
        }
    }

    /// <summary>
    /// Raises every flag that depends on the live state and re-checks whether Send can run, because
    /// CanSend requires an active connection.
    /// </summary>
    public bool IsConnectionActive
    {
        get => _isConnectionActive;
        private set
        {
            if (value == _isConnectionActive)
                return;

            _isConnectionActive = value;
            OnPropertyChanged(nameof(IsConnectionActive));
            OnPropertyChanged(nameof(CanConnectLive));
            OnPropertyChanged(nameof(CanDisconnectLive));
            OnPropertyChanged(nameof(CanYieldToMcp));
            (SendCommand as AsyncRelayCommand)?.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Computed from Connections, so code that rebuilds that list raises this change itself.
    /// </summary>
    public bool HasConnections => Connections.Count > 0;

    /// <summary>
    /// Connect needs a selected connection that is not yet live; Disconnect, below, needs the same
    /// selection in the live state.
    /// </summary>
    public bool CanConnectLive => HasConnections && !string.IsNullOrWhiteSpace(SelectedConnection) && !IsConnectionActive;

    public bool CanDisconnectLive => HasConnections && !string.IsNullOrWhiteSpace(SelectedConnection) && IsConnectionActive;

    public string HsmsOwnerChipText
    {
        get => _hsmsOwnerChipText;
        private set
        {
            if (value == _hsmsOwnerChipText)
                return;
            _hsmsOwnerChipText = value;
            OnPropertyChanged(nameof(HsmsOwnerChipText));
        }
    }

    /// <summary>
    /// True when there is a live HSMS link on the selected connection that can be released to MCP.
    /// </summary>
    public bool CanYieldToMcp => HasConnections
        && !string.IsNullOrWhiteSpace(SelectedConnection)
        && IsConnectionActive;

    /// <summary>
    /// True only when a coordinator exists and reports the MCP owner hint; with no coordinator the
    /// result is false.
    /// </summary>
    public bool CanReclaimHsms =>
        HasConnections
        && !string.IsNullOrWhiteSpace(SelectedConnection)
        && (HsmsOwnershipCoordinator.Current?.IsMcpOwnerHint ?? false);

    /// <summary>
    /// Rebuilds the owner chip text from the shared coordinator and re-raises the yield and reclaim
    /// flags. It is called on coordinator events, at construction, and at the end of every
    /// completed status refresh.
    /// </summary>
    public void RefreshHsmsOwnerChip()
    {
        var coord = HsmsOwnershipCoordinator.Current;
        if (coord == null)
        {
            HsmsOwnerChipText = "HSMS owner: Idle";
            OnPropertyChanged(nameof(CanYieldToMcp));
            OnPropertyChanged(nameof(CanReclaimHsms));
            return;
        }

        // When this client has no live link, no other owner is hinted, and the coordinator still
        // names SecsHost as owner, ownership is released before the chip text is read. This keeps
        // the chip from showing a stale owner.
        if (!IsConnectionActive && !coord.IsMcpOwnerHint
            && string.Equals(coord.OwnerChipLabel, "SecsHost", StringComparison.OrdinalIgnoreCase))
        {
            coord.MarkIdle();
        }

        // For example, owner label SecsHost with the pipe connected gives the chip text "HSMS
        // owner: SecsHost (MCP linked)".
        var mcpLink = coord.IsMcpPipeConnected ? " (MCP linked)" : string.Empty;
        HsmsOwnerChipText = $"HSMS owner: {coord.OwnerChipLabel}{mcpLink}";
        OnPropertyChanged(nameof(CanYieldToMcp));
        OnPropertyChanged(nameof(CanReclaimHsms));
    }

    /// <summary>
    /// Holds unique device names from the backend, sorted and compared case-insensitively.
    /// MarkLiveConnected can append a name the backend did not list.
    /// </summary>
    public ObservableCollection<string> Connections { get; } = new();
    public ObservableCollection<MessageTemplateSample> Templates { get; } = new();
    public ObservableCollection<LogEntry> LogEntries { get; } = new();
    public ObservableCollection<LogEntry> HostMessages { get; } = new(); // H2E messages
    public ObservableCollection<LogEntry> EquipmentMessages { get; } = new(); // E2H messages
    public ObservableCollection<LogEntry> StaggeredMessages { get; } = new(); // Combined staggered view
    /// <summary>
    /// Rebuilt from HostMessages and EquipmentMessages by UpdateStaggeredMessages after every
    /// logged traffic entry.
    /// </summary>
    public ObservableCollection<MessagePair> MessagePairs { get; } = new(); // Message pairs for display

    /// <summary>
    /// One row of the paired view. UpdateStaggeredMessages fills exactly one of the two sides and
    /// leaves the other null.
    /// </summary>
    public class MessagePair
    {
        public LogEntry? HostMessage { get; set; }
        public LogEntry? EquipmentMessage { get; set; }
    }
    
    // Store all saved messages grouped by stream/function
    private readonly Dictionary<string, List<SecsMessageDto>> _savedMessagesByTemplate = new();
    
    /// <summary>
    /// Each change re-runs TemplateFilter over every template through the view refresh.
    /// </summary>
    public string TemplateSearchText
    {
        get => _templateSearchText;
        set
        {
            if (value != _templateSearchText)
            {
                _templateSearchText = value;
                OnPropertyChanged(nameof(TemplateSearchText));
                FilteredTemplates?.Refresh();
            }
        }
    }

    /// <summary>
    /// Each change re-runs LogEntryFilter, which matches this text against LogLevel names.
    /// </summary>
    public string SelectedLogLevel
    {
        get => _selectedLogLevel;
        set
        {
            if (value != _selectedLogLevel)
            {
                _selectedLogLevel = value;
                OnPropertyChanged(nameof(SelectedLogLevel));
                FilteredLogEntries?.Refresh();
            }
        }
    }

    public bool IsLogExpanded
    {
        get => _isLogExpanded;
        set
        {
            if (value != _isLogExpanded)
            {
                _isLogExpanded = value;
                OnPropertyChanged(nameof(IsLogExpanded));
            }
        }
    }

    public bool AutoScrollLog
    {
        get => _autoScrollLog;
        set
        {
            if (value != _autoScrollLog)
            {
                _autoScrollLog = value;
                OnPropertyChanged(nameof(AutoScrollLog));
            }
        }
    }

    /// <summary>
    /// Controls Abort and Send availability: Abort is enabled only while a send runs, and CanSend
    /// refuses a second send until this turns false.
    /// </summary>
    public bool IsSending
    {
        get => _isSending;
        private set
        {
            if (value == _isSending) return;
            _isSending = value;
            OnPropertyChanged(nameof(IsSending));
            (AbortSendCommand as RelayCommand)?.RaiseCanExecuteChanged();
            (SendCommand as AsyncRelayCommand)?.RaiseCanExecuteChanged();
        }
    }

    public ICommand SendCommand { get; }
    public ICommand AbortSendCommand { get; }
    public ICommand SaveAsMessageCommand { get; }
    public ICommand ClearLogCommand { get; }
    public ICommand ExportLogCommand { get; }
    public ICommand ToggleLogExpandedCommand { get; }
    public ICommand ViewMessageCommand { get; }

    /// <summary>
    /// Creates the commands first, because later steps raise IsConnectionActive or selection
    /// changes, and those call RaiseCanExecuteChanged on them. It then wires the ownership chip,
    /// the views, SignalR and log scrolling. Finally it starts the backend load without awaiting
    /// it, so the constructor returns before any data arrives.
    /// </summary>
    public MessageWorkspaceViewModel()
    {
        // Send runs only when CanSend agrees, Abort is tied to IsSending, and Save needs only a
        // selected template.
        SendCommand = new AsyncRelayCommand(async parameter => await SendAsync(parameter), CanSend);
        AbortSendCommand = new RelayCommand(_ => AbortSend(), _ => IsSending);
        SaveAsMessageCommand = new AsyncRelayCommand(async parameter => await SaveAsMessageAsync(parameter), CanSaveAsMessage);
        ClearLogCommand = new RelayCommand(_ => ClearLog());
        ExportLogCommand = new RelayCommand(_ => ExportLog());
        ToggleLogExpandedCommand = new RelayCommand(_ => IsLogExpanded = !IsLogExpanded);
        ViewMessageCommand = new RelayCommand(ViewMessage);

        // Subscribes only if a coordinator exists at construction time. A coordinator created
        // later raises no events here, although RefreshHsmsOwnerChip reads Current afresh each
        // time.
        if (HsmsOwnershipCoordinator.Current is { } ownershipCoord)
        {
            ownershipCoord.OwnerStateChanged += (_, _) => RefreshHsmsOwnerChip();
        }

        RefreshHsmsOwnerChip();

        // Initialize filtered view for templates with grouping
        FilteredTemplates = CollectionViewSource.GetDefaultView(Templates);
        // Grouping runs StreamFunctionGroupConverter over the StreamFunction text. When the view
        // is a ListCollectionView, the custom comparer sets the order of templates and groups.
        FilteredTemplates.Filter = TemplateFilter;
        
        // Apply grouping by StreamFunction
        FilteredTemplates.GroupDescriptions.Add(new PropertyGroupDescription(
            "StreamFunction", 
            new StreamFunctionGroupConverter()));
        
        // Set sort order for groups using a comparer
        if (FilteredTemplates is ListCollectionView listView)
        {
            listView.CustomSort = new Helpers.StreamFunctionComparer();
        }

        // Initialize filtered view for log entries
        FilteredLogEntries = CollectionViewSource.GetDefaultView(LogEntries);
        FilteredLogEntries.Filter = LogEntryFilter;

        // Initialize SignalR connection
        _signalRService.MessageReceived += OnSignalRMessageReceived;
        // Fire-and-forget: a failed start is logged by InitializeSignalRAsync, and the workspace
        // keeps working without live traffic.
        _ = InitializeSignalRAsync();

        // With auto-scroll on, each add schedules a LogEntries change notice 50 ms later on the UI
        // dispatcher. The delay continuation runs off the UI thread, so the notice is marshalled
        // back. Clears and removals do not trigger it.
        LogEntries.CollectionChanged += (s, e) =>
        {
            if (AutoScrollLog && e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                // Scroll to bottom when new items are added
                _ = Task.Delay(50).ContinueWith(__ =>
                {
                    Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Trigger scroll by raising property changed on LogEntries
                        OnPropertyChanged(nameof(LogEntries));
                    }));
                });
            }
        };

        // The old connections file is removed synchronously before the backend load starts.
        MigrateAwayFromLegacyConnectionsFile();
        // Not awaited; LoadFromBackendAsync writes its own errors to the log.
        _ = LoadFromBackendAsync();
    }

    /// <summary>
    /// Fetches every saved message, indexes each by id and groups them under an
    /// S{stream}F{function} key; stream 2, function 13 goes under S2F13. Only the keys seen in this
    /// load are replaced, so a key from an earlier load that no longer appears keeps its old list.
    /// </summary>
    private async Task LoadAllSavedMessagesAsync()
    {
        try
        {
            // Load all saved messages from backend
            var allMessages = await _backend.GetMessagesAsync();
            
            // Group by stream/function
            var messagesGrouped = new Dictionary<string, List<SecsMessageDto>>();
            
            foreach (var msg in allMessages)
            {
                var key = $"S{msg.StreamNumber}F{msg.FunctionNumber}";
                if (!messagesGrouped.ContainsKey(key))
                    messagesGrouped[key] = new List<SecsMessageDto>();
                messagesGrouped[key].Add(msg);
                
                // Also store by message ID for quick lookup
                _messagesById[msg.Id] = msg;
            }
            
            // Store by stream/function key
            foreach (var kvp in messagesGrouped)
            {
                _savedMessagesByTemplate[kvp.Key] = kvp.Value;
            }
        }
        catch (Exception ex)
        {
            // Log error but don't fail the UI load
            AppendLogLine($">> Error loading saved messages: {ex.Message}");
        }
    }
    
    /// <summary>
    /// Looks up by template name first, which is where SaveAsMessageAsync files new saves, then by
    /// the stream/function key filled at load. It returns the stored list itself, so a caller that
    /// changes it changes the cache. A new empty list is returned when nothing matches.
    /// </summary>
    public List<SecsMessageDto> GetSavedMessagesForTemplate(MessageTemplateSample? template)
    {
        if (template == null)
            return new List<SecsMessageDto>();

        if (_savedMessagesByTemplate.TryGetValue(template.Name, out var byName))
            return byName;

        // Fall back to stream/function key (e.g. "S1F1")
        var key = template.StreamFunction;
        if (_savedMessagesByTemplate.TryGetValue(key, out var byStreamFunction))
            return byStreamFunction;

        return new List<SecsMessageDto>();
    }
    
    /// <summary>
    /// Deletes on the backend first. Only after that succeeds are the id map and both list keys
    /// (template name and stream/function) purged. A backend failure is logged and shown in a
    /// message box, and local state is left untouched.
    /// </summary>
    public async Task DeleteSavedMessageAsync(SecsMessageDto message, MessageTemplateSample? template)
    {
        if (message == null) return;
        
        try
        {
            AppendLogLine($">> [{DateTime.Now:HH:mm:ss}] Deleting message '{message.Name}'...");
            
            // Delete from backend
            await _backend.DeleteMessageAsync(message.Id);
            
            // Remove from local collections
            _messagesById.Remove(message.Id);
            
            // Remove from template saved messages
            if (template != null)
            {
                var templateName = template.Name;
                if (_savedMessagesByTemplate.ContainsKey(templateName))
                {
                    _savedMessagesByTemplate[templateName].RemoveAll(m => m.Id == message.Id);
                    
                    // Check if template still has messages
                    if (_savedMessagesByTemplate[templateName].Count == 0)
                    {
                        // HasSavedMessages is cleared only when the name-keyed list empties; the
                        // stream/function list is not consulted for the flag.
                        template.HasSavedMessages = false;
                    }
                }
                
                var streamFunction = template.StreamFunction;
                if (_savedMessagesByTemplate.ContainsKey(streamFunction))
                {
                    _savedMessagesByTemplate[streamFunction].RemoveAll(m => m.Id == message.Id);
                }
            }
            
            AppendLogLine($">> Message deleted successfully: {message.Name}");
        }
        catch (Exception ex)
        {
            AppendLogLine($">> Error deleting message: {ex.Message}");
            MessageBox.Show($"Error deleting message: {ex.Message}", "Delete Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
    
    /// <summary>
    /// Loads a saved message into the editor. It picks the template, fetches the full message with
    /// values from the backend, and selects the template, which rebuilds the grid from its
    /// skeleton. Then, on the UI thread, it rebuilds or fills the parameter rows by label. Every
    /// failure path returns quietly with only a debug trace.
    /// </summary>
    public async Task LoadSavedMessageIntoEditorAsync(SecsMessageDto savedMessage, MessageTemplateSample? clickedTemplate = null)
    {
        if (savedMessage == null)
        {
            System.Diagnostics.Debug.WriteLine("⚠️ [LoadSavedMessageIntoEditorAsync] savedMessage is null, returning");
            return;
        }
        
        System.Diagnostics.Debug.WriteLine($"🔄 [LoadSavedMessageIntoEditorAsync] Loading message ID {savedMessage.Id}: '{savedMessage.Name}' (S{savedMessage.StreamNumber}F{savedMessage.FunctionNumber})");
        
        try
        {
            // Find the template that matches this saved message
            // Use the clickedTemplate if provided (to support multiple templates for same stream/function)
            MessageTemplateSample? template;
            // An explicit template wins because several templates can share one stream/function.
            // Otherwise the first template with the same S/F text is used.
            if (clickedTemplate != null)
            {
                template = clickedTemplate;
                System.Diagnostics.Debug.WriteLine($"✅ [LoadSavedMessageIntoEditorAsync] Using clicked template: '{template.Name}'");
            }
            else
            {
                // Fallback: find first template matching stream/function
                var streamFunction = $"S{savedMessage.StreamNumber}F{savedMessage.FunctionNumber}";
                template = Templates.FirstOrDefault(t => t.StreamFunction == streamFunction);
                System.Diagnostics.Debug.WriteLine($"⚠️ [LoadSavedMessageIntoEditorAsync] No clicked template provided, using first match: '{template?.Name ?? "null"}'");
            }
            
            if (template == null)
            {
                System.Diagnostics.Debug.WriteLine("❌ [LoadSavedMessageIntoEditorAsync] Template is null, returning");
                return;
            }
            
            System.Diagnostics.Debug.WriteLine($"✅ [LoadSavedMessageIntoEditorAsync] Found template: '{template.Name}' (ID: {template.Id})");
            
            // Load the full message with all values from backend
            var fullMessage = await _backend.GetMessageAsync(savedMessage.Id);
            if (fullMessage == null)
            {
                System.Diagnostics.Debug.WriteLine("❌ [LoadSavedMessageIntoEditorAsync] Failed to load full message from backend, returning");
                return;
            }
            
            System.Diagnostics.Debug.WriteLine($"📥 [LoadSavedMessageIntoEditorAsync] Loaded message ID {savedMessage.Id}: '{fullMessage.Name}'");
            System.Diagnostics.Debug.WriteLine($"📥 [LoadSavedMessageIntoEditorAsync] Value bodies count: {fullMessage.Value?.Count ?? 0}");
            if (fullMessage.Value != null)
            {
                foreach (var body in fullMessage.Value)
                {
                    System.Diagnostics.Debug.WriteLine($"📥 [LoadSavedMessageIntoEditorAsync]   - Label: '{body.Label}', Value: '{FormatSavedValue(body.Value, body.DataType)}', DataType: '{body.DataType}'");
                }
            }

            // Select the template first (this will create parameter placeholders)
            SelectedTemplate = template;
            
            // Wait a bit for UI to update with placeholder parameters
            await Task.Delay(300);
            
            // SelectedTemplate was set just above and followed by a 300 ms pause. Selecting the
            // template that is already selected does not rebuild the rows.
            System.Diagnostics.Debug.WriteLine($"📊 [LoadSavedMessageIntoEditorAsync] Parameters count after template selection: {Parameters.Count}");

            // Update parameter values on UI thread
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                System.Diagnostics.Debug.WriteLine($"🎯 [LoadSavedMessageIntoEditorAsync] On UI thread. Parameters count: {Parameters.Count}");
                
                // If we have value bodies from saved message, reconstruct the entire parameter structure
                // This handles cases where lists have no items - we want to show the structure even if empty
                if (fullMessage.Value != null && fullMessage.Value.Count > 0)
                {
                    // Check if we need to rebuild parameters (either empty or have placeholder values)
                    bool needsRebuild = Parameters.Count == 0 || 
                                       Parameters.All(p => string.IsNullOrEmpty(p.Value));
                    
                    // The rows are rebuilt when the grid is empty or every row still has an empty
                    // value, meaning only placeholders. If any row already holds a value, the
                    // existing rows are kept and only matched values are written.
                    if (needsRebuild)
                    {
                        System.Diagnostics.Debug.WriteLine($"🔨 [LoadSavedMessageIntoEditorAsync] Rebuilding parameters from saved message (Count: {Parameters.Count})");
                        Parameters.Clear();
                        
                        foreach (var body in fullMessage.Value.OrderBy(b => b.OrderPosition))
                        {
                            // Each top-level body is expanded by BuildParameterFromValue, which
                            // flattens container lists into their items.
                            BuildParameterFromValue(body, 0);
                        }
                        
                        System.Diagnostics.Debug.WriteLine($"✅ [LoadSavedMessageIntoEditorAsync] Rebuilt {Parameters.Count} top-level parameters");
                    }
                    else
                    {
                        System.Diagnostics.Debug.WriteLine($"⚠️ [LoadSavedMessageIntoEditorAsync] Parameters already loaded (Count: {Parameters.Count}), will update values");
                    }
                }
                
                // Now update values
                if (fullMessage.Value != null && Parameters.Count > 0)
                {
                    var currentCount = Parameters.Count;
                    System.Diagnostics.Debug.WriteLine($"🔍 [LoadSavedMessageIntoEditorAsync] Saved message has {fullMessage.Value.Count} value bodies, Current parameters: {currentCount}");
                    
                    // Extract all values from saved message into a dictionary for easy lookup
                    var savedValueMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    // The map receives both plain and parent-prefixed labels, so a nested value
                    // can match a row named either way.
                    ExtractSavedMessageValues(fullMessage.Value, savedValueMap);
                    
                    System.Diagnostics.Debug.WriteLine($"🔍 [LoadSavedMessageIntoEditorAsync] Extracted {savedValueMap.Count} values from saved message");
                    
                    // Match current parameters with saved values using label matching
                    int updatedCount = 0;
                    // Each row is matched first by its name cut at " (", then by its full name,
                    // both case-insensitive through the map's comparer. For example, row "ECID
                    // (U4)" looks up "ECID". Rows without a match keep their current value.
                    foreach (var param in Parameters.ToList())
                    {
                        // Extract label from parameter name (remove type suffix if present)
                        var paramLabel = param.Name;
                        if (paramLabel.Contains(" ("))
                        {
                            var index = paramLabel.IndexOf(" (");
                            paramLabel = paramLabel.Substring(0, index);
                        }
                        
                        // Try to find matching saved value
                        if (savedValueMap.TryGetValue(paramLabel, out var savedValue))
                        {
                            param.Value = savedValue;
                            updatedCount++;
                            System.Diagnostics.Debug.WriteLine($"✅ [LoadSavedMessageIntoEditorAsync] Matched '{paramLabel}' -> '{savedValue}'");
                        }
                        else
                        {
                            // Try exact match on full name
                            if (savedValueMap.TryGetValue(param.Name, out var savedValue2))
                            {
                                param.Value = savedValue2;
                                updatedCount++;
                                System.Diagnostics.Debug.WriteLine($"✅ [LoadSavedMessageIntoEditorAsync] Matched '{param.Name}' -> '{savedValue2}'");
                            }
                            else
                            {
                                System.Diagnostics.Debug.WriteLine($"❌ [LoadSavedMessageIntoEditorAsync] No match found for parameter '{param.Name}' (tried label: '{paramLabel}')");
                            }
                        }
                    }
                    
                    System.Diagnostics.Debug.WriteLine($"✅ [LoadSavedMessageIntoEditorAsync] Matched {updatedCount} out of {currentCount} parameters");
                }
                else if (fullMessage.Value == null || fullMessage.Value.Count == 0)
                {
                    System.Diagnostics.Debug.WriteLine($"⚠️ [LoadSavedMessageIntoEditorAsync] Saved message has no value bodies ({fullMessage.Value?.Count ?? 0})");
                }
                else
                {
                    System.Diagnostics.Debug.WriteLine($"⚠️ [LoadSavedMessageIntoEditorAsync] No parameters available to update (Count: {Parameters.Count})");
                }
                
                // Force UI refresh - notify that parameters collection changed
                OnPropertyChanged(nameof(Parameters));
                
                // Force ParametersGrid to refresh by temporarily removing and re-adding items
                var tempList = Parameters.ToList();
                // Removing and re-adding every row makes the grid rebuild its rows. The same row
                // objects are kept, so the values written above survive.
                Parameters.Clear();
                foreach (var param in tempList)
                {
                    Parameters.Add(param);
                }
                
                // Also notify each parameter changed to force UI update
                foreach (var param in Parameters)
                {
                    // Writes each row's value back to itself so that bound cells read it again.
                    var currentValue = param.Value;
                    param.Value = currentValue; // Trigger property changed
                }
                
                System.Diagnostics.Debug.WriteLine($"💾 [LoadSavedMessageIntoEditorAsync] Final parameter count: {Parameters.Count}");
            });
        }
        catch (Exception ex)
        {
            // Any exception, including a failed backend fetch, ends the load with only a debug
            // trace. The grid may then still hold the template placeholders.
            System.Diagnostics.Debug.WriteLine($"❌ [LoadSavedMessageIntoEditorAsync] Exception: {ex.GetType().Name}: {ex.Message}");
        }
    }

    /// <summary>
    /// Turns one saved body into editor rows, appending to Parameters in depth-first order. A
    /// top-level L whose label is empty or contains "List" or "Vector" gets no row of its own; only
    /// its items become rows. Any other L gets a row and is then followed by one row per nested
    /// item, all at the same flat level. Malformed nested JSON is skipped silently.
    /// </summary>
    private void BuildParameterFromValue(SecsMessageBodyDto body, int depth = 0)
    {
        // Top-level list containers are flattened: only their items become parameters.
        if (body.DataType == "L" && depth == 0
            && ((body.Label?.Contains("List") ?? false)
                || (body.Label?.Contains("Vector") ?? false)
                || string.IsNullOrEmpty(body.Label)))
        {
            // Nested items arrive as a JsonElement array and are re-read as bodies with
            // case-insensitive property names. Any other value shape makes the container produce
            // no rows at all.
            if (body.Value is JsonElement containerElement && containerElement.ValueKind == JsonValueKind.Array)
            {
                try
                {
                    var items = JsonSerializer.Deserialize<List<SecsMessageBodyDto>>(
                        containerElement.GetRawText(),
                        new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                    if (items != null)
                    {
                        foreach (var item in items.OrderBy(b => b.OrderPosition))
                            BuildParameterFromValue(item, depth + 1);
                    }
                }
                catch (Exception)
                {
                }
            }
            return;
        }

        // A row takes the body's label, or "Parameter n" from the order position when the label is
        // null. An L row's value comes from FormatSavedValue, which yields <list> unless the list
        // holds exactly one item.
        var parameter = new ParameterSample
        {
            Name = body.Label ?? $"Parameter {body.OrderPosition}",
            Type = body.DataType ?? "",
            Value = FormatSavedValue(body.Value, body.DataType),
            OrderPosition = body.OrderPosition
        };
        Parameters.Add(parameter);

        // Nested items are added after the list row itself at depth + 1. Below depth 0, every L,
        // including container-like ones, gets its own row.
        if (body.DataType == "L" && body.Value is JsonElement listElement && listElement.ValueKind == JsonValueKind.Array)
        {
            try
            {
                var nestedBodies = JsonSerializer.Deserialize<List<SecsMessageBodyDto>>(
                    listElement.GetRawText(),
                    new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                if (nestedBodies != null)
                {
                    foreach (var nested in nestedBodies.OrderBy(b => b.OrderPosition))
                        BuildParameterFromValue(nested, depth + 1);
                }
            }
            catch
            {
            }
        }
    }
    
    /// <summary>
    /// Walks bodies in order-position order and records each value under its cleaned label (text
    /// before " (", trimmed). When different, it also records the value under the full label, which
    /// carries the parent's cleaned label as prefix. An empty value only fills a missing key, while
    /// a later non-empty value overwrites an earlier one.
    /// </summary>
    private void ExtractSavedMessageValues(List<SecsMessageBodyDto> bodies, Dictionary<string, string> values, string prefix = "")
    {
        if (bodies == null) return;
        
        foreach (var body in bodies.OrderBy(b => b.OrderPosition))
        {
            var label = body.Label ?? "";
            // For example, child RPTID inside a list labelled "Report (L)" is stored as RPTID and
            // Report.RPTID. The parent itself is stored as Report and as "Report (L)".
            var fullLabel = string.IsNullOrEmpty(prefix) ? label : $"{prefix}.{label}";
            
            // Get the actual value - preserve all types
            var valueStr = FormatSavedValue(body.Value, body.DataType);
            
            System.Diagnostics.Debug.WriteLine($"🔍 [ExtractSavedMessageValues] Processing: Label='{label}', FullLabel='{fullLabel}', DataType='{body.DataType}', Value='{valueStr}', RawValue='{body.Value}'");
            
            // Store value with label (no duplicate key - use clean label only)
            var cleanLabel = label;
            if (cleanLabel.Contains(" ("))
            {
                var index = cleanLabel.IndexOf(" (");
                cleanLabel = cleanLabel.Substring(0, index);
            }
            cleanLabel = cleanLabel.Trim();
            
            if (!string.IsNullOrEmpty(cleanLabel))
            {
                // Only overwrite if new value is not empty or if key doesn't exist
                if (!values.ContainsKey(cleanLabel) || !string.IsNullOrEmpty(valueStr))
                {
                    values[cleanLabel] = valueStr;
                }
            }
            
            // Also store with full label (only if different from clean label)
            if (!string.IsNullOrEmpty(fullLabel) && fullLabel != cleanLabel)
            {
                // Only overwrite if new value is not empty or if key doesn't exist
                if (!values.ContainsKey(fullLabel) || !string.IsNullOrEmpty(valueStr))
                {
                    values[fullLabel] = valueStr;
                }
            }
            
            // Handle nested lists - check if it's a list and recursively process nested values
            if (body.DataType == "L" || body.DataType == "List")
            {
                // Handle JsonElement list
                if (body.Value is JsonElement listElement && listElement.ValueKind == JsonValueKind.Array)
                {
                    try
                    {
                        // Try to deserialize as List<SecsMessageBodyDto>
                        var nestedBodies = System.Text.Json.JsonSerializer.Deserialize<List<SecsMessageBodyDto>>(
                            listElement.GetRawText(),
                            new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                        
                        if (nestedBodies != null && nestedBodies.Count > 0)
                        {
                            System.Diagnostics.Debug.WriteLine($"🔍 [ExtractSavedMessageValues] Found nested list '{label}' with {nestedBodies.Count} items");
                            ExtractSavedMessageValues(nestedBodies, values, cleanLabel);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed nested read is traced and also written to the visible log.
                        // DetermineLogLevel classifies that line as Warning.
                        System.Diagnostics.Debug.WriteLine($"⚠️ [ExtractSavedMessageValues] Failed to deserialize list '{label}': {ex.Message}");
                        AppendLogLine($">> Warning: Could not deserialize list for '{label}': {ex.Message}");
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Converts a stored value into editor text. JSON strings stay as they are except for binary
    /// types, and numbers keep their raw JSON text. Booleans become true/false, a one-item array is
    /// unwrapped recursively, and any other array becomes &lt;list&gt;. A null value gives an empty
    /// string.
    /// </summary>
    private string FormatSavedValue(object? value, string? dataType = null)
    {
        if (value == null) return string.Empty;

        // Handle JsonElement properly
        if (value is JsonElement jsonElement)
        {
            switch (jsonElement.ValueKind)
            {
                case JsonValueKind.String:
                    var strValue = jsonElement.GetString() ?? string.Empty;
                    // For Binary type, show the first byte of base64 content; otherwise keep the raw string
                    if (dataType == "Bi" || dataType == "B" || dataType == "Binary")
                    {
                        if (!string.IsNullOrEmpty(strValue))
                        {
                            try
                            {
                                var bytes = Convert.FromBase64String(strValue);
                                if (bytes.Length > 0)
                                    return bytes[0].ToString();
                            }
                            catch
                            {
                                // Not base64 - return the raw string as-is
                            }
                        }
                    }
                    return strValue;
                case JsonValueKind.Number:
                    return jsonElement.GetRawText();
                case JsonValueKind.Array:
                    // For example, [5] with type U4 returns 5, while [5,6] returns <list>. A
                    // failure while unwrapping is traced and also ends in <list>.
                    try
                    {
                        // If it's an array with one item, extract the item
                        if (jsonElement.GetArrayLength() == 1)
                        {
                            return FormatSavedValue(jsonElement[0], dataType);
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Debug.WriteLine($"⚠️ [FormatSavedValue] Error formatting array: {ex.Message}");
                    }
                    return "<list>";
                case JsonValueKind.True:
                    return "true";
                case JsonValueKind.False:
                    return "false";
                default:
                    return jsonElement.GetRawText();
            }
        }

        // Handle byte arrays
        if (value is byte[] bytes1)
        {
            // A one-byte array shows as its decimal value. Longer or empty arrays become base64
            // text, so an empty array yields an empty string.
            if (bytes1.Length == 1)
                return bytes1[0].ToString();
            return Convert.ToBase64String(bytes1);
        }

        // Other CLR values use ToString, and a null from ToString becomes an empty string.
        return value.ToString() ?? string.Empty;
    }

    /// <summary>
    /// Starts the SignalR hub connection once. On failure it only logs two lines and leaves the
    /// handler attached.
    /// </summary>
    private async Task InitializeSignalRAsync()
    {
        try
        {
            await _signalRService.StartAsync();
            AppendLogLine(">> SignalR connected - monitoring for equipment messages");
        }
        catch (Exception ex)
        {
            AppendLogLine($">> SignalR connection failed: {ex.Message}");
            AppendLogLine(">> Equipment messages will not be displayed in real-time");
        }
    }

    /// <summary>
    /// Turns a pushed traffic line into an activity-log entry. Only the Rx (equipment to host) and
    /// Tx (host to equipment) directions are kept, and lines without an S&lt;n&gt;F&lt;n&gt; token
    /// are dropped. For example, "S1F0(12) [TID:3]" yields stream/function S1F0, TID 3 and content
    /// 12.
    /// </summary>
    private void OnSignalRMessageReceived(string direction, string message, string timestamp)
    {
        // Parse direction
        MessageDirection msgDirection;
        string directionText;
        
        if (direction == "Rx")
        {
            msgDirection = MessageDirection.Equipment; // E2H
            directionText = "Equipment → Host";
        }
        else if (direction == "Tx")
        {
            msgDirection = MessageDirection.Host; // H2E
            directionText = "Host → Equipment";
        }
        else
        {
            return; // Unknown direction
        }

        // Try to extract stream and function from message
        // Format: "S1F0(12) [TID:3]" or similar
        var streamFuncMatch = Regex.Match(message, @"S(\d+)F(\d+)");
        if (!streamFuncMatch.Success)
            return; // Can't parse message, skip

        var stream = streamFuncMatch.Groups[1].Value;
        var func = streamFuncMatch.Groups[2].Value;
        var streamFunction = $"S{stream}F{func}";
        
        // Extract TID if available
        var tidMatch = Regex.Match(message, @"TID:(\d+)");
        // The TID falls back to N/A when the line has no TID:n token.
        var tid = tidMatch.Success ? tidMatch.Groups[1].Value : "N/A";
        
        // Extract content inside the parentheses if available
        var contentMatch = Regex.Match(message, @"\((.+)\)");
        // The content pattern is greedy, so it spans from the first "(" to the last ")" in the
        // line. Without parentheses the content is empty.
        var content = contentMatch.Success ? contentMatch.Groups[1].Value : "";

        // Build detailed info string using shared helper for consistent formatting
        var detailedInfo = SecsDisplayFormatHelper.BuildMessageDetails(
            streamFunction, 
            timestamp,
            directionText,
            tid,
            content);

        // SignalR handlers can run off the UI thread, and the log collections are UI-bound, so
        // appending is marshalled to the dispatcher. With no running application the message is
        // dropped.
        Application.Current?.Dispatcher.InvokeAsync(() =>
        {
            AppendMessageLog(streamFunction, msgDirection, detailedInfo, timestamp);
            AppendLogLine($">> [{timestamp}] {directionText} message: {streamFunction}");
        });
    }

    /// <summary>
    /// Keeps a template when the search text is blank, or when it appears case-insensitively in the
    /// name, description, stream/function or direction; "h→e" matches every H→E template.
    /// Description and Direction are dereferenced, so both must be non-null. Objects that are not
    /// templates are hidden.
    /// </summary>
    private bool TemplateFilter(object obj)
    {
        if (obj is not MessageTemplateSample template)
            return false;

        // Text search filter
        if (!string.IsNullOrWhiteSpace(TemplateSearchText))
        {
            var searchLower = TemplateSearchText.ToLowerInvariant();
            bool nameMatch = template.Name.ToLowerInvariant().Contains(searchLower);
            bool descMatch = template.Description.ToLowerInvariant().Contains(searchLower);
            bool functionMatch = template.StreamFunction.ToLowerInvariant().Contains(searchLower);
            bool directionMatch = template.Direction.ToLowerInvariant().Contains(searchLower);

            if (!nameMatch && !descMatch && !functionMatch && !directionMatch)
                return false;
        }

        return true;
    }

    /// <summary>
    /// An Info or empty choice shows everything. Any other choice shows only entries of exactly
    /// that level, and a name that does not parse as LogLevel hides every entry. For example,
    /// Warning shows S9F5 entries and lines containing "warning", but not errors.
    /// </summary>
    private bool LogEntryFilter(object obj)
    {
        if (obj is not LogEntry entry)
            return false;

        // Level filter
        if (SelectedLogLevel != "Info" && !string.IsNullOrEmpty(SelectedLogLevel))
        {
            if (Enum.TryParse<LogLevel>(SelectedLogLevel, out var requestedLevel))
            {
                if (entry.Level != requestedLevel)
                    return false;
            }
            else
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Reloads all workspace data in a fixed order: connections, then the selected connection's
    /// status, then saved messages, then templates. Saved messages must load before templates
    /// because each template's HasSavedMessages flag is computed from them. A failing template is
    /// logged and skipped; a failure elsewhere stops the load with a log line and keeps whatever
    /// was loaded so far.
    /// </summary>
    private async Task LoadFromBackendAsync()
    {
        try
        {
            AppendLogLine(">> Loading data from backend...");
            var deviceNames = await _backend.GetConnectedDeviceNamesAsync();
            AppendLogLine($">> Found {deviceNames.Count} connection(s) in store.");

            // Keep the user's choice (and dropdown) while the list is rebuilt — never overwrite with a different device.
            var currentSelection = SelectedConnection;
            // The flag keeps any SelectedConnection assignment during the rebuild from starting a
            // status refresh. The single refresh runs after the rebuild.
            _suppressConnectionStatusRefresh = true;
            try
            {
                Connections.Clear();
                var seenConnectionNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // Blank names are dropped. Names differing only in case, such as Tool1 and TOOL1,
                // keep the first one met after sorting.
                foreach (var name in deviceNames.Where(x => !string.IsNullOrWhiteSpace(x)).OrderBy(x => x))
                {
                    if (seenConnectionNames.Add(name))
                        Connections.Add(name);
                }

                // The previous choice survives if it is still listed, taking the list's casing.
                // Otherwise the first connection is selected, or null when the list is empty.
                if (!string.IsNullOrEmpty(currentSelection)
                    && Connections.Any(c => string.Equals(c, currentSelection, StringComparison.OrdinalIgnoreCase)))
                {
                    _selectedConnection = Connections.First(c => string.Equals(c, currentSelection, StringComparison.OrdinalIgnoreCase));
                    OnPropertyChanged(nameof(SelectedConnection));
                }
                else
                {
                    _selectedConnection = Connections.FirstOrDefault();
                    OnPropertyChanged(nameof(SelectedConnection));
                }
            }
            finally
            {
                _suppressConnectionStatusRefresh = false;
            }

            // These flags derive from Connections and the selection without setters, so they are
            // raised here explicitly.
            OnPropertyChanged(nameof(HasConnections));
            OnPropertyChanged(nameof(CanConnectLive));
            OnPropertyChanged(nameof(CanDisconnectLive));

            if (Connections.Count == 0)
                AppendLogLine(">> No connections configured.");

            await RefreshConnectionStatusAsync();

            // Load saved messages first so templates can be flagged as having saved messages
            await LoadAllSavedMessagesAsync();

            // Load all templates by name
            Templates.Clear();
            var templateNames = await _backend.GetTemplateNamesAsync();
            AppendLogLine($">> Found {templateNames.Count} template(s) in database.");
            int loadedCount = 0;

            foreach (var templateName in templateNames.OrderBy(n => n))
            {
                try
                {
                    var template = await _backend.GetTemplateAsync(templateName);
                    if (template == null)
                    {
                        AppendLogLine($">> Warning: Could not load template details for '{templateName}'");
                        continue;
                    }
                    
                    // The template id packs stream and function: S1F13 gives (1 << 8) | 13 = 269.
                    // Names containing "-" are spread over 1..9999 using the string hash, so
                    // variants sharing a stream/function get different ids. String hashes differ
                    // between processes on .NET, so those ids hold only within one run.
                    var id = (template.StreamNumber << 8) | template.FunctionNumber;
                    if (template.Name.Contains("-"))
                    {
                        id = 1 + (id + (int)((uint)template.Name.GetHashCode() % 10000u)) % 9999;
                    }
                    
                    var direction = DetermineDirection(template.StreamNumber, template.FunctionNumber);
                    var description = GetMessageDescription(template.StreamNumber, template.FunctionNumber, template.Name);
                    var streamFunction = $"S{template.StreamNumber}F{template.FunctionNumber}";
                    
                    // The template is flagged if either its name key or its stream/function key
                    // holds at least one saved message.
                    bool hasSaved = (_savedMessagesByTemplate.ContainsKey(template.Name) && _savedMessagesByTemplate[template.Name].Count > 0) ||
                                   (_savedMessagesByTemplate.ContainsKey(streamFunction) && _savedMessagesByTemplate[streamFunction].Count > 0);

                    Templates.Add(new MessageTemplateSample
                    {
                        Id = id,
                        Name = template.Name,
                        StreamFunction = streamFunction,
                        Description = description,
                        Direction = direction,
                        HasSavedMessages = hasSaved
                    });

                    // The skeleton is filed under the negated id, which GetTemplateBody,
                    // SaveAsMessageAsync and SendAsync look up.
                    var messageId = -id;

                    // Convert template body dto to message body dto for _messagesById
                    var messageBodies = new List<SecsMessageBodyDto>();
                    // Builds a value-free copy of the template body. Roots come first, each
                    // followed by children whose ParentId equals the root's order position, then
                    // any body whose order position is not present yet. The final re-sort leaves
                    // the list ordered purely by OrderPosition.
                    if (template.Value != null)
                    {
                        // Root bodies, each followed by its direct children
                        foreach (var root in template.Value.Where(b => b.ParentId == null).OrderBy(b => b.OrderPosition).ToList())
                        {
                            messageBodies.Add(new SecsMessageBodyDto
                            {
                                Label = root.Label ?? string.Empty,
                                OrderPosition = root.OrderPosition,
                                DataType = root.DataType ?? string.Empty,
                                Value = null // Template has no values
                            });

                            foreach (var child in template.Value.Where(c => c.ParentId == root.OrderPosition).OrderBy(c => c.OrderPosition).ToList())
                            {
                                messageBodies.Add(new SecsMessageBodyDto
                                {
                                    Label = child.Label ?? string.Empty,
                                    OrderPosition = child.OrderPosition,
                                    DataType = child.DataType ?? string.Empty,
                                    Value = null
                                });
                            }
                        }

                        // Also add any bodies not reached above
                        foreach (var body in template.Value.OrderBy(b => b.OrderPosition).ToList())
                        {
                            if (!messageBodies.Any(b => b.OrderPosition == body.OrderPosition))
                            {
                                messageBodies.Add(new SecsMessageBodyDto
                                {
                                    Label = body.Label ?? string.Empty,
                                    OrderPosition = body.OrderPosition,
                                    DataType = body.DataType ?? string.Empty,
                                    Value = null
                                });
                            }
                        }
                        
                        // Re-sort to ensure correct order
                        messageBodies = messageBodies.OrderBy(b => b.OrderPosition).ToList();
                    }
                    
                    // ExpectsReply follows function parity: odd functions expect a reply, so F13
                    // is true and F14 is false.
                    var message = new SecsMessageDto
                    {
                        Id = messageId,
                        Name = template.Name,
                        StreamNumber = template.StreamNumber,
                        FunctionNumber = template.FunctionNumber,
                        ExpectsReply = template.FunctionNumber % 2 == 1,
                        Value = messageBodies
                    };

                    // This replaces any skeleton stored under the same id by an earlier load.
                    _messagesById[messageId] = message;
                    loadedCount++;
                }
                catch (Exception ex)
                {
                    AppendLogLine($">> Error loading template '{templateName}': {ex.Message}");
                }
            }
            
            AppendLogLine($">> Loaded {loadedCount} template(s) successfully.");

            // Selecting the first template refills the editor from its skeleton. With no templates
            // the selection becomes null and the existing rows stay.
            SelectedTemplate = Templates.FirstOrDefault();
            AppendLogLine($">> Data loaded: {Connections.Count} connection(s), {Templates.Count} template(s).");
        }
        catch (HttpRequestException httpEx)
        {
            AppendLogLine($">> Backend connection error: {httpEx.Message}");
            AppendLogLine(">> Make sure the backend is running on http://localhost:5205");
        }
        catch (Exception ex)
        {
            AppendLogLine($">> Error loading from backend: {ex.GetType().Name}: {ex.Message}");
            if (ex.InnerException != null)
            {
                AppendLogLine($">> Inner exception: {ex.InnerException.Message}");
            }
        }
    }

    /// <summary>
    /// Public entry point that reruns the full load. The current connection is kept when it is
    /// still listed.
    /// </summary>
    public Task ReloadAsync() => LoadFromBackendAsync();

    /// <summary>
    /// Called after a successful HSMS connect so the UI reflects the live device.
    /// </summary>
    public void MarkLiveConnected(string connectionName)
    {
        if (string.IsNullOrWhiteSpace(connectionName))
            return;

        // Adds the name if the backend list lacks it, then selects it with refresh suppressed. The
        // live state is set directly below instead of being asked of the backend.
        _suppressConnectionStatusRefresh = true;
        try
        {
            if (!Connections.Any(c => string.Equals(c, connectionName, StringComparison.OrdinalIgnoreCase)))
                Connections.Add(connectionName);

            _selectedConnection = Connections.First(c =>
                string.Equals(c, connectionName, StringComparison.OrdinalIgnoreCase));
            OnPropertyChanged(nameof(SelectedConnection));
        }
        finally
        {
            _suppressConnectionStatusRefresh = false;
        }

        IsConnectionActive = true;
        ConnectionStatus = "Connected";
        OnPropertyChanged(nameof(HasConnections));
        OnPropertyChanged(nameof(CanConnectLive));
        OnPropertyChanged(nameof(CanDisconnectLive));
    }

    /// <summary>
    /// Asks the backend for all devices and marks the selected one live if a same-named device
    /// (case-insensitive) reports connected. Each call takes a new generation number, and its
    /// result is discarded if another call started meanwhile or the selection changed. A backend
    /// error sets the status to Unknown and the connection to not live.
    /// </summary>
    public async Task RefreshConnectionStatusAsync()
    {
        var generation = Interlocked.Increment(ref _connectionStatusGeneration);
        var selected = SelectedConnection;
        if (string.IsNullOrWhiteSpace(selected))
        {
            if (generation != _connectionStatusGeneration)
                return;

            IsConnectionActive = false;
            ConnectionStatus = HasConnections ? "Not selected" : "No connections";
            OnPropertyChanged(nameof(CanConnectLive));
            OnPropertyChanged(nameof(CanDisconnectLive));
            return;
        }

        try
        {
            // ConfigureAwait(true) resumes on the calling context, so the setters below run on the
            // UI thread when the call starts there.
            var devices = await _backend.GetDevicesAsync().ConfigureAwait(true);

            // User may have changed the dropdown while the request was in flight — don't clobber it.
            if (generation != _connectionStatusGeneration)
                return;
            if (!string.Equals(SelectedConnection, selected, StringComparison.OrdinalIgnoreCase))
                return;

            var match = devices.FirstOrDefault(d =>
                string.Equals(d.Name, selected, StringComparison.OrdinalIgnoreCase));
            // A name missing from the device list counts as disconnected.
            IsConnectionActive = match?.IsConnected ?? false;
            ConnectionStatus = IsConnectionActive ? "Connected" : "Disconnected";
        }
        catch
        {
            // The error path also honours the generation check, so an old failure cannot overwrite
            // a newer result.
            if (generation != _connectionStatusGeneration)
                return;

            IsConnectionActive = false;
            ConnectionStatus = "Unknown";
        }

        // Reached after both success and error. The early returns for stale results skip these
        // notices and the chip refresh.
        OnPropertyChanged(nameof(CanConnectLive));
        OnPropertyChanged(nameof(CanDisconnectLive));
        OnPropertyChanged(nameof(CanYieldToMcp));
        RefreshHsmsOwnerChip();
    }

    /// <summary>
    /// Passes the template's stored skeleton, or null when none was stored, to the editor, which
    /// reports through AppendLogLine.
    /// </summary>
    private void ApplyTemplateToDetail(MessageTemplateSample template)
    {
        if (template == null) return;
        
        // Get template body from _messagesById if it exists
        var body = GetTemplateBody(template);
        
        // Use the parameter editor helper to apply the template
        _parameterEditor.ApplyTemplate(template.Name, template.StreamFunction, body, AppendLogLine);
    }

    /// <summary>
    /// Returns null for a template whose skeleton did not load, or for a template not built by
    /// LoadFromBackendAsync.
    /// </summary>
    private IReadOnlyList<SecsMessageBodyDto>? GetTemplateBody(MessageTemplateSample template)
    {
        // Template bodies are stored under the negated template ID
        var messageId = -template.Id;
        if (_messagesById.TryGetValue(messageId, out var message))
        {
            return message.Value;
        }
        return null;
    }

    /// <summary>
    /// Requires a template, a selected and live connection, and no send in progress. Stream 5 then
    /// allows only functions 3, 5, 7 and 10, stream 14 allows any function, and other streams allow
    /// only odd (primary) functions. For example, S1F13 passes and S1F14 does not.
    /// </summary>
    private bool CanSend(object? _)
    {
        if (SelectedTemplate == null || string.IsNullOrWhiteSpace(SelectedConnection))
            return false;

        if (!IsConnectionActive || IsSending)
            return false;

        var streamNum = ExtractStreamNumber(SelectedTemplate.StreamFunction);
        var functionNum = ExtractFunctionNumber(SelectedTemplate.StreamFunction);

        // Stream 5: only the host-sendable functions; Stream 14: any; otherwise primary (odd) functions.
        if (streamNum == 5)
            return functionNum is 3 or 5 or 7 or 10;
        if (streamNum == 14)
            return true;
        return functionNum % 2 == 1;
    }

    /// <summary>
    /// Parses the digits between S and F, so "S14F1" gives 14. Text that does not start with S, has
    /// no F, or has a stream above 255 gives 0.
    /// </summary>
    private static byte ExtractStreamNumber(string streamFunction)
    {
        if (streamFunction.StartsWith("S") && streamFunction.Contains("F"))
        {
            var parts = streamFunction.Substring(1).Split('F');
            if (parts.Length > 0 && byte.TryParse(parts[0], out byte stream))
                return stream;
        }
        return 0;
    }
    
    /// <summary>
    /// Takes the part after the first F, so "S14F1" gives 1. Non-numeric text or a function above
    /// 255 gives 0.
    /// </summary>
    private static byte ExtractFunctionNumber(string streamFunction)
    {
        if (streamFunction.Contains("F"))
        {
            var parts = streamFunction.Split('F');
            if (parts.Length > 1 && byte.TryParse(parts[1], out byte function))
                return function;
        }
        return 0;
    }

    private bool CanSaveAsMessage(object? _) => SelectedTemplate != null;

    /// <summary>
    /// Asks for a name on the UI thread, defaulting to the template name plus a timestamp. It
    /// builds body values from the current editor rows and creates the message on the backend. A
    /// cancelled dialog or blank name ends without logging.
    /// </summary>
    private async Task SaveAsMessageAsync(object? _)
    {
        if (SelectedTemplate == null)
            return;

        string? messageName = null;

        // Show input dialog to get message name
        await Application.Current.Dispatcher.InvokeAsync(() =>
        {
            var defaultName = $"{SelectedTemplate.Name} - {DateTime.Now:yyyy-MM-dd HH:mm:ss}";
            var dialog = new InputDialog(defaultName)
            {
                Owner = Application.Current.MainWindow
            };

            if (dialog.ShowDialog() == true)
            {
                messageName = dialog.MessageName;
            }
        });

        if (string.IsNullOrWhiteSpace(messageName))
            return;

        AppendLogLine($">> [{DateTime.Now:HH:mm:ss}] Saving template '{SelectedTemplate.Name}' as message '{messageName}'...");

        try
        {
            var templateMessageId = -SelectedTemplate.Id;
            // Stream, function and reply flag come from the stored skeleton, not from parsing the
            // template's text.
            if (!_messagesById.TryGetValue(templateMessageId, out var templateMessage))
            {
                AppendLogLine($">> Error: Template data not found for {SelectedTemplate.Name}");
                return;
            }

            // Convert parameter samples to message body DTOs (same logic as SendAsync)
            var messageBodies = _parameterEditor.BuildParameterValues(SelectedTemplate.StreamFunction, SelectedTemplate.Name);
            // For S2F13, the ECIDs typed in the editor are remembered so that a later S2F14 can be
            // shown against them.
            if (SelectedTemplate.StreamFunction == "S2F13")
                RememberLastS2F13Ecids();

            var messageToSave = new SecsMessageDto
            {
                Name = messageName,
                StreamNumber = templateMessage.StreamNumber,
                FunctionNumber = templateMessage.FunctionNumber,
                ExpectsReply = templateMessage.ExpectsReply,
                Value = messageBodies
            };

            // A null result means the backend did not create the message, and nothing is filed
            // locally.
            var savedMessage = await _backend.CreateMessageAsync(messageToSave);
            if (savedMessage != null)
            {
                // The message is filed under its backend id and the template name. The
                // stream/function key is not updated, so that list gains the message only on the
                // next full load.
                _messagesById[savedMessage.Id] = savedMessage;
                
                var templateName = SelectedTemplate.Name;
                if (!_savedMessagesByTemplate.ContainsKey(templateName))
                    _savedMessagesByTemplate[templateName] = new List<SecsMessageDto>();
                _savedMessagesByTemplate[templateName].Add(savedMessage);
                SelectedTemplate.HasSavedMessages = true;

                AppendLogLine($">> Message saved successfully: {messageName} (ID: {savedMessage.Id})");
            }
            else
            {
                AppendLogLine($">> Error saving message: backend rejected '{messageName}'");
            }
        }
        catch (Exception ex)
        {
            AppendLogLine($">> Error saving message: {ex.Message}");
        }
    }

    /// <summary>
    /// Cancels only a live send that is not yet cancelled. SendAsync may dispose the source at the
    /// same moment, so a disposed source is ignored.
    /// </summary>
    private void AbortSend()
    {
        if (_sendCts is { IsCancellationRequested: false })
        {
            AppendLogLine($">> [{DateTime.Now:HH:mm:ss}] Abort requested — canceling reply wait...");
            try { _sendCts.Cancel(); } catch (ObjectDisposedException) { }
        }
    }

    /// <summary>
    /// Sends the selected template to the selected connection. Ids of 10000 or more are sent
    /// directly by id; otherwise a temporary message is created from the skeleton plus the editor
    /// values, sent, and then deleted. The S5F3 EnableAll template takes its own path. The finally
    /// block clears IsSending and disposes the token source on every exit from the try, early
    /// returns included.
    /// </summary>
    private async Task SendAsync(object? _)
    {
        if (SelectedTemplate == null || string.IsNullOrWhiteSpace(SelectedConnection))
            return;

        if (!IsConnectionActive)
        {
            AppendLogLine($">> [{DateTime.Now:HH:mm:ss}] Cannot send — connection is disconnected.");
            return;
        }

        // Captured once, so a selection change during the awaits does not change what is sent or
        // where it goes.
        var template = SelectedTemplate;
        var connection = SelectedConnection;
        
        var streamNum = ExtractStreamNumber(template.StreamFunction);
        var functionNum = ExtractFunctionNumber(template.StreamFunction);
        
        // Equipment→Host only Stream 5 messages — the host may not send these.
        if (streamNum == 5 && (functionNum == 1 || functionNum == 4 || functionNum == 9 || functionNum == 11 || functionNum == 15))
        {
            // Refused before any token source is created, so IsSending stays false.
            AppendLogLine($">> [{DateTime.Now:HH:mm:ss}] Error: {template.StreamFunction} is an Equipment->Host message and cannot be sent.");
            AppendLogLine(">> This message is received from equipment. You can edit the reply (acknowledge) message instead.");
            return;
        }

        AppendLogLine($">> [{DateTime.Now:HH:mm:ss}] Sending {template.StreamFunction} ({template.Name}) to {connection}...");

        // Any leftover source is disposed before being replaced, so each send gets a fresh token.
        _sendCts?.Dispose();
        _sendCts = new CancellationTokenSource();
        var cancellationToken = _sendCts.Token;
        IsSending = true;

        // Formats the result block: message, error, response time in ms with one decimal (12.34
        // prints as 12.3), and the raw response. When the response text contains S<n>F<n>, it is
        // also recorded as an equipment reply in the activity log.
        void LogSendResult(SendMessageResultDto result)
        {
            var resultText = new StringBuilder();
            resultText.AppendLine($"   Result     : {result.Message}");
            if (!string.IsNullOrWhiteSpace(result.Error))
                resultText.AppendLine($"   Error      : {result.Error}");
            if (result.ResponseTime != null)
                resultText.AppendLine($"   Resp Time  : {result.ResponseTime:F1} ms");

            if (result.Response != null)
            {
                resultText.AppendLine($"   Response   :");
                resultText.AppendLine($"      {result.Response}");

                // Try to extract stream/function from response (e.g., "S1F12 <.. >")
                var responseText = result.Response.ToString() ?? "";
                var streamFuncMatch = Regex.Match(responseText, @"S(\d+)F(\d+)");
                if (streamFuncMatch.Success)
                {
                    var responseStreamFunc = $"S{streamFuncMatch.Groups[1].Value}F{streamFuncMatch.Groups[2].Value}";
                    LogEquipmentReply(responseStreamFunc, responseText, result.TransactionId?.ToString());
                }
            }

            AppendLogLine(resultText.ToString());
        }

        try
        {
            // The 10000 threshold separates saved-message ids from template ids; template ids
            // built from names with "-" fall in 1..9999.
            if (template.Id >= 10000)
            {
                // Saved message - send it directly
                var savedResult = await _backend.SendMessageAsync(template.Id, connection, cancellationToken);
                LogSentHostMessage(template.StreamFunction, template.Name, connection, savedResult);
                LogSendResult(savedResult);
            }
            else
            {
                // Standard template - create a temporary message first
                var templateMessageId = -template.Id;
                // The skeleton supplies the message structure; without it the send stops here and
                // nothing goes out.
                if (!_messagesById.TryGetValue(templateMessageId, out var message))
                {
                    AppendLogLine($">> Error: Template data not found for {template.Name}");
                    return;
                }

                // S5F3 enable-all uses enumeration (empty ALID list) to avoid catalog schema mismatches.
                if (template.Name.Contains("EnableAll") && template.StreamFunction == "S5F3")
                {
                    // The enable-all path logs its own results, so only the status texts are
                    // updated before returning.
                    await EnableAllAlarmsByEnumerationAsync(connection, cancellationToken);
                    LastSendStatus = $"Last send: {DateTime.Now:HH:mm:ss}";
                    ConnectionStatus = $"Connection: {connection}";
                    return;
                }

                // Convert parameter samples to message body DTOs with proper nesting support
                var messageBodies = _parameterEditor.BuildParameterValues(template.StreamFunction, template.Name);
                if (template.StreamFunction == "S2F13")
                    RememberLastS2F13Ecids();
                
                AppendLogLine($">> Creating message from template '{template.Name}'...");
                // The backend builds the message from the template structure (order, type and
                // label only) plus the editor values. A null result stops the send before anything
                // goes out.
                var createdMessage = await _backend.CreateMessageFromTemplateAsync(new SecsTemplateDto
                {
                    Name = template.Name,
                    StreamNumber = message.StreamNumber,
                    FunctionNumber = message.FunctionNumber,
                    Value = message.Value.Select(v => new SecsTemplateBodyDto
                    {
                        OrderPosition = v.OrderPosition,
                        DataType = v.DataType ?? string.Empty,
                        Label = v.Label
                    }).ToList()
                }, messageBodies);
                
                if (createdMessage == null)
                {
                    AppendLogLine($">> Error: Failed to create message from template");
                    return;
                }
                
                AppendLogLine($">> Message created with ID: {createdMessage.Id}");

                var result = await _backend.SendMessageAsync(createdMessage.Id, connection, cancellationToken);
                LogSentHostMessage(template.StreamFunction, template.Name, connection, result);

                // Delete the temporary message
                try
                {
                    // The temporary message is deleted right after the send and before the result
                    // is logged. A failed delete is ignored so it cannot replace the send result
                    // in the log.
                    await _backend.DeleteMessageAsync(createdMessage.Id);
                    AppendLogLine($">> Temporary message deleted.");
                }
                catch
                {
                    // Ignore deletion errors for temporary messages
                }

                LogSendResult(result);
            }
            
            // Status texts change after any send that did not throw; a backend result carrying an
            // Error still counts.
            LastSendStatus = $"Last send: {DateTime.Now:HH:mm:ss}";
            ConnectionStatus = $"Connection: {connection}";
        }
        catch (OperationCanceledException)
        {
            // Reached when AbortSend cancels the token while the backend call is in progress.
            AppendLogLine($">> [{DateTime.Now:HH:mm:ss}] Send aborted.");
            LastSendStatus = $"Last send: aborted {DateTime.Now:HH:mm:ss}";
        }
        catch (Exception ex)
        {
            AppendLogLine($">> Send failed: {ex.Message}");
            if (ex.InnerException != null)
            {
                AppendLogLine($">> Inner exception: {ex.InnerException.Message}");
            }
        }
        finally
        {
            IsSending = false;
            // The field is cleared before disposal, so a later AbortSend sees null and does
            // nothing.
            var cts = _sendCts;
            _sendCts = null;
            cts?.Dispose();
        }
    }

    /// <summary>
    /// Adds the line to the text log and as a LogEntry whose level comes from keywords in the line.
    /// Every status message in this class goes through here, so its wording decides how the entry
    /// is filtered.
    /// </summary>
    public void AppendLogLine(string line)
    {
        LogText = LogText + line + Environment.NewLine;
        var level = DetermineLogLevel(line);
        LogEntries.Add(new LogEntry
        {
            Timestamp = DateTime.Now,
            Level = level,
            Message = line
        });
    }

    /// <summary>
    /// Sends S5F3 with an empty template body and editor-built values. Then, as a separate step
    /// whose failures are only logged, it asks for the alarm list with S5F5 and pushes the returned
    /// definitions. Both temporary messages are deleted after sending. A cancellation in step 1
    /// reaches SendAsync, while one in step 2 is caught and logged as a skipped step.
    /// </summary>
    private async Task EnableAllAlarmsByEnumerationAsync(string connection, CancellationToken cancellationToken = default)
    {
        // Step 1: Send S5F3 with ALED=0x80 and empty ALID list.
        AppendLogLine($">> [{DateTime.Now:HH:mm:ss}] Enable All Alarms: sending S5F3 (ALED=0x80, empty ALID list)...");
        
        // No template body is given, so the content comes only from the editor values built under
        // the S5F3-EnableAll name.
        var s5f3Template = new SecsTemplateDto
        {
            Name = "S5F3-EnableAll",
            StreamNumber = 5,
            FunctionNumber = 3,
            Value = new List<SecsTemplateBodyDto>()
        };
        
        var s5f3Message = await _backend.CreateMessageFromTemplateAsync(
            s5f3Template,
            _parameterEditor.BuildParameterValues("S5F3", "S5F3-EnableAll"));

        var result = await _backend.SendMessageAsync(s5f3Message.Id, connection, cancellationToken);
        LogSentHostMessage("S5F3", "Enable All Alarms", connection, result);
        await DeleteTemporaryMessageAsync(s5f3Message.Id);

        // Outcome order: an error string wins, then a reply containing "Bi 0" counts as accepted,
        // and otherwise the raw reply is logged.
        if (!string.IsNullOrWhiteSpace(result.Error))
        {
            AppendLogLine(">> Enable All failed: " + result.Error);
        }
        else if (IsS5F4Accepted(result.Response?.ToString() ?? string.Empty))
        {
            AppendLogLine(">> Enable All complete: equipment accepted (S5F4 ACK).");
        }
        else
        {
            AppendLogLine($">> Enable All sent. Reply: {result.Response}");
        }

        // Step 2 (non-fatal): S5F5 list request to obtain the alarm catalog (S5F6).
        try
        {
            AppendLogLine($">> [{DateTime.Now:HH:mm:ss}] Listing alarm catalog (S5F5) for GEMService (non-blocking follow-up)...");
            // S5F5 carries an empty ALIDVECTOR list in both its structure and its values.
            var s5f5Template = new SecsTemplateDto
            {
                Name = "S5F5",
                StreamNumber = 5,
                FunctionNumber = 5,
                Value = new List<SecsTemplateBodyDto>
                {
                    new() { OrderPosition = 0, DataType = "L", Label = "ALIDVECTOR" }
                }
            };

            var s5f5Params = new List<SecsMessageBodyDto>
            {
                new()
                {
                    Label = "ALIDVECTOR",
                    OrderPosition = 0,
                    DataType = "L",
                    Value = new List<SecsMessageBodyDto>()
                }
            };

            var s5f5Message = await _backend.CreateMessageFromTemplateAsync(s5f5Template, s5f5Params);
            var s5f5Result = await _backend.SendMessageAsync(s5f5Message.Id, connection, cancellationToken);
            LogSentHostMessage("S5F5", "List Alarms Request", connection, s5f5Result);
            await DeleteTemporaryMessageAsync(s5f5Message.Id);

            var s5f6Text = s5f5Result.Response?.ToString() ?? string.Empty;
            if (!string.IsNullOrWhiteSpace(s5f5Result.Error))
                AppendLogLine(">> S5F5/S5F6 note: " + s5f5Result.Error);

            // Push the S5F6 catalog to GEMService.
            await PushAlarmDefinitionsToGemServiceAsync(s5f6Text);

            // Alarm ids are counted separately from the pushed definitions. The log line appears
            // only when at least one U4 id was found.
            var alarmIds = ExtractAlarmIdsFromS5F6(s5f6Text);
            if (alarmIds.Count > 0)
                AppendLogLine($">> S5F6 returned {alarmIds.Count} alarm ID(s) (catalog pushed when GEMService is up).");
        }
        catch (Exception ex)
        {
            AppendLogLine($">> S5F5 catalog step skipped (non-fatal): {ex.Message}");
        }
    }

    /// <summary>Alarm definition posted to GEMService.</summary>
    private sealed class AlarmDefinitionPushDto
    {
        /// <summary>
        /// No code in this class sets it, so every definition pushed from here carries 0.
        /// </summary>
        public int Alcd { get; set; }
        public string AlarmCode { get; set; } = string.Empty;
        public string AlarmText { get; set; } = string.Empty;
    }

    /// <summary>
    /// Best-effort delete used after each enable-all step, so a failed cleanup never interrupts the
    /// sequence.
    /// </summary>
    private async Task DeleteTemporaryMessageAsync(int messageId)
    {
        try
        {
            await _backend.DeleteMessageAsync(messageId);
        }
        catch
        {
            // Temporary message cleanup is best-effort.
        }
    }

    /// <summary>
    /// Builds the S5F3 value tree for one alarm: an outer list holding ALED, as binary parsed from
    /// "0x80", and an ALIDVECTOR list with a single U4 ALID.
    /// </summary>
    private List<SecsMessageBodyDto> BuildS5F3ParameterValuesForAlarmId(uint alarmId)
    {
        return new List<SecsMessageBodyDto>
        {
            new()
            {
                Label = "ALED_ALIDVECTOR_List",
                OrderPosition = 0,
                DataType = "L",
                Value = new List<SecsMessageBodyDto>
                {
                    new()
                    {
                        Label = "ALED",
                        OrderPosition = 0,
                        DataType = "Bi",
                        Value = MessageParameterEditor.ParseBinaryParameterValue("0x80")
                    },
                    new()
                    {
                        Label = "ALIDVECTOR",
                        OrderPosition = 1,
                        DataType = "L",
                        Value = new List<SecsMessageBodyDto>
                        {
                            new() { Label = "ALID", OrderPosition = 0, DataType = "U4", Value = alarmId }
                        }
                    }
                }
            }
        };
    }

    /// <summary>
    /// Collects numbers written after U4 in the reply text, case-insensitively. Zero is dropped, as
    /// are numbers too large for uint, which parse as 0, and duplicates are removed in first-seen
    /// order. For example, "&lt;U4 12&gt; &lt;U4 12&gt; &lt;U4 0&gt;" gives [12].
    /// </summary>
    private static List<uint> ExtractAlarmIdsFromS5F6(string response)
    {
        return Regex.Matches(response, @"\bU4\s+(\d+)\b", RegexOptions.IgnoreCase)
            .Select(match => uint.TryParse(match.Groups[1].Value, out var alarmId) ? alarmId : 0u)
            .Where(alarmId => alarmId != 0)
            .Distinct()
            .ToList();
    }

    /// <summary>
    /// Collects alarm ID / text pairs from an S5F6 reply: an unsigned ALID item followed by an ASCII text item.
    /// </summary>
    private static List<AlarmDefinitionPushDto> ExtractAlarmDefinitionsFromS5F6(string response)
    {
        var definitions = new List<AlarmDefinitionPushDto>();
        if (string.IsNullOrWhiteSpace(response))
            return definitions;

        // Items may be delimited by <> or {}.
        var seenIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Matches an unsigned U1, U2 or U4 item followed directly by an A item, each bracketed by
        // < > or { }. For example, "<U4 7> <A Door open>" gives code 7 and text "Door open". The
        // text stops at the first > or }, and only the first text for each id is kept.
        foreach (Match match in Regex.Matches(
                     response,
                     @"[<{]\s*U[124]\s+(\d+)\s*[>}]\s*[<{]\s*A\s+([^>}]*)[>}]",
                     RegexOptions.IgnoreCase))
        {
            var alarmId = match.Groups[1].Value.Trim();
            var text = match.Groups[2].Value.Trim();
            if (alarmId.Length == 0 || !seenIds.Add(alarmId))
                continue;

            definitions.Add(new AlarmDefinitionPushDto
            {
                AlarmCode = alarmId,
                AlarmText = text
            });
        }

        return definitions;
    }

    /// <summary>
    /// Posts the parsed definitions as JSON for one equipment id. The base URL and equipment id
    /// come from environment variables with built-in defaults; the id is URL-escaped and a trailing
    /// slash is trimmed from the base. An empty parse result sends nothing, and failures or
    /// non-success codes only produce log lines.
    /// </summary>
    private async Task PushAlarmDefinitionsToGemServiceAsync(string s5f6Text)
    {
        try
        {
            var definitions = ExtractAlarmDefinitionsFromS5F6(s5f6Text);
            if (definitions.Count == 0)
                return;

            var gemServiceUrl = (Environment.GetEnvironmentVariable("GARNONEX_GEMSERVICE_URL")
                ?? "http://localhost:5015").TrimEnd('/');
            var equipmentId = Environment.GetEnvironmentVariable("GARNONEX_EQUIPMENT_ID") ?? "NXQ Demo";
            var url = $"{gemServiceUrl}/api/alarms/definitions/{Uri.EscapeDataString(equipmentId)}";

            // Uses the shared client, so the 10 second timeout applies. No cancellation token is
            // passed, so Abort does not stop this call.
            var response = await s_gemServiceHttp.PostAsJsonAsync(url, definitions);
            if (response.IsSuccessStatusCode)
            {
                AppendLogLine($">> Pushed {definitions.Count} alarm definition(s) to GEMService for '{equipmentId}'.");
            }
            else
            {
                AppendLogLine($">> GEMService alarm-definition push returned {(int)response.StatusCode} (non-fatal).");
            }
        }
        catch (Exception ex)
        {
            AppendLogLine($">> GEMService alarm-definition push skipped (non-fatal): {ex.Message}");
        }
    }

    /// <summary>
    /// Looks for "Bi 0" as whole words: "&lt;Bi 0&gt;" matches, while "&lt;Bi 01&gt;" and "&lt;Bi
    /// 1&gt;" do not.
    /// </summary>
    private static bool IsS5F4Accepted(string response)
        => Regex.IsMatch(response, @"\bBi\s+0\b", RegexOptions.IgnoreCase);

    /// <summary>
    /// Logs a host-to-equipment entry with the content the backend reports it sent, or a preview of
    /// the editor rows when that is blank. The timestamp is written as HH:mm:ss.fff, the exact
    /// format AppendMessageLog parses back.
    /// </summary>
    private void LogSentHostMessage(
        string streamFunction,
        string templateName,
        string connection,
        SendMessageResultDto result)
    {
        var content = result.SentContent;
        if (string.IsNullOrWhiteSpace(content))
            content = BuildParameterContentPreview();

        var timestamp = DateTime.Now.ToString("HH:mm:ss.fff");
        var details = SecsDisplayFormatHelper.BuildMessageDetails(
            streamFunction,
            timestamp,
            "Host → Equipment",
            result.TransactionId?.ToString() ?? "N/A",
            content);

        AppendMessageLog(streamFunction, MessageDirection.Host, details, timestamp);
    }

    /// <summary>
    /// Builds an equipment-to-host entry from reply text. A TID:n inside the text takes precedence
    /// over the result's transaction id, and N/A is used when neither exists.
    /// </summary>
    private void LogEquipmentReply(string responseStreamFunction, string responseText, string? transactionId = null)
    {
        var timestamp = DateTime.Now.ToString("HH:mm:ss.fff");

        var responseContent = SecsDisplayFormatHelper.ExtractContentFromResponse(responseText);
        var tidMatch = Regex.Match(responseText, @"TID:(\d+)", RegexOptions.IgnoreCase);
        var tid = tidMatch.Success ? tidMatch.Groups[1].Value : transactionId ?? "N/A";

        var detailedInfo = SecsDisplayFormatHelper.BuildMessageDetails(
            responseStreamFunction,
            timestamp,
            "Equipment → Host",
            tid,
            responseContent);

        AppendMessageLog(responseStreamFunction, MessageDirection.Equipment, detailedInfo, timestamp);
    }

    /// <summary>
    /// Renders non-empty editor rows as one flat list: rows U4 "5", A "" and L "&lt;empty list&gt;"
    /// give "L {U4 5}". With no usable rows the result is "L {}".
    /// </summary>
    private string BuildParameterContentPreview()
    {
        if (Parameters == null || Parameters.Count == 0)
            return "L {}";

        var body = Parameters
            .Where(p => !string.IsNullOrWhiteSpace(p.Value) && p.Value != "<empty list>")
            .Select(p => $"{{{FormatParameterTypeForPreview(p.Type)} {p.Value}}}")
            .ToList();

        return body.Count > 0 ? "L " + string.Join(" ", body) : "L {}";
    }

    /// <summary>
    /// Every listed code maps to itself and any other code passes through unchanged; only null
    /// becomes an empty string.
    /// </summary>
    private static string FormatParameterTypeForPreview(string? dataType) => dataType switch
    {
        "Bi" => "Bi",
        "Bo" => "Bo",
        "A" => "A",
        "W" => "W",
        _ => dataType ?? ""
    };

    /// <summary>
    /// Thin wrapper over the shared formatter that takes the same five values in the same order.
    /// </summary>
    private static string BuildMessageDetailedInfo(
        string streamFunction,
        string timestamp,
        string directionText,
        string tid,
        string content)
    {
        return SecsDisplayFormatHelper.BuildMessageDetails(
            streamFunction,
            timestamp,
            directionText,
            tid,
            content);
    }

    /// <summary>
    /// Adds one SECS traffic entry to the main log and to the host or equipment list, then rebuilds
    /// the paired view. A timestamp in HH:mm:ss.fff is placed on today's date; any other format, or
    /// none, uses the current time.
    /// </summary>
    private void AppendMessageLog(string streamFunction, MessageDirection direction, string detailedInfo = "", string? timestamp = null)
    {
        // Parse timestamp if provided, otherwise use current time
        DateTime messageTimestamp;
        if (!string.IsNullOrEmpty(timestamp) && DateTime.TryParseExact(timestamp, "HH:mm:ss.fff", null, System.Globalization.DateTimeStyles.None, out var parsedTime))
        {
            // For example, "14:03:07.250" becomes today at 14:03:07.250.
            messageTimestamp = DateTime.Today.Add(parsedTime.TimeOfDay);
        }
        else
        {
            messageTimestamp = DateTime.Now;
        }

        // Add level indicator for special messages
        var isUnsupported = string.Equals(streamFunction, "S9F5", StringComparison.OrdinalIgnoreCase);
        var messageText = string.IsNullOrEmpty(detailedInfo) ? $"Message: {streamFunction}\nTime: {messageTimestamp:HH:mm:ss.fff}" : detailedInfo;
        // S9F5 entries are logged as Warning, and a note is appended unless the details already
        // say "not supported".
        if (isUnsupported && !messageText.Contains("not supported", StringComparison.OrdinalIgnoreCase))
        {
            messageText += "\n\n🟠 Not supported (S9F5 Unrecognized Function Type)";
        }

        // Message holds only the stream/function, and the level is set here directly, so the
        // keyword-based level from AppendLogLine does not apply.
        var logEntry = new LogEntry
        {
            Timestamp = messageTimestamp,
            Level = isUnsupported ? LogLevel.Warning : LogLevel.Info,
            Message = streamFunction,
            StreamFunction = streamFunction,
            Direction = direction,
            DetailedInfo = messageText
        };
        
        LogEntries.Add(logEntry);

        // Separate by direction
        if (direction == MessageDirection.Host)
        {
            HostMessages.Add(logEntry);
        }
        else
        {
            EquipmentMessages.Add(logEntry);
        }

        // Update staggered view
        UpdateStaggeredMessages();
    }

    /// <summary>
    /// Recreates every pair from both lists on each call, sorted by timestamp, with one message per
    /// row. The work grows with the log size on every new message.
    /// </summary>
    private void UpdateStaggeredMessages()
    {
        MessagePairs.Clear();

        // Combine and sort by timestamp
        var combined = new List<(LogEntry Entry, bool IsHost)>();
        foreach (var h in HostMessages) combined.Add((h, true));
        foreach (var e in EquipmentMessages) combined.Add((e, false));

        combined.Sort((a, b) => a.Entry.Timestamp.CompareTo(b.Entry.Timestamp));

        // One row per message, host or equipment side
        foreach (var (entry, isHost) in combined)
        {
            MessagePairs.Add(new MessagePair
            {
                HostMessage = isHost ? entry : null,
                EquipmentMessage = isHost ? null : entry
            });
        }
    }

    /// <summary>
    /// Picks a level from keywords in priority order: error, failed or exception first, then
    /// warning, then success, sent or connected, then debug, and Info otherwise. Matching is
    /// case-insensitive and substring-based. For example, "Message deleted successfully" is
    /// Success, "Send failed" is Error, and a line with both "sent" and "warning" is Warning.
    /// </summary>
    private LogLevel DetermineLogLevel(string line)
    {
        var lowerLine = line.ToLowerInvariant();
        
        // Check for error indicators (highest priority)
        if (lowerLine.Contains("error") ||
            lowerLine.Contains("failed") ||
            lowerLine.Contains("exception"))
        {
            return LogLevel.Error;
        }
        
        // Check for warning indicators
        if (lowerLine.Contains("warning"))
        {
            return LogLevel.Warning;
        }
        
        // Check for success indicators
        if (lowerLine.Contains("success") ||
            lowerLine.Contains("sent") ||
            lowerLine.Contains("connected"))
        {
            return LogLevel.Success;
        }
        
        // Check for debug indicators
        if (lowerLine.Contains("debug"))
        {
            return LogLevel.Debug;
        }
        
        // Default to Info
        return LogLevel.Info;
    }

    /// <summary>
    /// Empties the text log and every entry list, then writes one line so the log is not empty
    /// afterwards.
    /// </summary>
    private void ClearLog()
    {
        LogText = string.Empty;
        LogEntries.Clear();
        HostMessages.Clear();
        EquipmentMessages.Clear();
        MessagePairs.Clear();
        StaggeredMessages.Clear();
        AppendLogLine(">> Log cleared.");
    }
    
    public void RefreshActivityLogDisplay()
    {
        // Poke host/equipment logs so activity DataTemplates pick up new content formatting.
        OnPropertyChanged(nameof(MessagePairs));
        OnPropertyChanged(nameof(LogText));
    }

    /// <summary>
    /// Writes each entry as "[time] [level] message" to a file chosen in a save dialog; traffic
    /// entries export only their stream/function as the message. Cancelling the dialog does
    /// nothing, and write errors are logged.
    /// </summary>
    private void ExportLog()
    {
        try
        {
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*",
                FileName = $"ActivityLog_{DateTime.Now:yyyyMMdd_HHmmss}.txt"
            };

            if (dialog.ShowDialog() == true)
            {
                var logContent = new StringBuilder();
                foreach (var entry in LogEntries)
                {
                    logContent.AppendLine($"[{entry.FormattedTimestamp}] [{entry.Level}] {entry.Message}");
                }
                System.IO.File.WriteAllText(dialog.FileName, logContent.ToString());
                AppendLogLine($">> Log exported to: {dialog.FileName}");
            }
        }
        catch (Exception ex)
        {
            AppendLogLine($">> Error exporting log: {ex.Message}");
        }
    }

    /// <summary>
    /// Opens a modal viewer for a log entry passed as the command parameter. Any other parameter
    /// type is ignored.
    /// </summary>
    private void ViewMessage(object? parameter)
    {
        if (parameter is LogEntry entry)
        {
            var viewer = new ResponseViewerWindow
            {
                Owner = Application.Current.MainWindow
            };

            // S2F14 replies are shown against the ECIDs of the S2F13 they answer.
            if (string.Equals(entry.StreamFunction, "S2F14", StringComparison.OrdinalIgnoreCase))
                viewer.PrecedingS2F13Ecids = FindPrecedingS2F13Ecids(entry) ?? _lastS2F13Ecids;

            // An S2F13 found in the host log takes precedence over the ECIDs remembered from the
            // editor.
            viewer.LoadLogEntry(entry);
            viewer.ShowDialog();
        }
    }

    /// <summary>Remembers the ECIDs of the last S2F13 built from the parameter editor.</summary>
    private void RememberLastS2F13Ecids()
    {
        // Uses the first row whose name contains ECID. A blank value or "<empty list>" clears the
        // memory; otherwise the value is parsed as U4 numbers and kept as invariant-culture
        // strings.
        var ecidParam = Parameters.FirstOrDefault(p =>
            p.Name.Contains("ECID", StringComparison.OrdinalIgnoreCase));
        var raw = ecidParam?.Value;
        if (string.IsNullOrWhiteSpace(raw) || raw.Equals("<empty list>", StringComparison.OrdinalIgnoreCase))
        {
            _lastS2F13Ecids = null;
            return;
        }

        _lastS2F13Ecids = SecsReportMessageBuilder.ParseU4List(raw)
            .Select(id => id.ToString(System.Globalization.CultureInfo.InvariantCulture))
            .ToList();
    }

    /// <summary>
    /// Finds the latest S2F13 sent no later than 2 seconds after the given S2F14 and returns its ECIDs.
    /// </summary>
    private IReadOnlyList<string>? FindPrecedingS2F13Ecids(LogEntry s2f14)
    {
        // The 2-second allowance also accepts an S2F13 logged shortly after the reply. For an
        // S2F14 at 10:00:05.000, the latest S2F13 at or before 10:00:07.000 is used. Null is
        // returned when none is found or its details hold no ids, which lets the caller fall back.
        var match = HostMessages
            .Where(h =>
                string.Equals(h.StreamFunction, "S2F13", StringComparison.OrdinalIgnoreCase) &&
                h.Timestamp <= s2f14.Timestamp.AddSeconds(2))
            .OrderByDescending(h => h.Timestamp)
            .FirstOrDefault();

        if (match == null)
            return null;

        var ids = SecsBusBodyExtractor.ExtractUnsignedIdsFromListContent(match.DetailedInfo);
        return ids.Count > 0 ? ids : null;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Besides raising the event, this re-checks Send and Save when the connection or template
    /// changes. A connection change also raises CanConnectLive and CanDisconnectLive through a
    /// nested call.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        if (propertyName == nameof(SelectedConnection) || propertyName == nameof(SelectedTemplate))
        {
            (SendCommand as AsyncRelayCommand)?.RaiseCanExecuteChanged();
            (SaveAsMessageCommand as AsyncRelayCommand)?.RaiseCanExecuteChanged();
        }

        if (propertyName == nameof(SelectedConnection))
        {
            OnPropertyChanged(nameof(CanConnectLive));
            OnPropertyChanged(nameof(CanDisconnectLive));
        }
    }

    /// <summary>
    /// Labels a stream/function as H→E, E→H or Both. By default odd functions are H→E and even ones
    /// E→H, and the per-stream tables override that default. Stream 15 falls back to Both instead
    /// of parity. For example, S1F13 is H→E, S5F1 is E→H, S5F10 is H→E, and any S8 function is
    /// Both.
    /// </summary>
    private static string DetermineDirection(byte stream, byte function)
    {
        // Default rule: odd (primary) functions are H→E, even (replies) are E→H
        var byParity = function % 2 == 1 ? "H→E" : "E→H";

        return stream switch
        {
            5 => function switch
            {
                1 or 9 or 11 or 15 => "E→H",
                10 => "H→E",
                _ => byParity
            },
            2 => function switch
            {
                0 or 17 or 18 => "Both",
                _ => byParity
            },
            16 => function switch
            {
                0 => "Both",
                7 or 9 => "E→H",
                8 or 10 => "H→E",
                _ => byParity
            },
            17 => function switch
            {
                0 or 1 => "Both",
                _ => byParity
            },
            18 => function switch
            {
                0 => "H→E",
                6 or 9 or 12 or 13 => "Both",
                15 => "E→H",
                _ => byParity
            },
            19 => function == 0 ? "Both" : byParity,
            20 => function switch
            {
                0 => "Both",
                5 or 7 or 8 or 19 or 21 or 23 or 29 or 31 or 33 => "E→H",
                6 or 20 or 22 or 24 or 30 or 32 or 34 => "H→E",
                _ => byParity
            },
            21 => function == 0 ? "Both" : byParity,
            4 => function == 33 ? "E→H" : byParity,
            3 => function switch
            {
                0 or 33 or 34 or 35 or 36 => "Both",
                5 or 7 or 9 or 11 => "E→H",
                6 or 8 or 10 or 12 => "H→E",
                _ => byParity
            },
            6 => function switch
            {
                0 or 25 or 26 => "Both",
                1 or 3 or 5 or 9 or 11 or 13 or 27 => "E→H",
                2 or 4 or 6 or 10 or 12 or 14 or 28 => "H→E",
                _ => byParity
            },
            7 => function switch
            {
                (>= 0 and <= 6) or 9 or 10 or 13 or (>= 23 and <= 26) or (>= 33 and <= 44) => "Both",
                7 or 27 or 29 => "E→H",
                8 or 28 or 30 => "H→E",
                _ => byParity
            },
            8 => "Both",
            12 => function switch
            {
                0 or 19 => "Both",
                >= 1 and <= 18 => function % 2 == 1 ? "E→H" : "H→E",
                _ => byParity
            },
            13 => "Both",
            15 => function switch
            {
                0 => "Both",
                27 or 29 or 31 or 33 or 35 or 49 or 51 or 54 => "H→E",
                28 or 30 or 32 or 34 or 36 or 50 or 52 or 53 => "E→H",
                _ => "Both"
            },
            9 => "E→H",
            14 => "Both",
            _ => byParity
        };
    }

    /// <summary>
    /// Maps a SECS type code to a short description with its value range. Unknown codes echo the
    /// code back.
    /// </summary>
    private static string GetParameterTooltip(string dataType, string label)
    {
        return dataType switch
        {
            "U1" => "Unsigned 1-byte integer (0-255)",
            "U2" => "Unsigned 2-byte integer (0-65535)",
            "U4" => "Unsigned 4-byte integer (0-4294967295)",
            "U8" => "Unsigned 8-byte integer",
            "I1" => "Signed 1-byte integer (-128 to 127)",
            "I2" => "Signed 2-byte integer (-32768 to 32767)",
            "I4" => "Signed 4-byte integer",
            "I8" => "Signed 8-byte integer",
            "F4" => "32-bit floating point number",
            "F8" => "64-bit floating point number",
            "A" => "ASCII string",
            "W" => "Unicode string",
            "Bo" => "Boolean (true/false or 0/1)",
            "L" => "List (nested structure)",
            _ => $"Data type: {dataType}"
        };
    }

    /// <summary>
    /// The EnableAll variant of S5F3 gets its own text; every other pair uses the shared
    /// description helper.
    /// </summary>
    private static string GetMessageDescription(byte stream, byte function, string templateName = "")
    {
        if (stream == 5 && function == 3 && templateName.Contains("EnableAll", StringComparison.OrdinalIgnoreCase))
            return "Enable All Alarms Send (S5F3)";

        return FactoryHostBackEnd.Helpers.MessageDescriptionHelper.GetMessageTypeDescription(stream, function);
    }
}

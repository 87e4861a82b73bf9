/*
 * Drives a host-side wafer processing session against the equipment connection chosen in the UI by
 * sending a fixed sequence of SECS messages built from stored templates. The commands funnel into
 * one flow method, which can run an init sequence first, reserves and creates a process job once,
 * then walks wafer slots and optionally ends the job. Each step goes through one helper that loads
 * a template, creates a message from it, sends it, deletes it and reports success as a bool. The
 * process-job flag, wafer count and next slot persist between runs, so single-wafer sends continue
 * where the previous run stopped.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using FactoryHostClient.Wpf.Helpers;
using FactoryHostClient.Wpf.Services;

namespace FactoryHostClient.Wpf.ViewModels;

public sealed class WaferProcessingViewModel : INotifyPropertyChanged, IDisposable
{
    /// <summary>
    /// Backend used for template lookup, message creation, sending, deletion and the connection
    /// list.
    /// </summary>
    private readonly SecsBackendService _backend = new();
    /// <summary>
    /// Non-null only while a flow runs; the flow's finally block disposes it and sets it back to
    /// null, and Abort cancels through it.
    /// </summary>
    private CancellationTokenSource? _runCts;
    /// <summary>
    /// Set once reserve and create both succeed; while true, later runs skip reserving and
    /// creating. Only ResetPjState clears it, after PJEnd or at the start of a full session.
    /// </summary>
    private bool _pjReservedAndCreated;
    /// <summary>
    /// Number of wafers the current process job was created with; the slot loop stops once the next
    /// slot passes it.
    /// </summary>
    private int _pjWaferCount;
    /// <summary>
    /// 1-based slot the next wafer uses. It survives between runs, so three single-wafer sends use
    /// slots 1, 2 and 3.
    /// </summary>
    private int _nextSlotIndex = 1;

    private string _selectedConnection = string.Empty;
    private string _currentPhase = "Idle";
    private bool _isRunning;
    private string _carrierId = E127SmokeInitCatalog.DefaultCarrierId;
    private string _lotName = E127SmokeInitCatalog.DefaultLotName;
    private string _recipePath = E127SmokeInitCatalog.DefaultRecipePath;
    private string _processJobId = E127SmokeInitCatalog.DefaultProcessJobId;
    private string _controlJobId = E127SmokeInitCatalog.DefaultControlJobId;
    private string _immId = E127SmokeInitCatalog.DefaultImmId;
    private int _waferCount = 25;
    private int _processWaitSeconds = E127SmokeInitCatalog.ProcessWaitSeconds;
    private bool _useConduitInit = true;

    public WaferProcessingViewModel()
    {
        Connections = new ObservableCollection<string>();
        ActivityLog = new ObservableCollection<string>();

        // All three start commands share CanStartSession, so none can start while a run is active
        // or no connection is selected.
        RunFullSessionCommand = new AsyncRelayCommand(_ => RunFullSessionAsync(), CanStartSession);
        // The process job is still created with WaferCount wafers; this command only advances one
        // slot of it and leaves the job open without PJEnd.
        Send1WaferCommand = new AsyncRelayCommand(
            _ => RunWaferFlowAsync(1, sendPjEnd: false, runInit: false),
            CanStartSession);
        SendNWafersCommand = new AsyncRelayCommand(
            _ => RunWaferFlowAsync(WaferCount, sendPjEnd: true, runInit: false),
            CanStartSession);
        // Enabled only while a run is active; IsRunning's setter refreshes it.
        AbortCommand = new RelayCommand(_ => Abort(), _ => IsRunning);
        ClearLogCommand = new RelayCommand(_ => ActivityLog.Clear());
        RefreshConnectionsCommand = new AsyncRelayCommand(_ => LoadConnectionsAsync());

        // Fire-and-forget is acceptable because LoadConnectionsAsync catches its own exceptions
        // and writes them to the log.
        _ = LoadConnectionsAsync();
    }

    public ObservableCollection<string> Connections { get; }
    public ObservableCollection<string> ActivityLog { get; }

    public ICommand RunFullSessionCommand { get; }
    public ICommand Send1WaferCommand { get; }
    public ICommand SendNWafersCommand { get; }
    public ICommand AbortCommand { get; }
    public ICommand ClearLogCommand { get; }
    public ICommand RefreshConnectionsCommand { get; }

    public string SelectedConnection
    {
        get => _selectedConnection;
        set
        {
            if (_selectedConnection == value) return;
            _selectedConnection = value;
            OnPropertyChanged();
            // CanStartSession depends on the selection, so the start commands must re-query their
            // enabled state.
            RaiseCommandStates();
        }
    }

    public string CurrentPhase
    {
        get => _currentPhase;
        private set
        {
            if (_currentPhase == value) return;
            _currentPhase = value;
            OnPropertyChanged();
        }
    }

    public bool IsRunning
    {
        get => _isRunning;
        private set
        {
            if (_isRunning == value) return;
            _isRunning = value;
            OnPropertyChanged();
            // Toggles the start commands off and Abort on, and back again when the run's finally
            // block clears the flag.
            RaiseCommandStates();
        }
    }

    public string CarrierId
    {
        get => _carrierId;
        set { if (_carrierId == value) return; _carrierId = value; OnPropertyChanged(); }
    }

    public string LotName
    {
        get => _lotName;
        set { if (_lotName == value) return; _lotName = value; OnPropertyChanged(); }
    }

    public string RecipePath
    {
        get => _recipePath;
        set { if (_recipePath == value) return; _recipePath = value; OnPropertyChanged(); }
    }

    public string ProcessJobId
    {
        get => _processJobId;
        set { if (_processJobId == value) return; _processJobId = value; OnPropertyChanged(); }
    }

    public string ControlJobId
    {
        get => _controlJobId;
        set { if (_controlJobId == value) return; _controlJobId = value; OnPropertyChanged(); }
    }

    public string ImmId
    {
        get => _immId;
        set { if (_immId == value) return; _immId = value; OnPropertyChanged(); }
    }

    public int WaferCount
    {
        get => _waferCount;
        set
        {
            // Clamps to 1..25, so setting 0 stores 1 and 40 stores 25. A clamped value equal to
            // the current one raises no change notification.
            var clamped = value < 1 ? 1 : value > 25 ? 25 : value;
            if (_waferCount == clamped) return;
            _waferCount = clamped;
            OnPropertyChanged();
        }
    }

    public int ProcessWaitSeconds
    {
        get => _processWaitSeconds;
        set
        {
            // Clamps the per-wafer process wait to 1..600 seconds.
            var clamped = value < 1 ? 1 : value > 600 ? 600 : value;
            if (_processWaitSeconds == clamped) return;
            _processWaitSeconds = clamped;
            OnPropertyChanged();
        }
    }

    public bool UseConduitInit
    {
        get => _useConduitInit;
        set { if (_useConduitInit == value) return; _useConduitInit = value; OnPropertyChanged(); }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    public event EventHandler? LogScrollRequested;

    /// <summary>
    /// Refreshes the connection names through the helper and reapplies the previous selection via
    /// ResolveSelection. It logs a hint when no connections are returned, and logs the message of
    /// any exception.
    /// </summary>
    public async Task LoadConnectionsAsync()
    {
        try
        {
            var current = SelectedConnection;
            var loaded = await ConnectionListHelper.RefreshNamesAsync(Connections, _backend);
            SelectedConnection = ConnectionListHelper.ResolveSelection(Connections, current);
            if (loaded == 0)
            {
                AppendLog(">> No connections configured. Add one in Message Workspace → Manage…");
            }
        }
        catch (Exception ex)
        {
            AppendLog($">> Failed to load connections: {ex.Message}");
        }
    }

    /// <summary>
    /// Snapshots the current editable fields. It is rebuilt for each wafer, so edits made during a
    /// run affect messages sent for later wafers.
    /// </summary>
    private WaferSessionParameters BuildSession() => new()
    {
        CarrierId = CarrierId,
        LotName = LotName,
        RecipePath = RecipePath,
        ProcessJobId = ProcessJobId,
        ControlJobId = ControlJobId,
        ImmId = ImmId
    };

    /// <summary>
    /// Parameter ignored; the flow calls it again with null as a guard in case a run is already
    /// active.
    /// </summary>
    private bool CanStartSession(object? _) =>
        !IsRunning && !string.IsNullOrWhiteSpace(SelectedConnection);

    /// <summary>
    /// Only signals the token. A send in progress is not interrupted because sends use
    /// CancellationToken.None; the run stops at its next token check or during the process wait.
    /// </summary>
    private void Abort()
    {
        _runCts?.Cancel();
        AppendLog($">> [{DateTime.Now:HH:mm:ss}] Abort requested.");
        CurrentPhase = "Aborting…";
    }

    /// <summary>Full init + N wafers + PJEnd.</summary>
    private async Task RunFullSessionAsync()
    {
        // Clearing the job state first makes a full session always reserve and create a new
        // process job sized to the current WaferCount.
        ResetPjState();
        _ = await RunWaferFlowAsync(WaferCount, sendPjEnd: true, runInit: true);
    }

    /// <summary>
    /// Returns true only if every step succeeds. Template or send failures return false with a
    /// phase message, cancellation ends with "Aborted", and any other exception, including a failed
    /// reserve or create, ends with "Error".
    /// </summary>
    private async Task<bool> RunWaferFlowAsync(int waferCount, bool sendPjEnd, bool runInit)
    {
        if (!CanStartSession(null)) return false;

        _runCts = new CancellationTokenSource();
        var ct = _runCts.Token;
        IsRunning = true;

        try
        {
            AppendLog($">> [{DateTime.Now:HH:mm:ss}] Starting {(runInit ? "full session" : "wafer flow")} " +
                      $"({waferCount} wafer(s)) on {SelectedConnection}…");

            if (runInit && !await RunThinInitAsync(ct))
            {
                return false;
            }

            // Sized by WaferCount, not by waferCount, so a one-wafer send creates a job for all
            // configured slots. This does nothing if a job already exists.
            await EnsurePjReservedAndCreatedAsync(WaferCount, ct);

            // Stops at the requested count or when the job's slots run out. With a 3-wafer job
            // already at slot 4, the loop runs zero times and the run still counts as completed.
            for (var i = 0; i < waferCount && _nextSlotIndex <= _pjWaferCount; i++)
            {
                ct.ThrowIfCancellationRequested();
                var slotNo = _nextSlotIndex++;
                // The first slot of a job skips RSReceiveStart in SendSingleWaferAsync.
                var isFirst = slotNo == 1;
                CurrentPhase = $"Wafer {slotNo}/{waferCount}: load & transfer";
                AppendLog($">> [{DateTime.Now:HH:mm:ss}] --- Wafer slot {slotNo} ---");

                if (!await SendSingleWaferAsync(slotNo, isFirst, ct))
                {
                    CurrentPhase = $"Stopped at wafer slot {slotNo}";
                    return false;
                }
            }

            if (sendPjEnd)
            {
                CurrentPhase = "PJEnd";
                if (!await SendTemplateAsync("GSR_PJEnd", WaferFlowMessageBuilder.BuildPjEndBody(BuildSession()), ct))
                {
                    CurrentPhase = "PJEnd failed";
                    return false;
                }

                // Only a successful PJEnd resets the job state, so the next run reserves a new job
                // starting at slot 1.
                ResetPjState();
            }

            // Without PJEnd, the phase reports the last slot used, which is _nextSlotIndex - 1.
            CurrentPhase = sendPjEnd ? $"Completed {waferCount} wafer(s) + PJEnd" : $"Completed wafer slot {_nextSlotIndex - 1}";
            AppendLog($">> [{DateTime.Now:HH:mm:ss}] {CurrentPhase}");
            return true;
        }
        catch (OperationCanceledException)
        {
            CurrentPhase = "Aborted";
            AppendLog($">> [{DateTime.Now:HH:mm:ss}] Session aborted.");
            return false;
        }
        catch (Exception ex)
        {
            CurrentPhase = "Error";
            AppendLog($">> Wafer flow failed: {ex.Message}");
            return false;
        }
        finally
        {
            // Runs on every exit path, re-enabling the start commands and releasing the token
            // source so Abort has nothing left to cancel.
            IsRunning = false;
            _runCts?.Dispose();
            _runCts = null;
        }
    }

    /// <summary>
    /// Sends establish-communications and client-connect, then the initialization steps for the
    /// selected mode, then the recipe-list queries. It returns false at the first failed send.
    /// </summary>
    private async Task<bool> RunThinInitAsync(CancellationToken ct)
    {
        CurrentPhase = "Init: Establish Communications";
        if (!await SendTemplateAsync(
                "S1F13_EstablishCommunications",
                WaferFlowMessageBuilder.BuildEstablishCommunicationsBody(),
                ct))
            return false;

        CurrentPhase = "Init: ClientConnect";
        if (!await SendTemplateAsync("GSR_ClientConnect", WaferFlowMessageBuilder.BuildClientConnectBody(), ct))
            return false;

        // The conduit mode sends only IM_Initialization. The other mode follows it with
        // ChangeService InService and IM_MaterialExist.
        if (UseConduitInit)
        {
            CurrentPhase = "Init: IM_Initialization (conduit)";
            if (!await SendTemplateAsync(
                    "RCMD_IM_Initialization",
                    WaferFlowMessageBuilder.BuildRcmdBody(
                        "IM_Initialization"),
                    ct))
                return false;
        }
        else
        {
            CurrentPhase = "Init: IM_Initialization (legacy)";
            if (!await SendTemplateAsync(
                    "RCMD_IM_Initialization",
                    WaferFlowMessageBuilder.BuildRcmdBody(
                        "IM_Initialization"),
                    ct))
                return false;

            CurrentPhase = "Init: ChangeService InService";
            if (!await SendTemplateAsync(
                    "GSR_ChangeService_InService",
                    WaferFlowMessageBuilder.BuildChangeServiceInServiceBody(),
                    ct))
                return false;

            CurrentPhase = "Init: IM_MaterialExist";
            if (!await SendTemplateAsync(
                    "RCMD_IM_MaterialExist",
                    WaferFlowMessageBuilder.BuildRcmdBody(
                        "IM_MaterialExist"),
                    ct))
                return false;
        }

        // No control job message is sent here; the ID only travels inside the substrate update
        // bodies.
        AppendLog($">> ControlJobID '{ControlJobId}' will be passed in UpdateSubstrateObject (no explicit S14F9/S16F27 CJ create).");

        foreach (var templateName in new[]
                 {
                     "S7F65_RecipeList_Root",
                     "S7F65_RecipeList_Folder",
                     "S7F65_RecipeList_Verify"
                 })
        {
            ct.ThrowIfCancellationRequested();
            // A template with no recipe defaults in the catalog is skipped, not treated as a
            // failure.
            if (!E127SmokeInitCatalog.TryGetRecipeDefaults(
                    templateName,
                    out var path,
                    out var itemFlag))
                continue;

            CurrentPhase = $"Recipes: {E127SmokeInitCatalog.GetStepLabel(templateName)}";
            if (!await SendTemplateAsync(
                    templateName,
                    WaferFlowMessageBuilder.BuildRecipeListBody(path, itemFlag),
                    ct))
                return false;
        }

        CurrentPhase = "Init complete";
        return true;
    }

    /// <summary>Reserve + create PJ once per session.</summary>
    private async Task EnsurePjReservedAndCreatedAsync(int waferCount, CancellationToken ct)
    {
        // Makes the method idempotent within a job, so repeated single-wafer runs reuse the
        // existing job.
        if (_pjReservedAndCreated) return;

        var session = BuildSession();

        CurrentPhase = "Reserve Process Job";
        if (!await SendTemplateAsync(
                "S16F65_Reserve_ProcessJob",
                WaferFlowMessageBuilder.BuildS16ProcessJobBody(session, waferCount),
                ct))
        {
            // Throws instead of returning false, so the flow's general catch sets the phase to
            // "Error" and the job flag stays false.
            throw new InvalidOperationException("S16F65 Reserve Process Job failed");
        }

        CurrentPhase = "Create Process Job";
        if (!await SendTemplateAsync(
                "S16F11_Create_ProcessJob",
                WaferFlowMessageBuilder.BuildS16ProcessJobBody(session, waferCount),
                ct))
        {
            throw new InvalidOperationException("S16F11 Create Process Job failed");
        }

        // State is committed only after both sends succeed; a failure at either step leaves the
        // next run to reserve again.
        _pjReservedAndCreated = true;
        _pjWaferCount = waferCount;
        _nextSlotIndex = 1;
    }

    /// <summary>
    /// Runs one slot through load update, transfer commands, verification, a timed process wait,
    /// processed update and unload. It returns false at the first failed send.
    /// </summary>
    private async Task<bool> SendSingleWaferAsync(int slotNo, bool isFirstWaferInPj, CancellationToken ct)
    {
        var session = BuildSession();

        CurrentPhase = $"Wafer {slotNo}: UpdateSubstrateObject (load)";
        if (!await SendTemplateAsync(
                "GSR_UpdateSubstrateObject_Load",
                WaferFlowMessageBuilder.BuildUpdateSubstrateObjectBody(session, slotNo, substProcState: 0),
                ct))
            return false;

        // From the second slot on, RSReceiveStart is sent before RSSendStart.
        if (!isFirstWaferInPj)
        {
            CurrentPhase = $"Wafer {slotNo}: RSReceiveStart";
            if (!await SendTemplateAsync(
                    "XfrCommandRSRecvStart",
                    WaferFlowMessageBuilder.BuildXfrCommandBody("RSReceiveStart"),
                    ct))
                return false;
        }

        CurrentPhase = $"Wafer {slotNo}: RSSendStart";
        if (!await SendTemplateAsync(
                "XfrCommandRSSendStart",
                WaferFlowMessageBuilder.BuildXfrCommandBody("RSSendStart"),
                ct))
            return false;

        CurrentPhase = $"Wafer {slotNo}: RSConfirmPresence";
        if (!await SendTemplateAsync(
                "XfrCommandConfirmPresence",
                WaferFlowMessageBuilder.BuildXfrCommandBody("RSConfirmPresence"),
                ct))
            return false;

        CurrentPhase = $"Wafer {slotNo}: XfrVerify";
        if (!await SendTemplateAsync("XfrVerify", WaferFlowMessageBuilder.BuildXfrVerifyBody(), ct))
            return false;

        CurrentPhase = $"Wafer {slotNo}: process wait ({ProcessWaitSeconds}s)";
        AppendLog($">> Waiting {ProcessWaitSeconds}s for OAI process (status 2→3→4)…");
        // Unlike the sends, this wait honors the token, so Abort during the wait throws
        // OperationCanceledException at once.
        await Task.Delay(TimeSpan.FromSeconds(ProcessWaitSeconds), ct);

        CurrentPhase = $"Wafer {slotNo}: UpdateSubstrateObject (processed)";
        // Same update message as the load step, but with substProcState 2 instead of 0.
        if (!await SendTemplateAsync(
                "GSR_UpdateSubstrateObject_Processed",
                WaferFlowMessageBuilder.BuildUpdateSubstrateObjectBody(session, slotNo, substProcState: 2),
                ct))
            return false;

        CurrentPhase = $"Wafer {slotNo}: RecvStart (unload)";
        if (!await SendTemplateAsync(
                "XfrCommandRecvStart",
                WaferFlowMessageBuilder.BuildXfrCommandBody("RecvStart"),
                ct))
            return false;

        CurrentPhase = $"Wafer {slotNo}: ConfirmAbsence";
        if (!await SendTemplateAsync(
                "XfrCommandConfirmAbsence",
                WaferFlowMessageBuilder.BuildXfrCommandBody("ConfirmAbsence"),
                ct))
            return false;

        return true;
    }

    /// <summary>
    /// Returns false if the template is missing or the result carries an error. Cancellation is
    /// checked only on entry, and the created message is deleted after each send that returns.
    /// </summary>
    private async Task<bool> SendTemplateAsync(
        string templateName,
        List<Models.SecsMessageBodyDto> parameterValues,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var template = await _backend.GetTemplateAsync(templateName);
        if (template == null)
        {
            AppendLog($">> Error: template '{templateName}' not found. Restart the app to seed smoke-init templates.");
            return false;
        }

        // Log label built from the template's stream and function, for example stream 16 and
        // function 11 give "S16F11".
        var messageInfo = $"S{template.StreamNumber}F{template.FunctionNumber}";
        AppendLog($">> [{DateTime.Now:HH:mm:ss}] Sending {messageInfo} ({templateName})…");

        var createdMessage = await _backend.CreateMessageFromTemplateAsync(template, parameterValues);
        // Sent with CancellationToken.None, so once a send starts it runs to completion even after
        // Abort.
        var result = await _backend.SendMessageAsync(createdMessage.Id, SelectedConnection, CancellationToken.None);

        try
        {
            // Deletion runs before the result is checked, so a message is also removed when the
            // send reports an error; a failed delete does not fail the step.
            await _backend.DeleteMessageAsync(createdMessage.Id);
        }
        catch
        {
            // ignore cleanup failure
        }

        // Any non-blank error text counts as failure, even when a response time is present.
        if (!string.IsNullOrWhiteSpace(result.Error))
        {
            AppendLog($">> Error: {result.Error}");
            return false;
        }

        if (result.ResponseTime.HasValue)
        {
            AppendLog($">> Reply received ({result.ResponseTime:F0} ms)");
        }

        return true;
    }

    /// <summary>
    /// Leaves _pjWaferCount untouched; the next reserve and create overwrite it.
    /// </summary>
    private void ResetPjState()
    {
        _pjReservedAndCreated = false;
        _nextSlotIndex = 1;
    }

    /// <summary>
    /// Raises LogScrollRequested after every added line so the view can scroll to the newest entry.
    /// </summary>
    private void AppendLog(string line)
    {
        ActivityLog.Add(line);
        LogScrollRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Commands of other types are skipped by the as casts.
    /// </summary>
    private void RaiseCommandStates()
    {
        (RunFullSessionCommand as AsyncRelayCommand)?.RaiseCanExecuteChanged();
        (Send1WaferCommand as AsyncRelayCommand)?.RaiseCanExecuteChanged();
        (SendNWafersCommand as AsyncRelayCommand)?.RaiseCanExecuteChanged();
        (AbortCommand as RelayCommand)?.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// CallerMemberName fills in the calling property's name, so setters call this with no
    /// argument.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// <summary>
    /// Cancels a running flow; that flow's finally block then disposes the same source again and
    /// clears the field.
    /// </summary>
    public void Dispose()
    {
        _runCts?.Cancel();
        _runCts?.Dispose();
    }
}

/*
 * Backs the scripts screen: it loads the script list from the backend service, tracks the selected
 * script, and exposes commands that open edit dialogs, delete, run, step, abort, export to JSON
 * and import from JSON. Run state lives in _runningScriptId, IsScriptRunning and
 * IsSingleStepRunning. RunScriptAsync sets it, and ClearRunningState resets it when a start fails
 * or when a completed or stopped event arrives from the SignalR service. Each SignalR handler runs
 * its body on the UI dispatcher and ignores events whose script id differs from _runningScriptId.
 * The backend's license status limits how many scripts the user can create or import.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Net.Http.Json;
using System.Text.Json;
using System.Windows;
using System.Windows.Input;
using FactoryHostClient.Wpf.Models;
using FactoryHostClient.Wpf.Services;
using FactoryHostClient.Wpf.Views;
using Microsoft.Win32;

namespace FactoryHostClient.Wpf.ViewModels;

/// <summary>
/// Derived flags such as CanRun and ShowDetailEmptyState have no backing field, so each setter that
/// changes their inputs raises their names itself.
/// </summary>
public class ScriptsViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// This instance creates its own backend object, and every backend call in the class goes
    /// through it.
    /// </summary>
    private readonly SecsBackendService _backend = new();
    /// <summary>
    /// The constructor attaches this service's events first and then starts it without awaiting.
    /// </summary>
    private readonly SignalRService _signalRService = new();

    private ObservableCollection<ScriptDto> _scripts = new();
    private ScriptDto? _selectedScript;
    private bool _isLoading;
    private string _statusMessage = string.Empty;
    /// <summary>
    /// Defaults to true, so a run started without changing the option goes out in single-step mode.
    /// </summary>
    private bool _singleStepMode = true;
    private bool _isScriptRunning;
    private bool _isSingleStepRunning;
    /// <summary>
    /// Holds the id of the script this view model started, or null when nothing is running; every
    /// SignalR handler compares incoming ids against it.
    /// </summary>
    private int? _runningScriptId;
    /// <summary>
    /// Guards HookSignalREvents so the handlers are attached only once, however many times it is
    /// called.
    /// </summary>
    private bool _signalRHooked;
    /// <summary>
    /// Placeholder text shown until RefreshLicenseStatusAsync replaces it with the real status or
    /// the fallback text.
    /// </summary>
    private string _licenseStatusText = "Scripts license";

    public ObservableCollection<ScriptDto> Scripts
    {
        get => _scripts;
        // Assigning a new collection changes the count, so HasScripts and ShowEmptyState are
        // raised alongside Scripts.
        set
        {
            _scripts = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(HasScripts));
            OnPropertyChanged(nameof(ShowEmptyState));
        }
    }

    public ScriptDto? SelectedScript
    {
        get => _selectedScript;
        set
        {
            // Assigning the same value again skips every notification and the detail fetch below.
            if (_selectedScript != value)
            {
                _selectedScript = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(CanDelete));
                OnPropertyChanged(nameof(CanRun));
                OnPropertyChanged(nameof(CanEdit));
                OnPropertyChanged(nameof(CanExport));
                OnPropertyChanged(nameof(ShowDetailEmptyState));

                // A script with no items, or whose items all lack a message name, a template
                // display name and a child script name, counts as a summary copy. Its full version
                // is then fetched. For example, selecting a script whose two items have all three
                // names null starts LoadScriptDetailsAsync(value.Id).
                if (value is not null &&
                    (value.Items is null ||
                     value.Items.Count == 0 ||
                     value.Items.All(i => string.IsNullOrEmpty(i.MessageName) &&
                                          string.IsNullOrEmpty(i.TemplateDisplayName) &&
                                          string.IsNullOrEmpty(i.ChildScriptName))))
                {
                    // The fetch runs without being awaited, so the setter returns at once;
                    // LoadScriptDetailsAsync swallows its own errors.
                    _ = LoadScriptDetailsAsync(value.Id);
                }

                (EditScriptCommand as RelayCommand)?.RaiseCanExecuteChanged();
                (DeleteScriptCommand as RelayCommand)?.RaiseCanExecuteChanged();
                (RunScriptCommand as RelayCommand)?.RaiseCanExecuteChanged();
                (ExportScriptsCommand as RelayCommand)?.RaiseCanExecuteChanged();
            }
        }
    }

    public bool IsLoading
    {
        get => _isLoading;
        set { _isLoading = value; OnPropertyChanged(); }
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set { _statusMessage = value; OnPropertyChanged(); }
    }

    public bool HasScripts => Scripts.Count > 0;
    public bool ShowEmptyState => !IsLoading && !HasScripts;
    public bool ShowDetailEmptyState => SelectedScript == null;
    public bool CanDelete => SelectedScript != null;
    /// <summary>
    /// Also false while a run is in progress, which blocks starting a second run;
    /// RunScriptCommand's predicate repeats the same condition.
    /// </summary>
    public bool CanRun => SelectedScript != null && !IsScriptRunning;
    public bool CanEdit => SelectedScript != null;
    public bool CanExport => SelectedScript != null;

    public string LicenseStatusText
    {
        get => _licenseStatusText;
        set
        {
            // Raises PropertyChanged only when the text actually changes.
            if (_licenseStatusText != value)
            {
                _licenseStatusText = value;
                OnPropertyChanged();
            }
        }
    }

    public bool SingleStepMode
    {
        get => _singleStepMode;
        set { _singleStepMode = value; OnPropertyChanged(); }
    }

    public bool IsScriptRunning
    {
        get => _isScriptRunning;
        set
        {
            // InvalidateRequerySuggested asks WPF's CommandManager to re-query command states, so
            // Run and Abort availability follows this flag.
            if (_isScriptRunning != value)
            {
                _isScriptRunning = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(CanRun));
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public bool IsSingleStepRunning
    {
        get => _isSingleStepRunning;
        set
        {
            // This flag is the CanExecute condition of NextStepCommand, and the requery below
            // refreshes its button.
            if (_isSingleStepRunning != value)
            {
                _isSingleStepRunning = value;
                OnPropertyChanged();
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public ICommand LoadScriptsCommand { get; }
    public ICommand NewScriptCommand { get; }
    public ICommand EditScriptCommand { get; }
    public ICommand DeleteScriptCommand { get; }
    public ICommand RunScriptCommand { get; }
    public ICommand NextStepCommand { get; }
    public ICommand AbortScriptCommand { get; }
    public ICommand ExportScriptsCommand { get; }
    public ICommand ImportScriptsCommand { get; }
    public ICommand ShowLicenseCommand { get; }

    /// <summary>
    /// Each async handler is wrapped in an async lambda, so the command starts the work and
    /// returns; the predicates on Edit, Delete, Run and Export repeat the matching Can* properties.
    /// </summary>
    public ScriptsViewModel()
    {
        LoadScriptsCommand = new RelayCommand(async _ => await LoadScriptsAsync());
        NewScriptCommand = new RelayCommand(async _ => await CreateNewScriptAsync());
        EditScriptCommand = new RelayCommand(_ => EditScript(), _ => SelectedScript != null);
        DeleteScriptCommand = new RelayCommand(async _ => await DeleteScriptAsync(), _ => SelectedScript != null);
        RunScriptCommand = new RelayCommand(async _ => await RunScriptAsync(), _ => SelectedScript != null && !IsScriptRunning);
        NextStepCommand = new RelayCommand(async _ => await NextStepAsync(), _ => IsSingleStepRunning);
        AbortScriptCommand = new RelayCommand(async _ => await AbortScriptAsync(), _ => IsScriptRunning);
        ExportScriptsCommand = new RelayCommand(async _ => await ExportScriptsAsync(), _ => SelectedScript != null);
        ImportScriptsCommand = new RelayCommand(async _ => await ImportScriptsAsync());
        ShowLicenseCommand = new RelayCommand(_ => ShowLicenseDialog());

        // Handlers are attached before the service starts, so no run event can arrive with nothing
        // listening. The start and the license query are then left running without being awaited.
        HookSignalREvents();
        _ = _signalRService.StartAsync();
        _ = RefreshLicenseStatusAsync();
    }

    /// <summary>
    /// The dialog is modal. Once it closes, the license status is read again, so a license
    /// installed in the dialog shows up in LicenseStatusText.
    /// </summary>
    private void ShowLicenseDialog()
    {
        var dialog = new ScriptsLicenseDialog
        {
            Owner = Application.Current?.MainWindow
        };
        dialog.ShowDialog();
        _ = RefreshLicenseStatusAsync();
    }

    /// <summary>
    /// Any failure of the status query is caught and replaced by fallback text, so no caller,
    /// including the fire-and-forget calls, ever sees an exception from here.
    /// </summary>
    private async Task RefreshLicenseStatusAsync()
    {
        try
        {
            var status = await _backend.GetScriptsLicenseStatusAsync();
            // When the status has no CompanyName, the licensed text uses a fixed label instead.
            LicenseStatusText = status.HasUnlimitedScripts
                ? $"Licensed — unlimited scripts ({status.CompanyName ?? "KGSHSCR1"})"
                : "Free — 1 script. Click to install a .clic license for unlimited scripts.";
        }
        catch
        {
            LicenseStatusText = "Scripts license (status unavailable)";
        }
    }

    private void HookSignalREvents()
    {
        if (_signalRHooked)
        {
            return;
        }

        _signalRService.ScriptStarted += OnScriptStarted;
        _signalRService.ScriptWaitingForUser += OnScriptWaitingForUser;
        _signalRService.ScriptCompleted += OnScriptCompleted;
        _signalRService.ScriptStopped += OnScriptStopped;
        _signalRService.ScriptItemStarted += OnScriptItemStarted;
        _signalRService.ScriptItemCompleted += OnScriptItemCompleted;
        _signalRHooked = true;
    }

    /// <summary>
    /// Builds a new collection instead of clearing the old one, so the Scripts setter raises
    /// HasScripts and ShowEmptyState. Failures are shown both in StatusMessage and in a message
    /// box, and IsLoading is reset in every case.
    /// </summary>
    public async Task LoadScriptsAsync()
    {
        try
        {
            IsLoading = true;
            StatusMessage = "Loading scripts...";

            var scripts = await _backend.GetScriptsAsync();
            Scripts = new ObservableCollection<ScriptDto>(scripts);

            StatusMessage = Scripts.Count == 0
                ? "No scripts yet. Create one or import from JSON."
                : $"Loaded {Scripts.Count} script(s)";

            // Create, edit, delete and import all end with this reload, so the license text is
            // refreshed after each of them too.
            await RefreshLicenseStatusAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error loading scripts: {ex.Message}";
            MessageBox.Show(
                $"Failed to load scripts:\n{ex.Message}",
                "Error",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Set while a detail fetch is in flight. A selection change during that time starts no second
    /// fetch: the request is dropped, not queued.
    /// </summary>
    private bool _isLoadingScriptDetails;

    private async Task LoadScriptDetailsAsync(int scriptId)
    {
        if (_isLoadingScriptDetails)
        {
            return;
        }

        // The flag is reset in finally, so a failed fetch doesn't block later ones. Errors are
        // swallowed, and the summary copy simply stays in place.
        try
        {
            _isLoadingScriptDetails = true;
            var script = await _backend.GetScriptAsync(scriptId);
            // The result is applied only if the same script is still selected; if the selection
            // moved on during the await, the fetched copy is discarded.
            if (script != null && _selectedScript != null && _selectedScript.Id == scriptId)
            {
                // IndexOf locates the old summary object so the full copy takes its place in the
                // list. _selectedScript is written directly, not through the setter, so the
                // setter's detail check doesn't run again on the replaced object.
                var index = Scripts.IndexOf(_selectedScript);
                if (index >= 0)
                {
                    Scripts[index] = script;
                    _selectedScript = script;
                    OnPropertyChanged(nameof(SelectedScript));
                    OnPropertyChanged(nameof(CanDelete));
                    OnPropertyChanged(nameof(CanRun));
                    OnPropertyChanged(nameof(CanEdit));
                    OnPropertyChanged(nameof(CanExport));
                }
            }
        }
        catch
        {
        }
        finally
        {
            _isLoadingScriptDetails = false;
        }
    }

    /// <summary>
    /// With no unlimited license, one script is allowed, counted from the loaded list. For example,
    /// unlicensed with Scripts.Count at 1, the user gets the prompt and no editor. If the license
    /// query throws, the check is skipped and the editor opens anyway.
    /// </summary>
    private async Task CreateNewScriptAsync()
    {
        try
        {
            var license = await _backend.GetScriptsLicenseStatusAsync();
            if (!license.HasUnlimitedScripts && Scripts.Count >= 1)
            {
                var result = MessageBox.Show(
                    "Free SECS Host allows 1 script. Install a Scripts .clic license to create more.\n\nOpen License dialog now?",
                    "Scripts License Required",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Information);

                if (result == MessageBoxResult.Yes)
                {
                    ShowLicenseDialog();
                }

                // Returns whether or not the license dialog was opened, so after installing a
                // license the user must start New again.
                return;
            }
        }
        catch
        {
        }

        // A null script opens the dialog for a new script; the list reloads only if the dialog
        // returns true and exposes a Script.
        var dialog = new ScriptEditDialog(null, _backend);
        if (dialog.ShowDialog() == true && dialog.Script != null)
        {
            await LoadScriptsAsync();
        }
    }

    /// <summary>
    /// Synchronous handler: the reload after a successful edit is not awaited, so its errors
    /// surface through LoadScriptsAsync's own message box.
    /// </summary>
    private void EditScript()
    {
        if (SelectedScript == null)
        {
            return;
        }

        var dialog = new ScriptEditDialog(SelectedScript, _backend);
        if (dialog.ShowDialog() == true)
        {
            // Refresh list so the edited name/description shows up in the grid.
            _ = LoadScriptsAsync();
        }
    }

    private async Task DeleteScriptAsync()
    {
        if (SelectedScript == null)
        {
            return;
        }

        var result = MessageBox.Show(
            $"Are you sure you want to delete the script '{SelectedScript.Name}'?",
            "Confirm Delete",
            MessageBoxButton.YesNo,
            MessageBoxImage.Question);

        // Any answer other than Yes, including closing the box, leaves the script untouched.
        if (result != MessageBoxResult.Yes)
        {
            return;
        }

        try
        {
            IsLoading = true;
            StatusMessage = "Deleting script...";

            await _backend.DeleteScriptAsync(SelectedScript.Id);
            // SelectedScript is still set here, so its name can go into the message. It is cleared
            // only after the backend delete succeeds.
            StatusMessage = $"Script '{SelectedScript.Name}' deleted";

            // Clearing the selection through the setter raises the Can* properties and refreshes
            // the Edit, Delete, Run and Export commands before the reload.
            SelectedScript = null;
            await LoadScriptsAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error deleting script: {ex.Message}";
            MessageBox.Show(
                $"Failed to delete script:\n{ex.Message}",
                "Error",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// The checks for a device and for items run before any run state is set, so a refused run
    /// leaves Run enabled and the item states unchanged.
    /// </summary>
    private async Task RunScriptAsync()
    {
        if (SelectedScript == null)
        {
            return;
        }

        try
        {
            IsLoading = true;
            StatusMessage = $"Running script '{SelectedScript.Name}'...";

            var devices = await _backend.GetDevicesAsync();
            // Only the first device reporting IsConnected is used; with several connected devices,
            // the order of the backend's list decides which one.
            var deviceName = devices.FirstOrDefault(d => d.IsConnected)?.Name;
            if (string.IsNullOrEmpty(deviceName))
            {
                StatusMessage = "Cannot run script: no connected device.";
                MessageBox.Show(
                    "No connected devices found. Connect to a device on the Messages tab, then try again.",
                    "No Device",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            // Null or empty Items on the selected object refuses the run with an informational
            // box.
            if (SelectedScript.Items == null || SelectedScript.Items.Count == 0)
            {
                StatusMessage = "Cannot run script: it has no items.";
                MessageBox.Show(
                    "This script has no steps. Edit the script and add at least one item before running.",
                    "Empty Script",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            // Clears the item markers left by a previous run before new item events start setting
            // them.
            ResetExecutionStates(SelectedScript);

            var request = new RunScriptRequest
            {
                DeviceName = deviceName,
                SingleStepMode = SingleStepMode
            };

            // Run state is set before the backend call. SignalR events that arrive while the call
            // is awaited already match _runningScriptId and are not ignored.
            _runningScriptId = SelectedScript.Id;
            IsScriptRunning = true;
            // In single-step mode Next Step is enabled straight away, without waiting for the
            // first waiting-for-user event.
            IsSingleStepRunning = SingleStepMode;

            await _backend.RunScriptAsync(SelectedScript.Id, request);
            StatusMessage = SingleStepMode
                ? $"Script '{SelectedScript.Name}' started in single-step mode. Use Next Step to continue."
                : $"Script '{SelectedScript.Name}' is running...";
        }
        catch (Exception ex)
        {
            // A failed start clears the run state, so Run becomes available again and Abort and
            // Next Step turn off.
            ClearRunningState();
            StatusMessage = $"Run failed: {ex.Message}";
            MessageBox.Show(
                $"Failed to start script:\n{ex.Message}",
                "Run Failed",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Only sends the continue request. IsSingleStepRunning is left unchanged here;
    /// OnScriptWaitingForUser and ClearRunningState are what change it.
    /// </summary>
    private async Task NextStepAsync()
    {
        if (!_runningScriptId.HasValue)
        {
            return;
        }

        try
        {
            await _backend.ContinueScriptAsync(_runningScriptId.Value);
            StatusMessage = "Continuing to next step...";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error continuing script: {ex.Message}";
            MessageBox.Show(
                $"Failed to continue script:\n{ex.Message}",
                "Error",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Only requests the stop after confirmation; the run state stays set until a stopped or
    /// completed event for this id arrives.
    /// </summary>
    private async Task AbortScriptAsync()
    {
        if (!_runningScriptId.HasValue)
        {
            return;
        }

        try
        {
            var result = MessageBox.Show(
                "Abort the running script?",
                "Confirm Abort",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            if (result == MessageBoxResult.Yes)
            {
                await _backend.StopScriptAsync(_runningScriptId.Value);
                StatusMessage = "Abort requested...";
            }
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error aborting script: {ex.Message}";
            MessageBox.Show(
                $"Failed to abort script:\n{ex.Message}",
                "Error",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    private async Task ExportScriptsAsync()
    {
        if (SelectedScript == null)
        {
            return;
        }

        try
        {
            // Always fetch the full script (with its items) before export.
            var fullScript = await _backend.GetScriptAsync(SelectedScript.Id) ?? SelectedScript;

            // The document holds a list, so the single script is wrapped in an array. Items carry
            // message, template and child script names rather than ids, and import resolves them
            // by name.
            var document = BuildExportDocument(new[] { fullScript });

            // The suggested file name is the script name with invalid file-name characters
            // replaced.
            var dialog = new SaveFileDialog
            {
                Filter = "JSON files (*.json)|*.json",
                FileName = SanitizeFileName(fullScript.Name) + ".json",
                Title = "Export Script"
            };

            // Cancelling the dialog returns before anything is serialized or written.
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            var json = JsonSerializer.Serialize(document, ExportJsonOptions);
            // The write runs on the thread pool so the UI thread stays free; File.WriteAllText
            // replaces an existing file of the same name.
            await Task.Run(() => File.WriteAllText(dialog.FileName, json));
            StatusMessage = $"Exported '{fullScript.Name}' to {Path.GetFileName(dialog.FileName)}";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Export failed: {ex.Message}";
            MessageBox.Show(
                $"Failed to export script:\n{ex.Message}",
                "Export Failed",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Reads and parses the file, rejects a document with no scripts, creates the scripts through
    /// ImportScriptsFromDocumentAsync, then reloads. Any exception, including limits thrown by the
    /// license checks, ends in the Import Failed box.
    /// </summary>
    private async Task ImportScriptsAsync()
    {
        try
        {
            var dialog = new OpenFileDialog
            {
                Filter = "JSON files (*.json)|*.json",
                Title = "Import Scripts"
            };

            if (dialog.ShowDialog() != true)
            {
                return;
            }

            var json = await Task.Run(() => File.ReadAllText(dialog.FileName));
            // Deserialize returns null for a JSON null literal and throws on malformed JSON, so
            // both cases are handled: one by the check below, the other by the catch.
            var document = JsonSerializer.Deserialize<ScriptExportDocument>(json, ExportJsonOptions);
            if (document?.Scripts == null || document.Scripts.Count == 0)
            {
                MessageBox.Show(
                    "The selected file does not contain any scripts.",
                    "Import",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            // Reloads whether or not warnings were collected, since some scripts may have been
            // created even when steps failed.
            var importResult = await ImportScriptsFromDocumentAsync(document);
            await LoadScriptsAsync();

            StatusMessage = importResult.Warnings.Count == 0
                ? $"Imported {importResult.CreatedScripts.Count} script(s)."
                : $"Imported {importResult.CreatedScripts.Count} script(s) with {importResult.Warnings.Count} warning(s).";

            if (importResult.Warnings.Count > 0)
            {
                MessageBox.Show(
                    string.Join(Environment.NewLine, importResult.Warnings),
                    "Import Warnings",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
        }
        catch (Exception ex)
        {
            StatusMessage = $"Import failed: {ex.Message}";
            MessageBox.Show(
                $"Failed to import scripts:\n{ex.Message}",
                "Import Failed",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Fetches existing scripts, messages, template names and the license once, up front. Both
    /// license limits are checked before anything is created, so a rejected import throws and
    /// leaves the backend unchanged.
    /// </summary>
    public async Task<ScriptImportResult> ImportScriptsFromDocumentAsync(ScriptExportDocument document)
    {
        var result = new ScriptImportResult();
        var existingScripts = (await _backend.GetScriptsAsync()).ToList();
        var messages = await _backend.GetMessagesAsync();
        var templates = (await _backend.GetTemplateNamesAsync()).ToHashSet(StringComparer.OrdinalIgnoreCase);

        var license = await _backend.GetScriptsLicenseStatusAsync();
        // Counts the names that would be new. Blank names are dropped, names are trimmed and
        // compared without case, and names already on the backend are excluded. Example: file
        // names "A", " a ", "B" with "b" existing become "A", "a", "B", then "A", "B", then just
        // "A", a count of 1.
        var distinctNewScriptNames = document.Scripts
            .Where(s => !string.IsNullOrWhiteSpace(s.Name))
            .Select(s => s.Name.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Where(name => existingScripts.All(e => !string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase)))
            .ToList();
        var newScriptCount = distinctNewScriptNames.Count;

        if (!license.HasUnlimitedScripts)
        {
            // Free slots are one minus the existing count, floored at zero. With 0 existing there
            // is 1 slot, with 1 there are 0, and with 3 it is Max(0, -2) = 0.
            var maxNewScripts = Math.Max(0, 1 - existingScripts.Count);
            if (newScriptCount > maxNewScripts)
            {
                var message = maxNewScripts == 0
                    ? "Free SECS Host allows 1 script. Install a Scripts .clic license (Scripts → License…) before importing more."
                    : $"Free SECS Host allows 1 script. This import would create {newScriptCount} new script(s); only {maxNewScripts} free slot(s) remain. Install a Scripts .clic license, or import a single script.";
                throw new InvalidOperationException(message);
            }
        }

        // Any Script-type item anywhere in the file rejects an unlicensed import, whatever the
        // slot count.
        var anyNestedScript = document.Scripts.Any(s => s.Items?.Any(i => i.Type == ScriptItemType.Script) == true);
        if (anyNestedScript && !license.HasUnlimitedScripts)
        {
            throw new InvalidOperationException(
                "Nested script items require a Scripts .clic license. Install one via Scripts → License…, or remove nested Script steps from the import file.");
        }

        // Starts from existing names, compared without case. Each created script is added in the
        // loop, so a later script in the file can use an earlier one as its child, while a child
        // that appears later in the file is reported as not found.
        var scriptNameToId = existingScripts.ToDictionary(s => s.Name, s => s.Id, StringComparer.OrdinalIgnoreCase);

        foreach (var exportScript in document.Scripts)
        {
            if (string.IsNullOrWhiteSpace(exportScript.Name))
            {
                result.Warnings.Add("Skipped a script with no name.");
                continue;
            }

            // A name already in the map, whether it came from the backend or was created earlier
            // in this import, is skipped with a warning.
            if (scriptNameToId.ContainsKey(exportScript.Name))
            {
                result.Warnings.Add($"Script '{exportScript.Name}' already exists and was skipped.");
                continue;
            }

            var created = await _backend.CreateScriptAsync(new CreateScriptDto
            {
                Name = exportScript.Name.Trim(),
                Description = exportScript.Description
            });

            // The map is keyed by the name the backend returned, so later child lookups match the
            // stored name.
            scriptNameToId[created.Name] = created.Id;

            // A positive OrderPosition from the file is kept; otherwise the item's index plus one
            // is used. For example, the third item with OrderPosition 0 gets 3.
            for (var i = 0; i < exportScript.Items.Count; i++)
            {
                var exportItem = exportScript.Items[i];
                var createItem = new CreateScriptItemDto
                {
                    OrderPosition = exportItem.OrderPosition > 0 ? exportItem.OrderPosition : i + 1,
                    Type = exportItem.Type,
                    DelayMs = exportItem.DelayMs
                };

                // An unresolved reference only adds a warning; the item is still sent below with
                // that reference left unset.
                switch (exportItem.Type)
                {
                    // A message name takes priority over a template name, and a name that matches
                    // no message gives a warning without trying the template. The message lookup
                    // compares names without case and takes the first match.
                    case ScriptItemType.Message:
                        if (!string.IsNullOrWhiteSpace(exportItem.MessageName))
                        {
                            var message = messages.FirstOrDefault(m =>
                                string.Equals(m.Name, exportItem.MessageName, StringComparison.OrdinalIgnoreCase));
                            if (message != null)
                            {
                                createItem.MessageId = message.Id;
                            }
                            else
                            {
                                result.Warnings.Add($"Script '{exportScript.Name}' step {createItem.OrderPosition}: message '{exportItem.MessageName}' not found.");
                            }
                        }
                        else if (!string.IsNullOrWhiteSpace(exportItem.TemplateName))
                        {
                            // The template set was built without case, so "Foo" matches a stored
                            // "foo"; the file's spelling is what gets sent.
                            if (templates.Contains(exportItem.TemplateName))
                            {
                                createItem.TemplateName = exportItem.TemplateName;
                            }
                            else
                            {
                                result.Warnings.Add($"Script '{exportScript.Name}' step {createItem.OrderPosition}: template '{exportItem.TemplateName}' not found.");
                            }
                        }
                        else
                        {
                            result.Warnings.Add($"Script '{exportScript.Name}' step {createItem.OrderPosition}: message item has no message or template name.");
                        }

                        break;

                    case ScriptItemType.Script:
                        if (!string.IsNullOrWhiteSpace(exportItem.ChildScriptName) &&
                            scriptNameToId.TryGetValue(exportItem.ChildScriptName, out var childId))
                        {
                            createItem.ChildScriptId = childId;
                        }
                        else
                        {
                            result.Warnings.Add($"Script '{exportScript.Name}' step {createItem.OrderPosition}: child script '{exportItem.ChildScriptName}' not found.");
                        }

                        break;

                    case ScriptItemType.Delay:
                        // A null, zero or negative delay adds a warning, but the item is still
                        // sent with that value.
                        if (createItem.DelayMs is null or <= 0)
                        {
                            result.Warnings.Add($"Script '{exportScript.Name}' step {createItem.OrderPosition}: invalid delay value.");
                        }

                        break;
                }

                // Each item has its own try, so one rejected item doesn't stop the rest. A failure
                // in CreateScriptAsync is not caught here: it ends the whole import, and scripts
                // created before it remain.
                try
                {
                    await _backend.AddScriptItemAsync(created.Id, createItem);
                }
                catch (Exception ex)
                {
                    result.Warnings.Add($"Script '{exportScript.Name}' step {createItem.OrderPosition}: {ex.Message}");
                }
            }

            // Re-reads the script so the result holds items as stored; if the read returns null,
            // the script exists but is left out of CreatedScripts.
            var refreshed = await _backend.GetScriptAsync(created.Id);
            if (refreshed != null)
            {
                result.CreatedScripts.Add(refreshed);
            }
        }

        return result;
    }

    /// <summary>
    /// Items are sorted by OrderPosition, and null items become an empty list. TemplateName, not
    /// the display name, is exported, which is what import checks against the template set.
    /// ExportedAt is taken in UTC.
    /// </summary>
    private static ScriptExportDocument BuildExportDocument(IEnumerable<ScriptDto> scripts)
    {
        return new ScriptExportDocument
        {
            ExportedAt = DateTime.UtcNow,
            Scripts = scripts.Select(script => new ScriptExportDto
            {
                Name = script.Name,
                Description = script.Description,
                Items = (script.Items ?? new List<ScriptItemDto>())
                    .OrderBy(i => i.OrderPosition)
                    .Select(item => new ScriptExportItemDto
                    {
                        OrderPosition = item.OrderPosition,
                        Type = item.Type,
                        MessageName = item.MessageName,
                        TemplateName = item.TemplateName,
                        ChildScriptName = item.ChildScriptName,
                        DelayMs = item.DelayMs
                    })
                    .ToList()
            }).ToList()
        };
    }

    /// <summary>
    /// Each invalid file-name character becomes an underscore, so "Load/Unload" becomes
    /// "Load_Unload"; a result that is empty or whitespace falls back to "script".
    /// </summary>
    private static string SanitizeFileName(string name)
    {
        foreach (var c in Path.GetInvalidFileNameChars())
        {
            name = name.Replace(c, '_');
        }

        return string.IsNullOrWhiteSpace(name) ? "script" : name;
    }

    private void OnScriptStarted(ScriptStartedEventArgs e)
    {
        // Dispatcher.Invoke runs the body on the UI thread and blocks the calling thread until it
        // finishes, because the body changes bound properties and items.
        Application.Current.Dispatcher.Invoke(() =>
        {
            if (_runningScriptId != e.ScriptId)
            {
                return;
            }

            // Item states are reset again when the server reports the start, on whichever copy
            // FindScriptById finds.
            var script = FindScriptById(e.ScriptId);
            if (script != null)
            {
                ResetExecutionStates(script);
            }

            StatusMessage = $"Running '{e.ScriptName}'...";
        });
    }

    private void OnScriptWaitingForUser(ScriptWaitingForUserEventArgs e)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            if (_runningScriptId != e.ScriptId)
            {
                return;
            }

            StatusMessage = $"Waiting at step {e.OrderPosition}. Click Next Step to continue.";
            // Each pause turns Next Step back on, so the user can advance one step at a time.
            IsSingleStepRunning = true;
        });
    }

    private void OnScriptCompleted(ScriptCompletedEventArgs e)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            if (_runningScriptId != e.ScriptId)
            {
                return;
            }

            StatusMessage = e.Success
                ? "Script completed successfully."
                : $"Script failed: {e.ErrorMessage ?? "Unknown error"}";

            // The box is shown only for failures with a non-empty message. It is modal inside
            // Invoke, so the event's thread waits until the user dismisses it.
            if (!e.Success && !string.IsNullOrWhiteSpace(e.ErrorMessage))
            {
                MessageBox.Show(
                    e.ErrorMessage,
                    "Script Failed",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }

            // Cleared last, so the status text is set while the id still matches; events arriving
            // afterwards for this id are ignored.
            ClearRunningState();
        });
    }

    private void OnScriptStopped(ScriptStoppedEventArgs e)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            if (_runningScriptId != e.ScriptId)
            {
                return;
            }

            StatusMessage = "Script aborted.";
            ClearRunningState();
        });
    }

    private void OnScriptItemStarted(ScriptItemStateEventArgs e)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            if (_runningScriptId != e.ScriptId)
            {
                return;
            }

            // The item is looked up by id first and by position second; if neither matches, the
            // event changes nothing.
            var item = FindItemById(e.ScriptId, e.ItemId, e.OrderPosition);
            if (item != null)
            {
                item.ExecutionState = ScriptItemExecutionState.Running;
            }
        });
    }

    private void OnScriptItemCompleted(ScriptItemStateEventArgs e)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            if (_runningScriptId != e.ScriptId)
            {
                return;
            }

            var item = FindItemById(e.ScriptId, e.ItemId, e.OrderPosition);
            if (item != null)
            {
                // A failed step is marked Failed, and the run itself ends only when the completed
                // or stopped event arrives.
                item.ExecutionState = e.Success
                    ? ScriptItemExecutionState.Completed
                    : ScriptItemExecutionState.Failed;
            }
        });
    }

    /// <summary>
    /// Searches the list first, then falls back to the selected object when the list holds no
    /// script with that id but the selection does.
    /// </summary>
    private ScriptDto? FindScriptById(int scriptId)
    {
        return Scripts.FirstOrDefault(s => s.Id == scriptId) ??
               (_selectedScript?.Id == scriptId ? _selectedScript : null);
    }

    /// <summary>
    /// An item id match wins; otherwise the first item at the event's OrderPosition is used. For
    /// example, an event with ItemId 0 and OrderPosition 2 that matches no id picks the item at
    /// position 2.
    /// </summary>
    private ScriptItemDto? FindItemById(int scriptId, int itemId, int orderPosition)
    {
        var script = FindScriptById(scriptId);
        if (script?.Items == null)
        {
            return null;
        }

        return script.Items.FirstOrDefault(i => i.Id == itemId) ??
               script.Items.FirstOrDefault(i => i.OrderPosition == orderPosition);
    }

    /// <summary>
    /// Scripts with null Items are left alone; otherwise every item's execution state is reset
    /// through its own method.
    /// </summary>
    private static void ResetExecutionStates(ScriptDto script)
    {
        if (script.Items == null)
        {
            return;
        }

        foreach (var item in script.Items)
        {
            item.ResetExecutionState();
        }
    }

    /// <summary>
    /// The id is cleared first, so a later event for the finished run no longer matches; both
    /// setters then raise their notifications and requery the commands.
    /// </summary>
    private void ClearRunningState()
    {
        _runningScriptId = null;
        IsScriptRunning = false;
        IsSingleStepRunning = false;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling property's name, so setters can call this with no
    /// argument.
    /// </summary>
    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Web defaults give camelCase names and case-insensitive matching on read. Export and import
    /// share this one instance, so their property names match, and WriteIndented keeps exported
    /// files readable.
    /// </summary>
    private static readonly JsonSerializerOptions ExportJsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };
}

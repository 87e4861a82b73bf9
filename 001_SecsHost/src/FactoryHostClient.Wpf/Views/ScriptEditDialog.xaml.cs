/*
 * Provides a WPF dialog that creates or edits a script: an ordered list of steps, each sending a
 * SECS message, waiting for a delay or running another script. The window is its own data context,
 * so bound controls read and write the properties here, and setters raise change events for the
 * flags that depend on them. On load it fetches saved messages, templates and child scripts from
 * the backend service. The add, configure, move and delete handlers change only the local
 * ScriptItems list. Nothing reaches the backend until Save writes the script header, removes
 * dropped steps, then adds or updates each remaining step in list order.
 */
using FactoryHostClient.Wpf.Helpers;
using FactoryHostClient.Wpf.Models;
using FactoryHostClient.Wpf.Services;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace FactoryHostClient.Wpf.Views
{
    public partial class ScriptEditDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backend service used for every load, lookup and save in this dialog.
        /// </summary>
        private readonly SecsBackendService _backend;
        /// <summary>
        /// Script passed to the constructor; null means the dialog creates a new script. Save
        /// compares against its Items to find steps the user removed, and its Id excludes it from
        /// the child-script choices.
        /// </summary>
        private readonly ScriptDto? _originalScript;

        /// <summary>
        /// Item-type choice from the combo box, matched against "Message", "Delay" or "Script". The
        /// setter only acts when the value changes, and then notifies each Is* flag, because those
        /// flags are computed from this value and drive which input panel is visible.
        /// </summary>
        public string? NewItemType
        {
            get => _newItemType;
            set
            {
                if (_newItemType != value)
                {
                    _newItemType = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(IsMessageType));
                    OnPropertyChanged(nameof(IsDelayType));
                    OnPropertyChanged(nameof(IsScriptType));
                    OnPropertyChanged(nameof(IsSavedMessageSource));
                    OnPropertyChanged(nameof(IsTemplateSource));
                }
            }
        }

        /// <summary>
        /// Message source for new Message steps, "saved" or "template". Changing it re-notifies the
        /// two source flags, which also depend on NewItemType.
        /// </summary>
        public string? MessageSource
        {
            get => _messageSource;
            set
            {
                if (_messageSource != value)
                {
                    _messageSource = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(IsSavedMessageSource));
                    OnPropertyChanged(nameof(IsTemplateSource));
                }
            }
        }


        /// <summary>
        /// Stays null until Save succeeds. It is then set to a fresh copy of the script read back
        /// from the backend, so the caller gets server-assigned ids and order.
        /// </summary>
        public ScriptDto? Script { get; private set; }

        private string _scriptName = string.Empty;
        public string ScriptName
        {
            get => _scriptName;
            set { _scriptName = value; OnPropertyChanged(); }
        }

        private string _scriptDescription;
        public string ScriptDescription
        {
            get => _scriptDescription;
            set { _scriptDescription = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Working copy of the steps, held in display order. Positions are renumbered 1..n after
        /// every add, delete or move.
        /// </summary>
        private ObservableCollection<ScriptItemDto> _scriptItems = new();
        public ObservableCollection<ScriptItemDto> ScriptItems
        {
            get => _scriptItems;
            set { _scriptItems = value; OnPropertyChanged(); }
        }

        private ScriptItemDto? _selectedItem;
        /// <summary>
        /// Setting the selection also notifies CanConfigureSelectedItem, so the Configure button's
        /// enabled state follows the selected row.
        /// </summary>
        public ScriptItemDto? SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(CanConfigureSelectedItem));
            }
        }

        /// <summary>
        /// True only for a Message step that already points at a saved message, a template name or
        /// an SxFy string. Delay and Script steps, or an empty message step, leave nothing to
        /// configure.
        /// </summary>
        public bool CanConfigureSelectedItem
            => SelectedItem is { Type: ScriptItemType.Message }
               && (SelectedItem.MessageId.HasValue
                   || !string.IsNullOrWhiteSpace(SelectedItem.TemplateName)
                   || !string.IsNullOrWhiteSpace(SelectedItem.StreamFunction));

        private string _statusMessage = string.Empty;
        public string StatusMessage
        {
            get => _statusMessage;
            set { _statusMessage = value; OnPropertyChanged(); }
        }

        private bool _statusIsError;
        public bool StatusIsError
        {
            get => _statusIsError;
            // Returns early when the value is unchanged, so no change event is raised for the same
            // value.
            private set
            {
                if (_statusIsError == value)
                {
                    return;
                }

                _statusIsError = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Sets dialog status. The error flag is only set for a non-empty message.</summary>
        private void SetStatus(string message, bool isError = false)
        {
            StatusIsError = isError && !string.IsNullOrEmpty(message);
            StatusMessage = message;
        }

        private string? _newItemType = "Message";

        private string? _messageSource = "saved";

        private SecsMessageDto? _selectedSavedMessage;
        public SecsMessageDto? SelectedSavedMessage
        {
            get => _selectedSavedMessage;
            set { _selectedSavedMessage = value; OnPropertyChanged(); }
        }

        private string? _selectedTemplate;
        public string? SelectedTemplate
        {
            get => _selectedTemplate;
            set { _selectedTemplate = value; OnPropertyChanged(); }
        }

        private TemplateInfoDto? _selectedTemplateInfo;
        /// <summary>
        /// Also copies the template's name into SelectedTemplate, or null when cleared, so both
        /// properties always describe the same choice.
        /// </summary>
        public TemplateInfoDto? SelectedTemplateInfo
        {
            get => _selectedTemplateInfo;
            set
            {
                _selectedTemplateInfo = value;
                SelectedTemplate = value?.Name;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Delay for a new Delay step in milliseconds. It starts at 1000 and is reset to 1000 after
        /// each successful add.
        /// </summary>
        private int _delayMs = 1000;
        public int DelayMs
        {
            get => _delayMs;
            set { _delayMs = value; OnPropertyChanged(); }
        }

        private ObservableCollection<SecsMessageDto> _savedMessages = new();
        public ObservableCollection<SecsMessageDto> SavedMessages
        {
            get => _savedMessages;
            set { _savedMessages = value; OnPropertyChanged(); }
        }

        private ObservableCollection<string> _templates = new();
        public ObservableCollection<string> Templates
        {
            get => _templates;
            set { _templates = value; OnPropertyChanged(); }
        }

        private ObservableCollection<TemplateInfoDto> _templatesWithInfo = new();
        public ObservableCollection<TemplateInfoDto> TemplatesWithInfo
        {
            get => _templatesWithInfo;
            set { _templatesWithInfo = value; OnPropertyChanged(); }
        }

        private ObservableCollection<ScriptDto> _availableChildScripts = new();
        public ObservableCollection<ScriptDto> AvailableChildScripts
        {
            get => _availableChildScripts;
            set { _availableChildScripts = value; OnPropertyChanged(); }
        }

        private ScriptDto? _selectedChildScript;
        public ScriptDto? SelectedChildScript
        {
            get => _selectedChildScript;
            set { _selectedChildScript = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// These flags compare exact strings, so a null or unknown NewItemType makes all three
        /// false. Both source flags also require a Message type.
        /// </summary>
        public bool IsMessageType => NewItemType == "Message";
        public bool IsDelayType => NewItemType == "Delay";
        public bool IsScriptType => NewItemType == "Script";
        public bool IsSavedMessageSource => IsMessageType && MessageSource == "saved";
        public bool IsTemplateSource => IsMessageType && MessageSource == "template";

        /// <summary>
        /// The data context must be set before the property assignments below, so the bound fields
        /// show the loaded values. Steps are sorted by OrderPosition because the list order is what
        /// Save later writes back as positions.
        /// </summary>
        public ScriptEditDialog(ScriptDto? script, SecsBackendService backend)
        {
            InitializeComponent();
            DataContext = this;
            _backend = backend;
            _originalScript = script;

            if (script != null)
            {
                ScriptName = script.Name;
                ScriptDescription = script.Description;
                ScriptItems = new ObservableCollection<ScriptItemDto>(
                    script.Items.OrderBy(i => i.OrderPosition));
                Title = "Edit Script";
            }
            else
            {
                Title = "New Script";
            }

            // Backend data is loaded in the Loaded handler rather than here, so the window is
            // shown before the async calls run.
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Runs after the data load, whether it succeeded or failed. It then selects the combo
        /// entry whose Tag equals the current NewItemType and MessageSource, so the combos show the
        /// defaults "Message" and "saved". That selection fires the change handlers, which write
        /// back the same value; the setters ignore it because it is equal.
        /// </summary>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            await LoadDataAsync();
            
            // Set combo box selections
            if (NewItemTypeComboBox != null)
            {
                foreach (ComboBoxItem item in NewItemTypeComboBox.Items)
                {
                    if (item.Tag?.ToString() == NewItemType)
                    {
                        NewItemTypeComboBox.SelectedItem = item;
                        break;
                    }
                }
            }
            
            if (MessageSourceComboBox != null)
            {
                foreach (ComboBoxItem item in MessageSourceComboBox.Items)
                {
                    if (item.Tag?.ToString() == MessageSource)
                    {
                        MessageSourceComboBox.SelectedItem = item;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the chosen entry's string Tag into NewItemType. Entries without a string Tag are
        /// ignored.
        /// </summary>
        private void OnItemTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox combo && combo.SelectedItem is ComboBoxItem item)
            {
                if (item.Tag is string value)
                {
                    NewItemType = value;
                }
            }
        }

        /// <summary>
        /// Same pattern as the item-type handler, writing the chosen entry's Tag into
        /// MessageSource.
        /// </summary>
        private void OnMessageSourceChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox combo && combo.SelectedItem is ComboBoxItem item)
            {
                if (item.Tag is string value)
                {
                    MessageSource = value;
                }
            }
        }

        /// <summary>
        /// Runs four backend calls one after another. An exception stops the remaining loads, so
        /// the earlier collections keep their new data while the later ones stay empty or
        /// unchanged. The failure is shown both in the status bar and in a message box.
        /// </summary>
        private async Task LoadDataAsync()
        {
            try
            {
                SetStatus("Loading messages and templates...");

                // Load saved messages
                var messages = await _backend.GetMessagesAsync();
                SavedMessages = new ObservableCollection<SecsMessageDto>(messages);
                OnPropertyChanged(nameof(SavedMessages));

                // Load template names (simple list)
                var templateNames = await _backend.GetTemplateNamesAsync();
                Templates = new ObservableCollection<string>(templateNames);
                OnPropertyChanged(nameof(Templates));

                // Load templates with info (S/F)
                var templates = await _backend.GetTemplatesWithInfoAsync();
                TemplatesWithInfo = new ObservableCollection<TemplateInfoDto>(templates);
                OnPropertyChanged(nameof(TemplatesWithInfo));

                // Load available child scripts
                var currentScriptId = _originalScript?.Id ?? 0;
                var childScripts = await _backend.GetAvailableChildScriptsAsync(currentScriptId);
                AvailableChildScripts = new ObservableCollection<ScriptDto>(childScripts);
                OnPropertyChanged(nameof(AvailableChildScripts));

                SetStatus($"Loaded {SavedMessages.Count} messages, {Templates.Count} templates, {AvailableChildScripts.Count} child scripts");
            }
            catch (Exception ex)
            {
                SetStatus("Error loading data: " + ex.Message, true);
                MessageBox.Show($"Failed to load messages/templates:\n{ex.Message}", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Builds one step from the current input panel and appends it. Any failed check sets a
        /// status hint and returns before the list changes, leaving the user's inputs in place.
        /// </summary>
        private async void OnAddItemClick(object sender, RoutedEventArgs e)
        {
            try
            {
                SetStatus(string.Empty);

                // The starting position is Count + 1; for example, with three steps the new one
                // gets 4. UpdateOrderPositions renumbers the list after the add anyway.
                var newItem = new ScriptItemDto
                {
                    OrderPosition = ScriptItems.Count + 1,
                    Type = NewItemType switch
                    {
                        "Message" => ScriptItemType.Message,
                        "Script" => ScriptItemType.Script,
                        _ => ScriptItemType.Delay
                    }
                };

                if (newItem.Type == ScriptItemType.Message)
                {
                    if (MessageSource == "saved")
                    {
                        if (SelectedSavedMessage == null)
                        {
                            SetStatus("Please select a saved message");
                            return;
                        }
                        newItem.MessageId = SelectedSavedMessage.Id;
                        newItem.MessageName = SelectedSavedMessage.Name;
                        // The SxFy label is built from the message's stream and function numbers;
                        // stream 1 and function 13 give "S1F13".
                        newItem.StreamFunction = $"S{SelectedSavedMessage.StreamNumber}F{SelectedSavedMessage.FunctionNumber}";
                    }
                    else if (MessageSource == "template")
                    {
                        if (SelectedTemplateInfo == null)
                        {
                            SetStatus("Please select a template");
                            return;
                        }

                        string streamFunction = $"S{SelectedTemplateInfo.StreamNumber}F{SelectedTemplateInfo.FunctionNumber}";
                        newItem.StreamFunction = streamFunction;

                        // When the template needs parameter values, the user must fill them in a
                        // dialog first. The step then refers to the resulting saved message
                        // instead of the template. Cancelling that dialog aborts the whole add.
                        if (await ShouldConfigureTemplateAsync(SelectedTemplateInfo.Name, streamFunction))
                        {
                            var configured = await ShowConfigureDialogAsync(
                                SelectedTemplateInfo.Name,
                                streamFunction,
                                newItem.OrderPosition,
                                existingMessageId: null);

                            if (configured == null)
                            {
                                SetStatus("Add cancelled — parameters not configured.");
                                return;
                            }

                            ApplyConfiguredMessage(newItem, configured);
                        }
                        else
                        {
                            // A template that needs no parameters is stored by name, with no
                            // MessageId.
                            newItem.TemplateName = SelectedTemplateInfo.Name;
                            newItem.TemplateDisplayName = SelectedTemplateInfo.Name;
                        }
                    }
                }
                else if (newItem.Type == ScriptItemType.Delay)
                {
                    // Zero and negative delays are rejected.
                    if (DelayMs <= 0)
                    {
                        SetStatus("Delay must be greater than 0");
                        return;
                    }
                    newItem.DelayMs = DelayMs;
                }
                else if (newItem.Type == ScriptItemType.Script)
                {
                    if (SelectedChildScript == null)
                    {
                        SetStatus("Please select a child script");
                        return;
                    }
                    newItem.ChildScriptId = SelectedChildScript.Id;
                    newItem.ChildScriptName = SelectedChildScript.Name;
                }

                ScriptItems.Add(newItem);
                UpdateOrderPositions();

                // Reset selection
                SelectedSavedMessage = null;
                SelectedTemplate = null;
                SelectedTemplateInfo = null;
                SelectedChildScript = null;
                DelayMs = 1000;
                SetStatus(string.Empty);
            }
            catch (Exception ex)
            {
                SetStatus("Error adding item: " + ex.Message, true);
            }
        }

        /// <summary>
        /// Opens the parameter dialog for the selected Message step and rebinds the step to the
        /// message it returns.
        /// </summary>
        private async void OnConfigureItemClick(object sender, RoutedEventArgs e)
        {
            try
            {
                SetStatus(string.Empty);

                var item = SelectedItem;
                if (item is not { Type: ScriptItemType.Message })
                {
                    SetStatus("Select a message step to configure.");
                    return;
                }

                // A stored SxFy is preferred. Otherwise it is rebuilt from the linked saved
                // message, which costs one backend call.
                string? streamFunction = item.StreamFunction
                    ?? (item.MessageId.HasValue
                        ? await ResolveStreamFunctionFromMessageAsync(item.MessageId.Value)
                        : null);

                if (string.IsNullOrWhiteSpace(streamFunction))
                {
                    SetStatus("Could not determine SxFx for this step.", isError: true);
                    return;
                }

                // The lookup name falls back from template name, to message name, to SxFy. A name
                // containing a middle dot or " - " is not used for the lookup; the SxFy string
                // replaces it.
                string templateName = item.TemplateName ?? item.MessageName ?? streamFunction;
                if (templateName.Contains('·') || templateName.Contains(" - ", StringComparison.Ordinal))
                {
                    templateName = streamFunction;
                }

                var configured = await ShowConfigureDialogAsync(
                    templateName,
                    streamFunction,
                    item.OrderPosition,
                    item.MessageId);

                if (configured == null)
                {
                    SetStatus("Configure cancelled.");
                    return;
                }

                // Removing the step and reinserting it at the same index raises collection-change
                // events, so bound rows redraw with the new message data. An index of -1 means the
                // step is no longer in the list, so it is updated but not reinserted.
                int index = ScriptItems.IndexOf(item);
                ApplyConfiguredMessage(item, configured);
                if (index >= 0)
                {
                    ScriptItems.RemoveAt(index);
                    ScriptItems.Insert(index, item);
                }

                SelectedItem = item;
                SetStatus($"Configured step {item.OrderPosition} → {configured.Name}");

                // Reloads saved messages so the picker includes the message the dialog produced.
                var refreshed = await _backend.GetMessagesAsync();
                SavedMessages = new ObservableCollection<SecsMessageDto>(refreshed);
                OnPropertyChanged(nameof(SavedMessages));
            }
            catch (Exception ex)
            {
                SetStatus("Configure failed: " + ex.Message, isError: true);
            }
        }

        /// <summary>
        /// Decides in this order: the editor's forced-configuration list gives true, a header-only
        /// SxFy gives false, and a missing template gives false. Otherwise the template's bodies
        /// are loaded into a throwaway editor, and configuration is needed only if that yields at
        /// least one parameter.
        /// </summary>
        private async Task<bool> ShouldConfigureTemplateAsync(string templateName, string streamFunction)
        {
            if (MessageParameterEditor.RequiresConfiguration(streamFunction))
                return true;

            if (MessageParameterEditor.IsHeaderOnly(streamFunction))
                return false;

            // The template is looked up by name first, then by its SxFy string.
            var template = await _backend.GetTemplateAsync(templateName)
                          ?? await _backend.GetTemplateAsync(streamFunction);
            if (template == null)
                return false;

            var editor = new MessageParameterEditor();
            editor.ApplyTemplate(template.Name, streamFunction, MessageParameterEditor.TemplateBodiesToMessageBodies(template));
            return editor.Parameters.Count > 0;
        }

        /// <summary>
        /// Resolves the template with the same name-then-SxFy lookup and opens the parameter dialog
        /// as a child of this window. It returns the resulting message only when the dialog closes
        /// with true. A missing template or a cancel gives null; only the missing template sets an
        /// error status.
        /// </summary>
        private async Task<SecsMessageDto?> ShowConfigureDialogAsync(
            string templateName,
            string streamFunction,
            int stepOrder,
            int? existingMessageId)
        {
            var template = await _backend.GetTemplateAsync(templateName)
                          ?? await _backend.GetTemplateAsync(streamFunction);

            if (template == null)
            {
                SetStatus($"Template '{templateName}' not found.", isError: true);
                return null;
            }

            var dialog = new ScriptMessageParameterDialog(
                _backend,
                ScriptName,
                stepOrder,
                template.Name,
                streamFunction,
                existingMessageId)
            {
                Owner = this
            };

            return dialog.ShowDialog() == true ? dialog.ResultMessage : null;
        }

        /// <summary>
        /// Points the step at a saved message. The template fields are cleared so the step has
        /// exactly one message source, and the SxFy is recomputed from the message's numbers.
        /// </summary>
        private static void ApplyConfiguredMessage(ScriptItemDto item, SecsMessageDto message)
        {
            item.MessageId = message.Id;
            item.MessageName = message.Name;
            item.TemplateName = null;
            item.TemplateDisplayName = null;
            item.StreamFunction = $"S{message.StreamNumber}F{message.FunctionNumber}";
        }

        /// <summary>
        /// Returns null when the backend has no message with that id.
        /// </summary>
        private async Task<string?> ResolveStreamFunctionFromMessageAsync(int messageId)
        {
            var message = await _backend.GetMessageAsync(messageId);
            return message == null ? null : $"S{message.StreamNumber}F{message.FunctionNumber}";
        }

        /// <summary>
        /// Each row's button carries its step in Tag. Removal is local until Save, and the
        /// remaining steps are renumbered; for example, deleting B from A, B, C leaves A at 1 and C
        /// at 2.
        /// </summary>
        private void OnDeleteItemClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is ScriptItemDto item)
            {
                ScriptItems.Remove(item);
                UpdateOrderPositions();
            }
        }

        private void OnMoveUpClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is ScriptItemDto item)
            {
                int index = ScriptItems.IndexOf(item);
                // The index > 0 check leaves the first step in place.
                if (index > 0)
                {
                    ScriptItems.Move(index, index - 1);
                    UpdateOrderPositions();
                }
            }
        }

        private void OnMoveDownClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is ScriptItemDto item)
            {
                int index = ScriptItems.IndexOf(item);
                // The upper check leaves the last step in place.
                if (index < ScriptItems.Count - 1)
                {
                    ScriptItems.Move(index, index + 1);
                    UpdateOrderPositions();
                }
            }
        }

        /// <summary>
        /// Makes OrderPosition equal to the 1-based list index, which is the order shown and later
        /// saved.
        /// </summary>
        private void UpdateOrderPositions()
        {
            for (int i = 0; i < ScriptItems.Count; i++)
            {
                ScriptItems[i].OrderPosition = i + 1;
            }
        }

        /// <summary>
        /// Save runs in steps: validate the name, create or update the header, delete removed
        /// steps, write every current step, then reload the script. An exception at any point shows
        /// an error and keeps the dialog open, but backend changes already made stay in place.
        /// </summary>
        private async void OnSaveClick(object sender, RoutedEventArgs e)
        {
            try
            {
                SetStatus(string.Empty);

                if (string.IsNullOrWhiteSpace(ScriptName))
                {
                    SetStatus("Script name is required");
                    return;
                }

                var createDto = new CreateScriptDto
                {
                    Name = ScriptName.Trim(),
                    Description = ScriptDescription
                };

                ScriptDto savedScript;

                // With no original script, a new one is created; otherwise the existing header is
                // updated by id.
                if (_originalScript == null)
                {
                    // Create new script
                    savedScript = await _backend.CreateScriptAsync(createDto);
                }
                else
                {
                    // Update existing script
                    savedScript = await _backend.UpdateScriptAsync(_originalScript.Id, createDto);

                    // Delete items that were removed
                    var existingItems = _originalScript.Items ?? new System.Collections.Generic.List<ScriptItemDto>();
                    // Each original step whose Id is missing from the current list is deleted on
                    // the server. Steps are matched only by Id.
                    foreach (var existingItem in existingItems)
                    {
                        if (!ScriptItems.Any(i => i.Id == existingItem.Id))
                        {
                            await _backend.DeleteScriptItemAsync(savedScript.Id, existingItem.Id);
                        }
                    }
                }

                // Add/update items
                for (int i = 0; i < ScriptItems.Count; i++)
                {
                    var item = ScriptItems[i];
                    var itemDto = new CreateScriptItemDto
                    {
                        OrderPosition = i + 1,
                        Type = item.Type,
                        MessageId = item.MessageId,
                        TemplateName = item.TemplateName,
                        ChildScriptId = item.ChildScriptId,
                        DelayMs = item.DelayMs
                    };

                    if (item.Id == 0)
                    {
                        // New item
                        await _backend.AddScriptItemAsync(savedScript.Id, itemDto);
                    }
                    else
                    {
                        // Update existing item
                        await _backend.UpdateScriptItemAsync(savedScript.Id, item.Id, itemDto);
                    }
                }

                // The script is read back after all item calls, so Script holds server ids and the
                // final order before the dialog closes with true.
                Script = await _backend.GetScriptAsync(savedScript.Id);
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                SetStatus("Error saving script: " + ex.Message, true);
            }
        }

        /// <summary>
        /// Closes with false. No backend call is made, so local edits are discarded.
        /// </summary>
        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name when none is passed, so setters
        /// can call this with no argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

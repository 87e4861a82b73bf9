/*
 * Lets the user fill in parameter values for one step of a script and saves them as a SECS message
 * through the backend. On load, the window finds a template, fills the shared Editor from the
 * template's bodies and, when a message id was passed, copies that message's saved values into the
 * matching parameters. OK finds the template again, builds values from the Editor, and then either
 * updates the existing message or creates a new one. On success ResultMessage holds the saved DTO
 * and DialogResult is true. The window is its own DataContext, and HeaderText, StatusMessage and
 * CanSave raise PropertyChanged for the bound view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using FactoryHostClient.Wpf.Helpers;
using FactoryHostClient.Wpf.Models;
using FactoryHostClient.Wpf.Services;

namespace FactoryHostClient.Wpf.Views;

public partial class ScriptMessageParameterDialog : Window, INotifyPropertyChanged
{
    private readonly SecsBackendService _backend;
    private readonly string _scriptName;
    private readonly int _stepOrder;
    private readonly string _templateName;
    private readonly string _streamFunction;
    /// <summary>
    /// Null means a new message is created; a value means that message is loaded for prefill and
    /// updated on save.
    /// </summary>
    private readonly int? _existingMessageId;
    /// <summary>
    /// Stops OnOkClick from starting a second save while an earlier one is still awaiting the
    /// backend.
    /// </summary>
    private bool _isBusy;

    /// <summary>
    /// Holds the parameter rows; LoadParametersAsync fills it and OnOkClick reads it back.
    /// </summary>
    public MessageParameterEditor Editor { get; } = new();
    public SecsMessageDto? ResultMessage { get; private set; }

    public string HeaderText { get => _headerText; private set { _headerText = value; OnPropertyChanged(); } }
    public string StatusMessage { get => _statusMessage; private set { _statusMessage = value; OnPropertyChanged(); } }
    public bool CanSave { get => _canSave; private set { _canSave = value; OnPropertyChanged(); } }

    private string _statusMessage = string.Empty;
    private string _headerText = string.Empty;
    private bool _canSave = true;

    public ScriptMessageParameterDialog(
        SecsBackendService backend,
        string scriptName,
        int stepOrder,
        string templateName,
        string streamFunction,
        int? existingMessageId = null)
    {
        InitializeComponent();
        DataContext = this;
        _backend = backend ?? throw new ArgumentNullException(nameof(backend));
        // A blank script name becomes "Script" and a step order of zero or less becomes 1; both go
        // into the saved message name.
        _scriptName = string.IsNullOrWhiteSpace(scriptName) ? "Script" : scriptName.Trim();
        _stepOrder = stepOrder > 0 ? stepOrder : 1;
        _templateName = templateName ?? string.Empty;
        _streamFunction = streamFunction ?? string.Empty;
        _existingMessageId = existingMessageId;
        HeaderText = $"{_templateName} ({_streamFunction})";
        Title = $"Configure {_streamFunction}";
        // Loading waits for Loaded, so the backend calls run after the window exists.
        Loaded += OnLoaded;
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        await LoadParametersAsync();
    }

    private async Task LoadParametersAsync()
    {
        try
        {
            // Save stays disabled until loading succeeds; on the not-found return or an exception
            // it stays false.
            CanSave = false;
            StatusMessage = "Loading template…";
            var template = await ResolveTemplateAsync();
            if (template is null)
            {
                StatusMessage = $"Template '{_templateName}' not found.";
                return;
            }

            // The header now uses the template's own numbers, e.g. stream 1, function 3 gives
            // "S1F3".
            HeaderText = $"{template.Name} (S{template.StreamNumber}F{template.FunctionNumber})";
            var bodies = MessageParameterEditor.TemplateBodiesToMessageBodies(template);
            Editor.ApplyTemplate(template.Name, _streamFunction, bodies, null);

            // Prefill runs only after ApplyTemplate, because matching searches Editor.Parameters.
            if (_existingMessageId.HasValue)
            {
                var existing = await _backend.GetMessageAsync(_existingMessageId.Value);
                // A missing message or one with an empty body leaves the template defaults
                // untouched.
                if (existing?.Value is { Count: > 0 })
                    TryPrefillFromSavedMessage(existing);
            }

            StatusMessage = Editor.Parameters.Count == 0
                ? "No editable parameters (empty body / request-all defaults)."
                : string.Empty;
            CanSave = true;
        }
        catch (Exception ex)
        {
            StatusMessage = $"Failed to load parameters: {ex.Message}";
            CanSave = false;
        }
    }

    /// <summary>
    /// Tries the name first and then passes the stream/function text to the same lookup; returns
    /// null when both are blank or neither resolves.
    /// </summary>
    private async Task<SecsTemplateDto?> ResolveTemplateAsync()
    {
        if (!string.IsNullOrWhiteSpace(_templateName))
        {
            var byName = await _backend.GetTemplateAsync(_templateName);
            if (byName is not null)
                return byName;
        }

        if (!string.IsNullOrWhiteSpace(_streamFunction))
            return await _backend.GetTemplateAsync(_streamFunction);

        return null;
    }

    /// <summary>
    /// For each labelled item that is not a list, the first parameter whose name starts with or
    /// contains the label, ignoring case, gets the value's string form. Label "SVID" matches
    /// "SVID_1". If two items share a label, the later one overwrites, and items with null values
    /// change nothing.
    /// </summary>
    private void TryPrefillFromSavedMessage(SecsMessageDto message)
    {
        foreach (var body in FlattenBodies(message.Value))
        {
            if (string.IsNullOrWhiteSpace(body.Label) || body.DataType == "L")
                continue;

            var match = Editor.Parameters.FirstOrDefault(p =>
                p.Name.StartsWith(body.Label, StringComparison.OrdinalIgnoreCase) ||
                p.Name.Contains(body.Label, StringComparison.OrdinalIgnoreCase));
            if (match is not null && body.Value is not null)
                match.Value = body.Value.ToString() ?? string.Empty;
        }
    }

    /// <summary>
    /// Yields depth-first in pre-order, so a list item comes before its children. A List is
    /// recursed into directly; any other enumerable of bodies is first copied into a list.
    /// </summary>
    private static IEnumerable<SecsMessageBodyDto> FlattenBodies(List<SecsMessageBodyDto>? bodies)
    {
        if (bodies is null)
            yield break;

        foreach (var body in bodies)
        {
            yield return body;
            if (body.Value is List<SecsMessageBodyDto> nested)
            {
                foreach (var child in FlattenBodies(nested))
                    yield return child;
            }
            else if (body.Value is IEnumerable<SecsMessageBodyDto> enumerable)
            {
                foreach (var child in FlattenBodies(enumerable.ToList()))
                    yield return child;
            }
        }
    }

    private async void OnOkClick(object sender, RoutedEventArgs e)
    {
        if (_isBusy)
            return;

        try
        {
            _isBusy = true;
            CanSave = false;
            StatusMessage = "Saving message…";

            // The template is resolved again, so the stream and function numbers come from the
            // backend rather than from the constructor text.
            var template = await ResolveTemplateAsync();
            if (template is null)
            {
                StatusMessage = $"Template '{_templateName}' not found.";
                return;
            }

            var streamFunction = $"S{template.StreamNumber}F{template.FunctionNumber}";
            var values = Editor.BuildParameterValues(streamFunction, template.Name);
            // E.g. script "Init", template "S1F3", step 2 gives "Init · S1F3 · step 2".
            var messageName = $"{_scriptName} · {template.Name} · step {_stepOrder}";

            SecsMessageDto? saved;
            if (_existingMessageId.HasValue)
            {
                var updateDto = new SecsMessageDto
                {
                    Id = _existingMessageId.Value,
                    Name = messageName,
                    StreamNumber = template.StreamNumber,
                    FunctionNumber = template.FunctionNumber,
                    ExpectsReply = template.FunctionNumber % 2 == 1,
                    Value = values
                };
                saved = await _backend.UpdateMessageAsync(_existingMessageId.Value, updateDto);
                // When the update returns null, the same DTO is sent to create with its Id reset
                // to 0.
                if (saved is null)
                {
                    updateDto.Id = 0;
                    saved = await _backend.CreateMessageAsync(updateDto);
                }
            }
            else
            {
                saved = await _backend.CreateMessageFromTemplateAsync(template, values, messageName);
            }

            if (saved is null)
            {
                StatusMessage = "Failed to save message.";
                return;
            }

            // ResultMessage is set before DialogResult, so a caller reading it after the dialog
            // closes gets the saved message.
            ResultMessage = saved;
            DialogResult = true;
            Close();
        }
        catch (Exception ex)
        {
            StatusMessage = $"Save failed: {ex.Message}";
        }
        finally
        {
            // Runs on every path, including the not-found and failed-save returns, so the OK
            // button is always enabled again.
            _isBusy = false;
            CanSave = true;
        }
    }

    /// <summary>
    /// No backend call is made and ResultMessage stays null.
    /// </summary>
    private void OnCancelClick(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}

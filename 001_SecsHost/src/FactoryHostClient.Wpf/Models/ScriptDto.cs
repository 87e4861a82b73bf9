/*
 * Data shapes for scripts: the stored script with its ordered items, create requests, a run
 * request, and a name-based export document. Only ScriptItemDto raises change notifications, and
 * only for ExecutionState, which the client updates as a run progresses; every other field is a
 * plain property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FactoryHostClient.Wpf.Models
{
    /// <summary>
    /// Script envelope returned by the host.
    /// </summary>
    public class ScriptDto
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
        /// <summary>
        /// Starts empty rather than null, so the items can be enumerated without a null check.
        /// </summary>
        public List<ScriptItemDto> Items { get; set; } = new();
    }

    public class ScriptItemDto : INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the enum's default value until a state is assigned.
        /// </summary>
        private ScriptItemExecutionState _executionState;

        public int Id { get; set; }
        public int OrderPosition { get; set; }
        public ScriptItemType Type { get; set; }
        public int? MessageId { get; set; }
        public string? TemplateName { get; set; }
        public int? ChildScriptId { get; set; }
        public int? DelayMs { get; set; }

        // UI-only display fields (populated client-side for table display)
        public string? MessageName { get; set; }
        public string? TemplateDisplayName { get; set; }
        public string? ChildScriptName { get; set; }
        public string? StreamFunction { get; set; }

        public ScriptItemExecutionState ExecutionState
        {
            get => _executionState;
            set
            {
                // Skipping equal values avoids redundant change notifications.
                if (_executionState != value)
                {
                    _executionState = value;
                    OnPropertyChanged();
                }
            }
        }

        public void ResetExecutionState()
        {
            // Raises a notification only when the state was not already Pending.
            ExecutionState = ScriptItemExecutionState.Pending;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class CreateScriptDto
    {
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
    }

    /// <summary>
    /// Same item fields as ScriptItemDto, without Id and the display-only fields.
    /// </summary>
    public class CreateScriptItemDto
    {
        public int OrderPosition { get; set; }
        public ScriptItemType Type { get; set; }
        public int? MessageId { get; set; }
        public string? TemplateName { get; set; }
        public int? ChildScriptId { get; set; }
        public int? DelayMs { get; set; }
    }

    public class RunScriptRequest
    {
        public string? DeviceName { get; set; }
        /// <summary>
        /// Defaults to true, so a run pauses before each item unless the caller sets this to false.
        /// </summary>
        public bool SingleStepMode { get; set; } = true;
    }

    /// <summary>
    /// Client-side envelope for script JSON export/import (stable names only; no database IDs).
    /// </summary>
    public sealed class ScriptExportDocument
    {
        /// <summary>
        /// Format version of the export, set to 1 on creation.
        /// </summary>
        public int Version { get; set; } = 1;
        /// <summary>
        /// Stamped in UTC when the document object is constructed, not when it is written out.
        /// </summary>
        public DateTime ExportedAt { get; set; } = DateTime.UtcNow;
        public List<ScriptExportDto> Scripts { get; set; } = new();
    }

    public sealed class ScriptExportDto
    {
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
        public List<ScriptExportItemDto> Items { get; set; } = new();
    }

    /// <summary>
    /// Mirrors ScriptItemDto but references messages, templates and child scripts by name, carrying
    /// no ids.
    /// </summary>
    public sealed class ScriptExportItemDto
    {
        public int OrderPosition { get; set; }
        public ScriptItemType Type { get; set; }
        public string? MessageName { get; set; }
        public string? TemplateName { get; set; }
        public string? ChildScriptName { get; set; }
        public int? DelayMs { get; set; }
    }
}

using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace FactoryHostBackEnd.Models;

/// <summary>
/// Script item types
/// </summary>
public enum ScriptItemType
{
    Message,     // SECS message execution
    Script,      // Nested script execution
    Delay        // Time delay
}

/// <summary>
/// Individual step within a script execution
/// </summary>
public class ScriptItem
{
    public int Id { get; set; }

    public int ScriptId { get; set; }

    /// <summary>
    /// Order of execution within the script (1, 2, 3, ...)
    /// </summary>
    [Required]
    public int OrderPosition { get; set; }

    /// <summary>
    /// Type of script item
    /// </summary>
    [Required]
    public ScriptItemType Type { get; set; }

    /// <summary>
    /// Template name reference for message items
    /// </summary>
    [MaxLength(100)]
    public string? TemplateName { get; set; }

    /// <summary>
    /// Message name resolved from SecsMessageDefinitions for display
    /// </summary>
    [MaxLength(100)]
    public string? MessageName { get; set; }

    /// <summary>
    /// S byte of the SECS message resolved for display
    /// </summary>
    public int? Stream { get; set; }

    /// <summary>
    /// F byte of the SECS message resolved for display
    /// </summary>
    public int? Function { get; set; }

    /// <summary>
    /// Message ID for message items (forward reference to SECS messages)
    /// </summary>
    public int? MessageId { get; set; }

    /// <summary>
    /// Child script ID for nested script items
    /// </summary>
    public int? ChildScriptId { get; set; }

    /// <summary>
    /// Delay time in milliseconds for delay items
    /// </summary>
    public int? DelayMs { get; set; }

    /// <summary>
    /// Execution state indicator for UI (not stored)
    /// </summary>
    public string CurrentState { get; set; } = "Pending";

    /// <summary>
    /// Navigation property for Entity Framework (not used in local storage)
    /// </summary>
    [JsonIgnore]
    public Script? Script { get; set; }
}

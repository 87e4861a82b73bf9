using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace FactoryHostBackEnd.Models;

/// <summary>
/// Script item types
/// </summary>
public enum ScriptItemType
{
    /// <summary>
    /// The numeric values follow declaration order (Message 0, Script 1, Delay 2), so reordering or
    /// inserting members changes any stored or serialized numbers.
    /// </summary>
    Message,     // SECS message execution
    Script,      // Nested script execution
    Delay        // Time delay
}

/// <summary>
/// Individual step within a script execution (display fields; the persisted
/// members stand in FactoryHostBackEnd/Models/Script.cs)
/// </summary>
public partial class ScriptItem
{
    /// <summary>
    /// Message name resolved from the message/template for display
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
    /// Execution state indicator for UI (not stored)
    /// </summary>
    public string CurrentState { get; set; } = "Pending";
}

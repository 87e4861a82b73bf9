/*
 * Transport shape of a script with its ordered items, mirroring the Script entity's fields.
 */
using System;
using System.Collections.Generic;

namespace FactoryHostBackEnd.Models;

/// <summary>
/// Data transfer object for Script entities
/// </summary>
public class ScriptDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// Null means the script has not been updated since creation.
    /// </summary>
    public DateTime? UpdatedAt { get; set; }
    /// <summary>
    /// Starts as an empty list, so consumers can iterate it without a null check.
    /// </summary>
    public List<ScriptItemDto> Items { get; set; } = new();
}

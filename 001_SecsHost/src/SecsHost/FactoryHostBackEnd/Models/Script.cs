using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace FactoryHostBackEnd.Models;

/// <summary>
/// Represents an ordered routine of SECS messages to execute
/// </summary>
public class Script
{
    public int Id { get; set; }

    [Required]
    [MaxLength(100)]
    public string Name { get; set; } = string.Empty;

    [MaxLength(500)]
    public string? Description { get; set; }

    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    public DateTime? UpdatedAt { get; set; }

    /// <summary>
    /// Navigation property for Entity Framework (not used in local storage)
    /// </summary>
    [JsonIgnore]
    public List<ScriptItem>? Items { get; set; }
}

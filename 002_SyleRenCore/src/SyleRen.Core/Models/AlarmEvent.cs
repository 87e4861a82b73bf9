/*
 * Holds one equipment alarm as a data-annotated model. The Required and StringLength attributes
 * bound the identifying text fields for validation. ClearedTime forwards to ClearedAt, and
 * AlarmContext starts as an empty dictionary so entries can be added without a null check.
 */
using System.ComponentModel.DataAnnotations;

namespace SyleRen.Core.Models;

/// <summary>
/// Represents an alarm event from semiconductor equipment
/// </summary>
public class AlarmEvent
{
    [Required]
    [StringLength(50)]
    public string AlarmCode { get; set; }
    
    [Required]
    [StringLength(500)]
    public string Description { get; set; }
    
    [Required]
    [StringLength(50)]
    public string EquipmentId { get; set; }
    
    [StringLength(50)]
    public string EquipmentType { get; set; }
    
    public DateTime Timestamp { get; set; }
    
    public DateTime? ClearedAt { get; set; }
    
    /// <summary>
    /// Alias for ClearedAt - deprecated
    /// </summary>
    [Obsolete("Use ClearedAt instead")]
    public DateTime? ClearedTime 
    { 
        // Both accessors go straight to ClearedAt with no storage of their own, so the two names
        // always show the same value.
        get => ClearedAt; 
        set => ClearedAt = value; 
    }
    
    public bool IsActive { get; set; }
    
    [StringLength(20)]
    public string AlarmState { get; set; }
    
    [StringLength(20)]
    public string Severity { get; set; }

    [StringLength(100)]
    public string SupplierContact { get; set; }

    [StringLength(50)]
    public string AcknowledgedBy { get; set; }

    public DateTime? AcknowledgedTime { get; set; }

    public Dictionary<string, object> AlarmContext { get; set; } = new();
}

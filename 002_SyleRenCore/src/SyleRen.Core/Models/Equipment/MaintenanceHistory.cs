/*
 * Holds one maintenance record for a piece of equipment together with the individual events inside
 * it, as data-annotated properties that map to storage columns. A record owns its list of
 * MaintenanceEvent entries. A new record gets a fresh GUID string as its id and the current UTC
 * time as its date. Aggregate fields such as totals, intervals and effectiveness are plain
 * settable properties; nothing here computes them.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace SyleRen.Core.Models.Equipment;

/// <summary>
/// Maintenance history for equipment
/// </summary>
public class MaintenanceHistory
{
    /// <summary>
    /// The key defaults to a new GUID string, so each instance gets a distinct id unless one is
    /// assigned.
    /// </summary>
    [Key]
    public string Id { get; set; } = Guid.NewGuid().ToString();
    
    [Required]
    [StringLength(50)]
    public string EquipmentId { get; set; } = "";

    [Required]
    [StringLength(2000)]
    public string Description { get; set; } = "";
    

    public Enums.MaintenanceType MaintenanceType { get; set; }
    
    public DateTime MaintenanceDate { get; set; } = DateTime.UtcNow;
    
    public TimeSpan Duration { get; set; }
    
    
    /// <summary>
    /// Stored as decimal with precision 10 and scale 2, which allows at most eight digits before
    /// the point and two after, e.g. 12345678.99.
    /// </summary>
    [Column(TypeName = "decimal(10,2)")]
    public decimal Cost { get; set; }
    
    public List<MaintenanceEvent> MaintenanceEvents { get; set; } = new();
    
    /// <summary>
    /// Hours as a double, kept apart from the TimeSpan Duration; no code here keeps the two
    /// consistent.
    /// </summary>
    public double DowntimeHours { get; set; }
    
    
    [Required]
    [StringLength(100)]
    public string PerformedBy { get; set; } = "";
    
    [Column(TypeName = "nvarchar(1000)")]
    public string? PreMaintenanceCondition { get; set; }
    
    [Column(TypeName = "nvarchar(1000)")]
    public string? PostMaintenanceCondition { get; set; }
    
    [StringLength(1000)]
    public string? IssuesFound { get; set; }
    
    [StringLength(1000)]
    public string? Recommendations { get; set; }
    
    public DateTime? NextScheduledMaintenance { get; set; }
    
    public bool ResolvedAlerts { get; set; }
    
    public List<string> PartsReplaced { get; set; } = new();
    
    [Column(TypeName = "nvarchar(500)")]
    public string? QualityCheckResults { get; set; }
    
    [Column(TypeName = "nvarchar(500)")]
    public string? CalibrationResults { get; set; }

    public string EquipmentType { get; set; } = "";
    
    [Column(TypeName = "nvarchar(500)")]
    public DateTime LastMaintenanceDate { get; set; }
    
    public double MaintenanceEffectiveness { get; set; }
    public int TotalEvents { get; set; }
    public TimeSpan TimeRange { get; set; }
    public TimeSpan AverageInterval { get; set; }

    /// <summary>
    /// Defaults to true, so records created without setting it count as planned.
    /// </summary>
    public bool WasPlanned { get; set; } = true;
}

/// <summary>
/// Maintenance event details
/// </summary>
public class MaintenanceEvent
{
    public DateTime ScheduledDate { get; set; }
    public DateTime CompletedDate { get; set; }
    public TimeSpan Duration { get; set; }
    public List<string> ComponentsServiced { get; set; } = new();
    public double Effectiveness { get; set; }
    public string EventId { get; set; } = "";
    public string EquipmentId { get; set; } = "";
    public string MaintenanceType { get; set; } = "";
    public string Technician { get; set; } = "";
    public string Notes { get; set; } = "";
    public decimal Cost { get; set; }
}

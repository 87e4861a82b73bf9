using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SyleRen.Core.Models.Equipment;

/// <summary>
/// Represents a point-in-time snapshot of equipment condition including health scores,
/// operational status, and performance indicators
/// </summary>
public class EquipmentCondition
{
    /// <summary>
    /// Unique identifier for this condition record
    /// </summary>
    [Key]
    public string Id { get; set; } = Guid.NewGuid().ToString();

    /// <summary>
    /// Equipment identifier this condition belongs to
    /// </summary>
    [Required]
    [StringLength(50)]
    public string EquipmentId { get; set; } = "";

    /// <summary>
    /// Type/category of equipment being monitored
    /// </summary>
    [Required]
    [StringLength(100)]
    public string EquipmentType { get; set; } = "";

    /// <summary>
    /// Overall health score of the equipment (0-100)
    /// </summary>
    [Range(0, 100)]
    public double HealthScore { get; set; }

    /// <summary>
    /// Current operational status of the equipment
    /// </summary>
    public Enums.EquipmentStatus Status { get; set; }

    /// <summary>
    /// Detailed condition data as JSON string
    /// </summary>
    [Column(TypeName = "nvarchar(max)")]
    public string ConditionData { get; set; } = "{}";

    /// <summary>
    /// List of active alerts for this equipment
    /// </summary>
    public List<string> ActiveAlerts { get; set; } = new();

    /// <summary>
    /// Timestamp of last update to this condition record
    /// </summary>
    public DateTime LastUpdated { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Predicted time until next required maintenance
    /// </summary>
    public TimeSpan? TimeToNextMaintenance { get; set; }

    /// <summary>
    /// Probability of failure within next operating period (0-1)
    /// </summary>
    [Range(0, 1)]
    public double FailureProbability { get; set; }

    /// <summary>
    /// Date and time of last maintenance service
    /// </summary>
    public DateTime? LastServiceDate { get; set; }

    /// <summary>
    /// Total operating hours since last service
    /// </summary>
    public double OperatingHoursSinceService { get; set; }

    /// <summary>
    /// Number of wafers processed since last maintenance
    /// </summary>
    public int WafersProcessedSinceService { get; set; }

    /// <summary>
    /// Chamber identifier if applicable
    /// </summary>
    [StringLength(50)]
    public string? Chamber { get; set; }

    /// <summary>
    /// Current recipe being executed on equipment
    /// </summary>
    [StringLength(100)]
    public string? CurrentRecipe { get; set; }

    /// <summary>
    /// Environmental conditions as JSON string
    /// </summary>
    [Column(TypeName = "nvarchar(500)")]
    public string? EnvironmentalConditions { get; set; }
}

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SyleRen.Core.Models.Inference;

/// <summary>
/// Results from maintenance recommendations analysis
/// </summary>
public class MaintenanceRecommendations
{
    /// <summary>
    /// Request identifier
    /// </summary>
    public string RequestId { get; set; } = "";
    
    /// <summary>
    /// Timestamp of maintenance analysis
    /// </summary>
    public DateTime AnalysisTimestamp { get; set; } = DateTime.UtcNow;
    
    /// <summary>
    /// Equipment identifier
    /// </summary>
    [Required]
    [StringLength(50)]
    public string EquipmentId { get; set; } = "";
    
    /// <summary>
    /// Type of equipment
    /// </summary>
    [StringLength(100)]
    public string EquipmentType { get; set; } = "";
    
    /// <summary>
    /// List of recommended maintenance tasks
    /// </summary>
    public List<MaintenanceTask> RecommendedTasks { get; set; } = new();
    
    /// <summary>
    /// List of optional maintenance tasks
    /// </summary>
    public List<MaintenanceTask> OptionalTasks { get; set; } = new();
    
    /// <summary>
    /// Overall maintenance strategy (Preventive, Predictive, Corrective)
    /// </summary>
    public string MaintenanceStrategy { get; set; } = "";
    
    /// <summary>
    /// Recommended maintenance timing window
    /// </summary>
    public TimeSpan RecommendedMaintenanceWindow { get; set; }
    
    /// <summary>
    /// Cost estimate for the recommendations
    /// </summary>
    public double CostEstimate { get; set; }
    
    /// <summary>
    /// Estimated cost for all recommended tasks
    /// </summary>
    [Column(TypeName = "decimal(12,2)")]
    public decimal EstimatedCost { get; set; }
    
    /// <summary>
    /// Cost breakdown by task category (JSON)
    /// </summary>
    [Column(TypeName = "nvarchar(max)")]
    public string CostBreakdown { get; set; } = "{}";
    
    /// <summary>
    /// Required spare parts and materials
    /// </summary>
    public List<string> RequiredParts { get; set; } = new();
    
    /// <summary>
    /// Risk assessment for performing/not performing maintenance
    /// </summary>
    public string RiskAssessment { get; set; } = "";
    
    /// <summary>
    /// Confidence level in recommendations (0-1)
    /// </summary>
    [Range(0, 1)]
    public double AnalysisConfidence { get; set; }
    
    /// <summary>
    /// Whether the analysis was successful
    /// </summary>
    public bool IsSuccess { get; set; }
    
    /// <summary>
    /// Processing time for the analysis
    /// </summary>
    public TimeSpan ProcessingTime { get; set; }
    
    /// <summary>
    /// Analysis time horizon (how far ahead it's valid)
    /// </summary>
    public TimeSpan PlanningHorizon { get; set; }
}

/// <summary>
/// Individual maintenance task recommendation
/// </summary>
public class MaintenanceTask
{
    /// <summary>
    /// Task identifier
    /// </summary>
    [Key]
    public string TaskId { get; set; } = Guid.NewGuid().ToString();
    
    /// <summary>
    /// Name of the maintenance task
    /// </summary>
    public string TaskName { get; set; } = "";
    
    /// <summary>
    /// Detailed description of the task
    /// </summary>
    public string TaskDescription { get; set; } = "";
    
    /// <summary>
    /// Maintenance task type (Preventive, Corrective, etc.)
    /// </summary>
    public string TaskType { get; set; } = "";
    
    /// <summary>
    /// Priority level of the task
    /// </summary>
    public ProcessPriority Priority { get; set; }
    
    /// <summary>
    /// Estimated duration to complete the task
    /// </summary>
    public TimeSpan EstimatedDuration { get; set; }
    
    /// <summary>
    /// Skills required for the task
    /// </summary>
    public List<string> RequiredSkills { get; set; } = new();
    
    /// <summary>
    /// Parts required for the task
    /// </summary>
    public List<string> RequiredParts { get; set; } = new();
    
    /// <summary>
    /// Recommended timing for the task
    /// </summary>
    public DateTime RecommendedTiming { get; set; }
    
    /// <summary>
    /// Justification for the recommendation
    /// </summary>
    public string Justification { get; set; } = "";
}

namespace SyleRen.Core.Models.Equipment;

/// <summary>
/// Status of equipment subsystem
/// </summary>
public class ComponentStatus
{
    /// <summary>
    /// Current health score (0-100)
    /// </summary>
    public double HealthScore { get; set; }
    
    /// <summary>
    /// Current operational status
    /// </summary>
    public Enums.SubsystemStatus Status { get; set; }
    
    /// <summary>
    /// Predicted time until failure
    /// </summary>
    public TimeSpan PredictedFailureTime { get; set; }
    
    /// <summary>
    /// Current condition percentage
    /// </summary>
    public double CurrentCondition { get; set; }
    
    /// <summary>
    /// Last maintenance date
    /// </summary>
    public DateTime LastMaintenanceDate { get; set; }
    
    /// <summary>
    /// Specific component identifier
    /// </summary>
    public string ComponentName { get; set; } = "";
    
    /// <summary>
    /// Recommended maintenance action
    /// </summary>
    public string RecommendedAction { get; set; } = "";
}

/*
 * Request model for a maintenance analysis. On construction it gets a new GUID string as RequestId
 * and the current UTC time. Every condition, history, metrics, horizon, constraint and context
 * member stays null until a caller sets it.
 */
namespace SyleRen.Core.Models.Inference;

public class MaintenanceAnalysisRequest
{
    public string RequestId { get; set; } = Guid.NewGuid().ToString();
    public string ToolId { get; set; } = "";
    public string EquipmentId { get; set; } = "";
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;
    public Dictionary<string, object>? EquipmentConditionData { get; set; }
    public List<string>? MaintenanceHistory { get; set; }
    public Dictionary<string, object>? UsageMetrics { get; set; }
    public TimeSpan? PlanningHorizon { get; set; }
    public MaintenanceConstraints? MaintenanceConstraints { get; set; }
    public Dictionary<string, object>? Context { get; set; }
    public string? ProcessType { get; set; }
    public string? EquipmentType { get; set; }
}

using System.ComponentModel.DataAnnotations;

namespace SyleRen.Core.Models.Inference;

/// <summary>
/// Request for risk assessment analysis
/// </summary>
public class RiskAssessmentRequest
{
    /// <summary>
    /// Unique request identifier
    /// </summary>
    public string RequestId { get; set; } = Guid.NewGuid().ToString();
    
    /// <summary>
    /// Type of process being assessed
    /// </summary>
    public string ProcessType { get; set; }
    
    /// <summary>
    /// Tool/equipment identifier
    /// </summary>
    public string ToolId { get; set; } = "";
    
    /// <summary>
    /// Equipment identifier
    /// </summary>
    public string EquipmentId { get; set; } = "";
    
    /// <summary>
    /// Equipment type
    /// </summary>
    public string EquipmentType { get; set; }
    
    /// <summary>
    /// Description of the operation
    /// </summary>
    [Required]
    public string OperationDescription { get; set; } = "";
    
    /// <summary>
    /// Operational parameters
    /// </summary>
    public Dictionary<string, object> OperationalParameters { get; set; }
    
    /// <summary>
    /// Identified hazards
    /// </summary>
    public List<string> IdentifiedHazards { get; set; }
    
    /// <summary>
    /// Environmental conditions
    /// </summary>
    public Dictionary<string, object> EnvironmentalConditions { get; set; }
    
    /// <summary>
    /// Context information
    /// </summary>
    public Dictionary<string, object> Context { get; set; }
    
    /// <summary>
    /// Process parameters
    /// </summary>
    public Dictionary<string, object> ProcessParameters { get; set; }
    
    /// <summary>
    /// Assessment scope
    /// </summary>
    public string AssessmentScope { get; set; } = "";
    
    /// <summary>
    /// Request timestamp
    /// </summary>
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;
    
    /// <summary>
    /// Location information
    /// </summary>
    public string Location { get; set; } = "";
}

/// <summary>
/// Operational risk assessment result
/// </summary>
public class OperationalRiskAssessment
{
    /// <summary>
    /// Request identifier
    /// </summary>
    public string RequestId { get; set; } = "";
    
    /// <summary>
    /// Identified risks and their severity
    /// </summary>
    public List<RiskFactor> IdentifiedRisks { get; set; } = new();
    
    /// <summary>
    /// Overall risk level (Low, Medium, High, Critical)
    /// </summary>
    public string OverallRiskLevel { get; set; } = "";
    
    /// <summary>
    /// Mitigation strategies
    /// </summary>
    public List<RecommendedAction> MitigationStrategies { get; set; } = new();
    
    /// <summary>
    /// Monitoring recommendations
    /// </summary>
    public List<string> MonitoringRecommendations { get; set; } = new();
    
    /// <summary>
    /// Risk tolerance level
    /// </summary>
    public string RiskTolerance { get; set; } = "";
    
    /// <summary>
    /// Assessment date
    /// </summary>
    public DateTime AssessmentDate { get; set; }
}

using System.ComponentModel.DataAnnotations;

namespace SyleRen.Core.Models.Inference;

/// <summary>
/// Request for safety validation of semiconductor operations
/// </summary>
public class SafetyValidationRequest
{
    /// <summary>
    /// Unique request identifier
    /// </summary>
    public string RequestId { get; set; } = Guid.NewGuid().ToString();
    
    /// <summary>
    /// Type of process being validated
    /// </summary>
    public string ProcessType { get; set; }
    
    /// <summary>
    /// Type of equipment involved
    /// </summary>
    public string EquipmentType { get; set; }
    
    /// <summary>
    /// Operating conditions of the equipment
    /// </summary>
    public Dictionary<string, object> OperatingConditions { get; set; }
    
    /// <summary>
    /// Whether this is an emergency procedure
    /// </summary>
    public bool EmergencyProcedure { get; set; }
    
    /// <summary>
    /// Context information
    /// </summary>
    public Dictionary<string, object> Context { get; set; }
    
    /// <summary>
    /// Tool/equipment identifier
    /// </summary>
    public string ToolId { get; set; } = "";
    
    /// <summary>
    /// Equipment identifier
    /// </summary>
    public string EquipmentId { get; set; } = "";
    
    /// <summary>
    /// Description of the procedure or operation
    /// </summary>
    [Required]
    public string ProcedureDescription { get; set; } = "";
    
    /// <summary>
    /// List of actions proposed for execution
    /// </summary>
    public List<string> ProposedActions { get; set; } = new();
    
    /// <summary>
    /// Chemicals involved in the operation
    /// </summary>
    public List<string> ChemicalsInvolved { get; set; } = new();
    
    /// <summary>
    /// Operator skill level
    /// </summary>
    public string OperatorSkillLevel { get; set; } = "";
    
    /// <summary>
    /// Request timestamp
    /// </summary>
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;
    
    /// <summary>
    /// Facility or location identifier
    /// </summary>
    public string Location { get; set; } = "";
}

/// <summary>
/// Result of safety validation
/// </summary>
public class SafetyValidationResult
{
    /// <summary>
    /// Request identifier this result corresponds to
    /// </summary>
    public string RequestId { get; set; } = "";
    
    /// <summary>
    /// Safety validation status
    /// </summary>
    public SafetyStatus Status { get; set; }
    
    /// <summary>
    /// List of safety warnings or concerns
    /// </summary>
    public List<string> SafetyWarnings { get; set; } = new();
    
    /// <summary>
    /// Required personal protective equipment
    /// </summary>
    public List<string> RequiredPPE { get; set; } = new();
    
    /// <summary>
    /// Regulatory compliance requirements
    /// </summary>
    public List<string> ComplianceRequirements { get; set; } = new();
    
    /// <summary>
    /// Risk level (Low, Medium, High, Critical)
    /// </summary>
    public string RiskLevel { get; set; } = "";
    
    /// <summary>
    /// Emergency contact information
    /// </summary>
    public List<string> EmergencyContacts { get; set; } = new();
    
    /// <summary>
    /// Detailed validation notes
    /// </summary>
    public string ValidationNotes { get; set; } = "";
    
    /// <summary>
    /// Timestamp of validation
    /// </summary>
    public DateTime ValidatedAt { get; set; }
}

using System.ComponentModel.DataAnnotations;


namespace SyleRen.Core.Models.Diagnosis;

/// <summary>
/// Comprehensive severity assessment results for equipment diagnosis
/// </summary>
public class SeverityAssessment
{
    /// <summary>
    /// Unique identifier for this severity assessment
    /// </summary>
    public string AssessmentId { get; set; } = Guid.NewGuid().ToString();

    /// <summary>
    /// Overall severity level of identified issues
    /// </summary>
    public Enums.SeverityLevel SeverityLevel { get; set; } = Enums.SeverityLevel.Medium;

    /// <summary>
    /// Urgency of required response based on severity
    /// </summary>
    public Enums.UrgencyLevel UrgencyLevel { get; set; } = Enums.UrgencyLevel.Medium;

    /// <summary>
    /// Risk assessment considering severity and context
    /// </summary>
    public Enums.RiskLevel RiskLevel { get; set; } = Enums.RiskLevel.Medium;

    /// <summary>
    /// Impact analysis of the identified issues
    /// </summary>
    public ImpactAnalysis ImpactAnalysis { get; set; } = new();

    /// <summary>
    /// Recommended response timeframes based on severity
    /// </summary>
    public Dictionary<Enums.SeverityLevel, TimeSpan> ResponseTimeframes { get; set; } = new();

    /// <summary>
    /// Escalation triggers based on severity assessment
    /// </summary>
    public List<EscalationTrigger> EscalationTriggers { get; set; } = new();

    /// <summary>
    /// Confidence level in the severity assessment
    /// </summary>
    [Range(0, 1)]
    public double AssessmentConfidence { get; set; }

    /// <summary>
    /// Mitigation strategies based on severity level
    /// </summary>
    public List<MitigationStrategy> MitigationStrategies { get; set; } = new();

    /// <summary>
    /// Timestamp when severity assessment was performed
    /// </summary>
    public DateTime AssessmentTimestamp { get; set; } = DateTime.UtcNow;
}

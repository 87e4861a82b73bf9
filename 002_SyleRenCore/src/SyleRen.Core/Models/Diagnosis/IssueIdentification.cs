using System.ComponentModel.DataAnnotations;


namespace SyleRen.Core.Models.Diagnosis;

/// <summary>
/// Comprehensive issue identification results for equipment diagnosis
/// </summary>
public class IssueIdentification
{
    /// <summary>
    /// Unique identifier for this issue identification
    /// </summary>
    public string IdentificationId { get; set; } = Guid.NewGuid().ToString();

    /// <summary>
    /// Primary identified issue with highest confidence
    /// </summary>
    public EquipmentIssue PrimaryIssue { get; set; } = new();

    /// <summary>
    /// Secondary issues that may be contributing to equipment problems
    /// </summary>
    public List<EquipmentIssue> SecondaryIssues { get; set; } = new();

    /// <summary>
    /// Alternative hypotheses for the equipment problems
    /// </summary>
    public List<IssueHypothesis> AlternativeHypotheses { get; set; } = new();

    /// <summary>
    /// Confidence level in the primary issue identification
    /// </summary>
    [Range(0, 1)]
    public double PrimaryIssueConfidence { get; set; }

    /// <summary>
    /// Overall confidence in the diagnostic conclusions
    /// </summary>
    [Range(0, 1)]
    public double OverallConfidence { get; set; }

    /// <summary>
    /// Evidence supporting the identified issues
    /// </summary>
    public List<DiagnosticEvidence> SupportingEvidence { get; set; } = new();

    /// <summary>
    /// Method or approach used for issue identification
    /// </summary>
    [StringLength(300)]
    public string IdentificationMethodology { get; set; } = "";

    /// <summary>
    /// Timestamp when issue identification was performed
    /// </summary>
    public DateTime IdentificationTimestamp { get; set; } = DateTime.UtcNow;
}

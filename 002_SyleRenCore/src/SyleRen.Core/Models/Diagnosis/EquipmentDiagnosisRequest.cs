using System.ComponentModel.DataAnnotations;
using SyleRen.Core.Enums;

namespace SyleRen.Core.Models.Diagnosis;

/// <summary>
/// Request for equipment health diagnosis
/// </summary>
public class EquipmentDiagnosisRequest
{
    /// <summary>
    /// Unique identifier for this request
    /// </summary>
    public string RequestId { get; set; } = Guid.NewGuid().ToString();
    
    /// <summary>
    /// Equipment identifier to diagnose
    /// </summary>
    [Required]
    [StringLength(50)]
    public string EquipmentId { get; set; } = string.Empty;
    
    /// <summary>
    /// Type of equipment being diagnosed
    /// </summary>
    [Required]
    [StringLength(100)]
    public string EquipmentType { get; set; } = string.Empty;
    
    /// <summary>
    /// Brief description of the reported problem
    /// </summary>
    [Required]
    [StringLength(1000)]
    public string ProblemDescription { get; set; } = string.Empty;
    
    /// <summary>
    /// Recent sensor data from the equipment
    /// </summary>
    public Dictionary<string, object> SensorData { get; set; } = new();
    
    /// <summary>
    /// Recent performance metrics
    /// </summary>
    public Dictionary<string, object> PerformanceMetrics { get; set; } = new();
    
    /// <summary>
    /// Recent alarm events related to the equipment
    /// </summary>
    public List<string> RecentAlarms { get; set; } = new();
    
    /// <summary>
    /// Recent maintenance activities performed on the equipment
    /// </summary>
    public List<string> RecentMaintenance { get; set; } = new();
    
    /// <summary>
    /// Timestamp of the diagnosis request
    /// </summary>
    public DateTime RequestTimestamp { get; set; } = DateTime.UtcNow;
    
    /// <summary>
    /// Priority level for this diagnosis
    /// </summary>
    public DiagnosisPriority Priority { get; set; } = DiagnosisPriority.Medium;
    
    /// <summary>
    /// User or system that requested the diagnosis
    /// </summary>
    [StringLength(100)]
    public string RequestedBy { get; set; }
    
    /// <summary>
    /// Time range to analyze for health issues
    /// </summary>
    public TimeSpan? AnalysisTimeRange { get; set; } = TimeSpan.FromHours(24);
    
    /// <summary>
    /// Specific symptoms observed by operators
    /// </summary>
    public List<string> ObservedSymptoms { get; set; } = new();
    
    /// <summary>
    /// Current operational context
    /// </summary>
    public Dictionary<string, object> OperationalContext { get; set; }
    
    /// <summary>
    /// Whether this is an emergency diagnosis requiring immediate attention
    /// </summary>
    public bool IsEmergency { get; set; }
}

/// <summary>
/// Result of equipment health diagnosis
/// </summary>
public class EquipmentHealthDiagnosis
{
    /// <summary>
    /// The original request ID
    /// </summary>
    [Required]
    public string RequestId { get; set; } = string.Empty;
    
    /// <summary>
    /// Equipment identifier that was diagnosed
    /// </summary>
    [Required]
    [StringLength(50)]
    public string EquipmentId { get; set; } = string.Empty;
    
    /// <summary>
    /// Primary health issue identified
    /// </summary>
    public EquipmentIssue PrimaryIssue { get; set; } = new();
    
    /// <summary>
    /// Secondary health issues identified
    /// </summary>
    public List<EquipmentIssue> SecondaryIssues { get; set; } = new();
    
    /// <summary>
    /// Affected subsystems
    /// </summary>
    public List<AffectedSubsystem> AffectedSubsystems { get; set; } = new();
    
    /// <summary>
    /// Severity assessment of the issues
    /// </summary>
    public SeverityLevel SeverityAssessment { get; set; } = SeverityLevel.Medium;
    
    /// <summary>
    /// Confidence level in the diagnosis (0-1)
    /// </summary>
    [Range(0, 1)]
    public double DiagnosisConfidence { get; set; }
    
    /// <summary>
    /// Recommended diagnostic tests to confirm the diagnosis
    /// </summary>
    public List<DiagnosticTest> RecommendedTests { get; set; } = new();
    
    /// <summary>
    /// Repair recommendations
    /// </summary>
    public List<RepairRecommendation> RepairRecommendations { get; set; } = new();
    
    /// <summary>
    /// Estimated downtime for repairs
    /// </summary>
    public DowntimeEstimate EstimatedDowntime { get; set; } = new();
    
    /// <summary>
    /// Health score (0-100, where 100 is perfect health)
    /// </summary>
    [Range(0, 100)]
    public double HealthScore { get; set; }
    
    /// <summary>
    /// Predicted time until equipment failure without intervention
    /// </summary>
    public TimeSpan? TimeToFailure { get; set; }
    
    /// <summary>
    /// Timestamp of the diagnosis
    /// </summary>
    public DateTime DiagnosisTimestamp { get; set; } = DateTime.UtcNow;
    
    /// <summary>
    /// Whether the equipment can continue operating safely
    /// </summary>
    public RiskLevel ContinuedOperationRisk { get; set; } = RiskLevel.Medium;
    
    /// <summary>
    /// Additional insights and observations
    /// </summary>
    public List<string> AdditionalInsights { get; set; } = new();
    
    /// <summary>
    /// Next steps recommended
    /// </summary>
    public List<string> NextSteps { get; set; } = new();
    
    /// <summary>
    /// Detailed analysis data from ML models
    /// </summary>
    public Dictionary<string, object> DetailedAnalysisData { get; set; }
    
    /// <summary>
    /// Processing time for this diagnosis
    /// </summary>
    public TimeSpan ProcessingTime { get; set; }
    
    /// <summary>
    /// Whether this diagnosis requires immediate action
    /// </summary>
    public bool RequiresImmediateAction { get; set; }
}

/// <summary>
/// Represents an equipment issue identified during diagnosis
/// </summary>
public class EquipmentIssue
{
    /// <summary>
    /// Unique identifier for this issue
    /// </summary>
    public string IssueId { get; set; } = Guid.NewGuid().ToString();
    
    /// <summary>
    /// Brief description of the issue
    /// </summary>
    [Required]
    [StringLength(200)]
    public string IssueDescription { get; set; } = string.Empty;
    
    /// <summary>
    /// Detailed description of the issue
    /// </summary>
    [StringLength(1000)]
    public string DetailedDescription { get; set; } = string.Empty;
    
    /// <summary>
    /// Category of the issue
    /// </summary>
    public IssueCategory Category { get; set; } = IssueCategory.Unknown;
    
    /// <summary>
    /// Severity of the issue
    /// </summary>
    public SeverityLevel Severity { get; set; } = SeverityLevel.Medium;
    
    /// <summary>
    /// Confidence level in the identification (0-1)
    /// </summary>
    [Range(0, 1)]
    public double Confidence { get; set; }
    
    /// <summary>
    /// Symptoms associated with this issue
    /// </summary>
    public List<string> Symptoms { get; set; } = new();
    
    /// <summary>
    /// Root cause analysis
    /// </summary>
    [StringLength(500)]
    public string RootCause { get; set; }
    
    /// <summary>
    /// Contributing factors
    /// </summary>
    public List<string> ContributingFactors { get; set; } = new();
    
    /// <summary>
    /// Potential impact if not addressed
    /// </summary>
    [StringLength(500)]
    public string PotentialImpact { get; set; }
    
    /// <summary>
    /// Estimated cost impact of this issue
    /// </summary>
    public decimal? EstimatedCostImpact { get; set; }
    
    /// <summary>
    /// Timestamp when this issue was first detected
    /// </summary>
    public DateTime? FirstDetected { get; set; }
}

/// <summary>
/// Represents a subsystem affected by equipment issues
/// </summary>
public class AffectedSubsystem
{
    /// <summary>
    /// Name of the affected subsystem
    /// </summary>
    [Required]
    [StringLength(100)]
    public string SubsystemName { get; set; } = string.Empty;
    
    /// <summary>
    /// Type of subsystem
    /// </summary>
    public SubsystemType SubsystemType { get; set; } = SubsystemType.Unknown;
    
    /// <summary>
    /// Current status of the subsystem
    /// </summary>
    public SubsystemStatus Status { get; set; } = SubsystemStatus.Unknown;
    
    /// <summary>
    /// Level of impact on the subsystem (0-1)
    /// </summary>
    [Range(0, 1)]
    public double ImpactLevel { get; set; }
    
    /// <summary>
    /// Specific components affected within this subsystem
    /// </summary>
    public List<string> AffectedComponents { get; set; } = new();
    
    /// <summary>
    /// Performance degradation in this subsystem (percentage)
    /// </summary>
    [Range(0, 100)]
    public double? PerformanceDegradation { get; set; }
    
    /// <summary>
    /// Recommended actions for this subsystem
    /// </summary>
    public List<string> RecommendedActions { get; set; } = new();
    
    /// <summary>
    /// Current readings for out-of-spec parameters
    /// </summary>
    public Dictionary<string, object> OutOfSpecParameters { get; set; } = new();
}

/// <summary>
/// Represents a diagnostic test recommendation
/// </summary>
public class DiagnosticTest
{
    /// <summary>
    /// Unique identifier for this test
    /// </summary>
    public string TestId { get; set; } = Guid.NewGuid().ToString();
    
    /// <summary>
    /// Name of the diagnostic test
    /// </summary>
    [Required]
    [StringLength(150)]
    public string TestName { get; set; } = string.Empty;
    
    /// <summary>
    /// Description of what the test checks
    /// </summary>
    [StringLength(1000)]
    public string TestDescription { get; set; } = string.Empty;
    
    /// <summary>
    /// Type of diagnostic test
    /// </summary>
    public DiagnosticTestType TestType { get; set; }
    
    /// <summary>
    /// Priority of performing this test (1-10)
    /// </summary>
    [Range(1, 10)]
    public int Priority { get; set; } = 5;
    
    /// <summary>
    /// Estimated time to perform the test
    /// </summary>
    public TimeSpan EstimatedDuration { get; set; }
    
    /// <summary>
    /// Expected results or outcomes
    /// </summary>
    [StringLength(500)]
    public string ExpectedResults { get; set; }
    
    /// <summary>
    /// Skills required to perform the test
    /// </summary>
    public List<string> RequiredSkills { get; set; } = new();
    
    /// <summary>
    /// Tools or equipment needed for the test
    /// </summary>
    public List<string> RequiredTools { get; set; } = new();
    
    /// <summary>
    /// Whether the test requires equipment downtime
    /// </summary>
    public bool RequiresDowntime { get; set; }
    
    /// <summary>
    /// Safety precautions needed for the test
    /// </summary>
    public List<string> SafetyPrecautions { get; set; } = new();
    
    /// <summary>
    /// Estimated cost to perform the test
    /// </summary>
    public decimal? EstimatedCost { get; set; }
}

/// <summary>
/// Represents downtime estimation for repairs
/// </summary>
public class DowntimeEstimate
{
    /// <summary>
    /// Minimum estimated downtime
    /// </summary>
    public TimeSpan MinimumDowntime { get; set; }
    
    /// <summary>
    /// Expected most likely downtime
    /// </summary>
    public TimeSpan ExpectedDowntime { get; set; }
    
    /// <summary>
    /// Maximum estimated downtime
    /// </summary>
    public TimeSpan MaximumDowntime { get; set; }
    
    /// <summary>
    /// Confidence in the estimate (0-1)
    /// </summary>
    [Range(0, 1)]
    public double Confidence { get; set; }
    
    /// <summary>
    /// Factors that could affect downtime
    /// </summary>
    public List<string> AffectingFactors { get; set; } = new();
    
    /// <summary>
    /// Estimated impact on production
    /// </summary>
    [StringLength(300)]
    public string ProductionImpact { get; set; }
    
    /// <summary>
    /// Estimated cost per hour of downtime
    /// </summary>
    public decimal? DowntimeCost { get; set; }
    
    /// <summary>
    /// Recommendations to minimize downtime
    /// </summary>
    public List<string> MinimizationStrategies { get; set; } = new();
}

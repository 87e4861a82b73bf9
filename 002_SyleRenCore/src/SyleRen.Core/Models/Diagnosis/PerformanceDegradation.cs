using System.ComponentModel.DataAnnotations;
using SyleRen.Core.Enums;

namespace SyleRen.Core.Models.Diagnosis;

/// <summary>
/// Represents performance degradation analysis
/// </summary>
public class PerformanceDegradation
{
    /// <summary>
    /// Name of the degraded metric
    /// </summary>
    public string MetricName { get; set; } = string.Empty;
    
    /// <summary>
    /// Percentage of degradation
    /// </summary>
    public double DegradationPercentage { get; set; }
    
    /// <summary>
    /// Period over which degradation occurred
    /// </summary>
    public TimeSpan DegradationPeriod { get; set; }
    
    /// <summary>
    /// Possible cause of degradation
    /// </summary>
    public string PossibleCause { get; set; } = string.Empty;
    
    /// <summary>
    /// Severity of the degradation
    /// </summary>
    public SeverityLevel Severity { get; set; } = SeverityLevel.Medium;
}

/// <summary>
/// Represents performance benchmark comparison
/// </summary>
public class PerformanceBenchmark
{
    /// <summary>
    /// Overall performance comparison score
    /// </summary>
    public double OverallComparison { get; set; }
    
    /// <summary>
    /// Type of benchmark comparison
    /// </summary>
    public string BenchmarkType { get; set; } = string.Empty;
    
    /// <summary>
    /// Individual metric comparisons
    /// </summary>
    public Dictionary<string, double> MetricComparisons { get; set; } = new();
    
    /// <summary>
    /// Period of comparison (e.g., "last 30 days vs baseline")
    /// </summary>
    public string ComparisonPeriod { get; set; } = string.Empty;
}

/// <summary>
/// Represents a performance bottleneck
/// </summary>
public class PerformanceBottleneck
{
    /// <summary>
    /// Name of the bottleneck
    /// </summary>
    [Required]
    [StringLength(100)]
    public string BottleneckName { get; set; } = string.Empty;
    
    /// <summary>
    /// Subsystem affected by the bottleneck
    /// </summary>
    public SubsystemType AffectedSubsystem { get; set; } = SubsystemType.Unknown;
    
    /// <summary>
    /// Impact severity (0-1)
    /// </summary>
    [Range(0, 1)]
    public double ImpactSeverity { get; set; }
    
    /// <summary>
    /// Performance loss percentage
    /// </summary>
    [Range(0, 100)]
    public double PerformanceLossPercentage { get; set; }
    
    /// <summary>
    /// Description of the bottleneck
    /// </summary>
    [StringLength(500)]
    public string Description { get; set; } = string.Empty;
    
    /// <summary>
    /// Root cause description
    /// </summary>
    [StringLength(300)]
    public string RootCause { get; set; }
    
    /// <summary>
    /// Recommended actions to resolve
    /// </summary>
    public List<string> RecommendedActions { get; set; } = new();
    
    /// <summary>
    /// Estimated time to resolve
    /// </summary>
    public TimeSpan EstimatedResolutionTime { get; set; }
}

/// <summary>
/// Represents an efficiency opportunity
/// </summary>
public class EfficiencyOpportunity
{
    /// <summary>
    /// Name of the opportunity
    /// </summary>
    [Required]
    [StringLength(150)]
    public string OpportunityName { get; set; } = string.Empty;
    
    /// <summary>
    /// Category of efficiency improvement
    /// </summary>
    public EfficiencyCategory Category { get; set; }
    
    /// <summary>
    /// Potential efficiency gain percentage
    /// </summary>
    [Range(0, 100)]
    public double PotentialGainPercentage { get; set; }
    
    /// <summary>
    /// Estimated annual cost savings
    /// </summary>
    public decimal EstimatedAnnualSavings { get; set; }
    
    /// <summary>
    /// Implementation difficulty (1-10 scale)
    /// </summary>
    [Range(1, 10)]
    public int ImplementationDifficulty { get; set; }
    
    /// <summary>
    /// Payback period for implementation
    /// </summary>
    public TimeSpan PaybackPeriod { get; set; }
    
    /// <summary>
    /// Description of the opportunity
    /// </summary>
    [StringLength(500)]
    public string Description { get; set; } = string.Empty;
    
    /// <summary>
    /// Implementation steps
    /// </summary>
    public List<string> ImplementationSteps { get; set; } = new();
    
    /// <summary>
    /// Required resources for implementation
    /// </summary>
    public List<string> RequiredResources { get; set; } = new();
}

/// <summary>
/// Represents a correlated alarm event
/// </summary>
public class CorrelatedAlarm
{
    /// <summary>
    /// Alarm identifier
    /// </summary>
    [Required]
    [StringLength(50)]
    public string AlarmId { get; set; } = string.Empty;
    
    /// <summary>
    /// Alarm message
    /// </summary>
    [StringLength(300)]
    public string AlarmMessage { get; set; } = string.Empty;
    
    /// <summary>
    /// Alarm severity level
    /// </summary>
    public AlertSeverity Severity { get; set; } = AlertSeverity.Medium;
    
    /// <summary>
    /// Subsystem that generated the alarm
    /// </summary>
    public SubsystemType SourceSubsystem { get; set; } = SubsystemType.Unknown;
    
    /// <summary>
    /// Timestamp of the alarm
    /// </summary>
    public DateTime AlarmTimestamp { get; set; }
    
    /// <summary>
    /// Correlation strength with the issue (0-1)
    /// </summary>
    [Range(0, 1)]
    public double CorrelationStrength { get; set; }
    
    /// <summary>
    /// Explanation of the correlation
    /// </summary>
    [StringLength(300)]
    public string CorrelationExplanation { get; set; } = string.Empty;
    
    /// <summary>
    /// Frequency of similar alarms in recent periods
    /// </summary>
    public int RecentFrequency { get; set; }
}

/// <summary>
/// Represents a correlated maintenance event
/// </summary>
public class CorrelatedMaintenance
{
    /// <summary>
    /// Maintenance identifier
    /// </summary>
    [Required]
    [StringLength(50)]
    public string MaintenanceId { get; set; } = string.Empty;
    
    /// <summary>
    /// Type of maintenance performed
    /// </summary>
    public MaintenanceType MaintenanceType { get; set; }
    
    /// <summary>
    /// Maintenance description
    /// </summary>
    [StringLength(500)]
    public string Description { get; set; } = string.Empty;
    
    /// <summary>
    /// Date when maintenance was performed
    /// </summary>
    public DateTime MaintenanceDate { get; set; }
    
    /// <summary>
    /// Correlation strength with the issue (0-1)
    /// </summary>
    [Range(0, 1)]
    public double CorrelationStrength { get; set; }
    
    /// <summary>
    /// Components affected by this maintenance
    /// </summary>
    public List<string> AffectedComponents { get; set; } = new();
    
    /// <summary>
    /// Whether this maintenance event might be a contributing factor
    /// </summary>
    public bool PotentialContributingFactor { get; set; }
    
    /// <summary>
    /// Explanation of the correlation
    /// </summary>
    [StringLength(300)]
    public string CorrelationExplanation { get; set; } = string.Empty;
}

/// <summary>
/// Represents an alarm-maintenance pattern
/// </summary>
public class AlarmMaintenancePattern
{
    /// <summary>
    /// Pattern identifier
    /// </summary>
    public string PatternId { get; set; } = Guid.NewGuid().ToString();
    
    /// <summary>
    /// Type of pattern detected
    /// </summary>
    public PatternType PatternType { get; set; }
    
    /// <summary>
    /// Description of the pattern
    /// </summary>
    [StringLength(400)]
    public string PatternDescription { get; set; } = string.Empty;
    
    /// <summary>
    /// Alarms involved in the pattern
    /// </summary>
    public List<string> InvolvedAlarms { get; set; } = new();
    
    /// <summary>
    /// Maintenance activities involved in the pattern
    /// </summary>
    public List<string> InvolvedMaintenance { get; set; } = new();
    
    /// <summary>
    /// Frequency of pattern occurrence
    /// </summary>
    public int PatternFrequency { get; set; }
    
    /// <summary>
    /// Typical interval between pattern elements
    /// </summary>
    public TimeSpan? TypicalInterval { get; set; }
    
    /// <summary>
    /// Statistical confidence in the pattern (0-1)
    /// </summary>
    [Range(0, 1)]
    public double PatternConfidence { get; set; }
}

/// <summary>
/// Represents a predictive insight
/// </summary>
public class PredictiveInsight
{
    /// <summary>
    /// Type of prediction
    /// </summary>
    public PredictionType PredictionType { get; set; }
    
    /// <summary>
    /// Prediction description
    /// </summary>
    [Required]
    [StringLength(300)]
    public string PredictionDescription { get; set; } = string.Empty;
    
    /// <summary>
    /// Predicted timeframe for the event
    /// </summary>
    public TimeSpan? PredictedTimeframe { get; set; }
    
    /// <summary>
    /// Prediction confidence (0-1)
    /// </summary>
    [Range(0, 1)]
    public double PredictionConfidence { get; set; }
    
    /// <summary>
    /// Factors contributing to the prediction
    /// </summary>
    public List<string> PredictiveFactors { get; set; } = new();
    
    /// <summary>
    /// Potential impact of the predicted event
    /// </summary>
    [StringLength(300)]
    public string PotentialImpact { get; set; }
    
    /// <summary>
    /// Preventive actions to mitigate the prediction
    /// </summary>
    public List<string> PreventiveActions { get; set; } = new();
}

/// <summary>
/// Represents maintenance effectiveness assessment
/// </summary>
public class MaintenanceEffectivenessAssessment
{
    /// <summary>
    /// Overall effectiveness score (0-100)
    /// </summary>
    [Range(0, 100)]
    public double OverallEffectivenessScore { get; set; }
    
    /// <summary>
    /// Effectiveness by maintenance type
    /// </summary>
    public Dictionary<MaintenanceType, double> EffectivenessByType { get; set; } = new();
    
    /// <summary>
    /// Average time until issue recurs after maintenance
    /// </summary>
    public TimeSpan? AverageRecurrenceTime { get; set; }
    
    /// <summary>
    /// Success rate of maintenance interventions
    /// </summary>
    public Dictionary<string, double> InterventionSuccessRates { get; set; } = new();
    
    /// <summary>
    /// Recommendations to improve maintenance effectiveness
    /// </summary>
    public List<string> ImprovementRecommendations { get; set; } = new();
    
    /// <summary>
    /// Cost-effectiveness analysis
    /// </summary>
    public Dictionary<string, decimal> CostEffectivenessAnalysis { get; set; } = new();
}

/// <summary>
/// Represents an issue hypothesis
/// </summary>
public class IssueHypothesis
{
    /// <summary>
    /// Detailed description of the hypothesis
    /// </summary>
    [Required]
    [StringLength(300)]
    public string HypothesisDescription { get; set; } = string.Empty;
    
    /// <summary>
    /// Likelihood of this hypothesis (0-1)
    /// </summary>
    [Range(0, 1)]
    public double Likelihood { get; set; }
    
    /// <summary>
    /// Potential resolution if hypothesis is correct
    /// </summary>
    [StringLength(300)]
    public string PotentialResolution { get; set; }
    
    /// <summary>
    /// Evidence supporting the hypothesis
    /// </summary>
    public List<string> SupportingEvidence { get; set; } = new();
    
    /// <summary>
    /// Evidence contradicting the hypothesis
    /// </summary>
    public List<string> ConflictingEvidence { get; set; } = new();
    
    /// <summary>
    /// Tests that could validate this hypothesis
    /// </summary>
    public List<string> ValidationTests { get; set; } = new();
}

/// <summary>
/// Represents diagnostic evidence
/// </summary>
public class DiagnosticEvidence
{
    /// <summary>
    /// Type of evidence
    /// </summary>
    public EvidenceType EvidenceType { get; set; }
    
    /// <summary>
    /// Evidence description
    /// </summary>
    [Required]
    [StringLength(300)]
    public string Description { get; set; } = string.Empty;
    
    /// <summary>
    /// Strength of evidence (0-1)
    /// </summary>
    [Range(0, 1)]
    public double EvidenceStrength { get; set; }
    
    /// <summary>
    /// Source of the evidence
    /// </summary>
    [StringLength(100)]
    public string Source { get; set; } = string.Empty;
    
    /// <summary>
    /// Timestamp when evidence was observed
    /// </summary>
    public DateTime ObservationTime { get; set; }
    
    /// <summary>
    /// Raw data associated with the evidence
    /// </summary>
    public Dictionary<string, object> RawData { get; set; }
}

/// <summary>
/// Represents impact analysis of an equipment issue
/// </summary>
public class ImpactAnalysis
{
    /// <summary>
    /// Overall impact score (0-100)
    /// </summary>
    [Range(0, 100)]
    public double OverallImpactScore { get; set; }
    
    /// <summary>
    /// Safety impact assessment
    /// </summary>
    public ImpactDimension SafetyImpact { get; set; } = new();
    
    /// <summary>
    /// Production impact assessment
    /// </summary>
    public ImpactDimension ProductionImpact { get; set; } = new();
    
    /// <summary>
    /// Quality impact assessment
    /// </summary>
    public ImpactDimension QualityImpact { get; set; } = new();
    
    /// <summary>
    /// Cost impact assessment
    /// </summary>
    public ImpactDimension CostImpact { get; set; } = new();
    
    /// <summary>
    /// Environmental impact assessment
    /// </summary>
    public ImpactDimension EnvironmentalImpact { get; set; } = new();
    
    /// <summary>
    /// Impact progression over time
    /// </summary>
    public Dictionary<TimeSpan, double> ImpactProgression { get; set; } = new();
}

/// <summary>
/// Represents an impact dimension
/// </summary>
public class ImpactDimension
{
    /// <summary>
    /// Impact score for this dimension (0-100)
    /// </summary>
    [Range(0, 100)]
    public double ImpactScore { get; set; }
    
    /// <summary>
    /// Description of the impact
    /// </summary>
    [StringLength(300)]
    public string Description { get; set; } = string.Empty;
    
    /// <summary>
    /// Specific metrics for this impact dimension
    /// </summary>
    public Dictionary<string, object> Metrics { get; set; } = new();
}

/// <summary>
/// Represents an escalation trigger
/// </summary>
public class EscalationTrigger
{
    /// <summary>
    /// Name of the trigger
    /// </summary>
    [Required]
    [StringLength(100)]
    public string TriggerName { get; set; } = string.Empty;
    
    /// <summary>
    /// Description of when this trigger activates
    /// </summary>
    [StringLength(300)]
    public string Description { get; set; } = string.Empty;
    
    /// <summary>
    /// Parameters that would trigger escalation
    /// </summary>
    public List<string> MonitoredParameters { get; set; } = new();
    
    /// <summary>
    /// Threshold values for escalation
    /// </summary>
    public Dictionary<string, object> ThresholdValues { get; set; } = new();
    
    /// <summary>
    /// Severity level that would result from escalation
    /// </summary>
    public SeverityLevel EscalatedSeverity { get; set; } = SeverityLevel.High;
    
    /// <summary>
    /// Actions that would be taken upon escalation
    /// </summary>
    public List<string> EscalationActions { get; set; } = new();
}

/// <summary>
/// Represents a mitigation strategy
/// </summary>
public class MitigationStrategy
{
    /// <summary>
    /// Name of the strategy
    /// </summary>
    [Required]
    [StringLength(100)]
    public string StrategyName { get; set; } = string.Empty;
    
    /// <summary>
    /// Type of mitigation
    /// </summary>
    public MitigationType MitigationType { get; set; }
    
    /// <summary>
    /// Description of the strategy
    /// </summary>
    [StringLength(400)]
    public string Description { get; set; } = string.Empty;
    
    /// <summary>
    /// Expected risk reduction (0-1)
    /// </summary>
    [Range(0, 1)]
    public double ExpectedRiskReduction { get; set; }
    
    /// <summary>
    /// Steps to implement the mitigation
    /// </summary>
    public List<string> ImplementationSteps { get; set; } = new();
    
    /// <summary>
    /// Estimated time to implement
    /// </summary>
    public TimeSpan ImplementationTime { get; set; }
    
    /// <summary>
    /// Estimated cost to implement
    /// </summary>
    public decimal? ImplementationCost { get; set; }
    
    /// <summary>
    /// Duration of effectiveness
    /// </summary>
    public TimeSpan? EffectiveDuration { get; set; }
}

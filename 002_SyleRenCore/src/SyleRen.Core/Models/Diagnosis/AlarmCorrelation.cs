using System.ComponentModel.DataAnnotations;


namespace SyleRen.Core.Models.Diagnosis;

/// <summary>
/// Comprehensive alarm correlation analysis results for equipment diagnosis
/// </summary>
public class AlarmCorrelation
{
    /// <summary>
    /// Unique identifier for this correlation analysis
    /// </summary>
    public string CorrelationId { get; set; } = Guid.NewGuid().ToString();

    /// <summary>
    /// Alarms correlated with current equipment issues
    /// </summary>
    public List<CorrelatedAlarm> RelevantAlarms { get; set; } = new();

    /// <summary>
    /// Historical maintenance activities related to current issues
    /// </summary>
    public List<CorrelatedMaintenance> RelevantMaintenance { get; set; } = new();

    /// <summary>
    /// Identified patterns linking alarms to maintenance activities
    /// </summary>
    public List<AlarmMaintenancePattern> IdentifiedPatterns { get; set; } = new();

    /// <summary>
    /// Strength of correlation between alarms and maintenance events
    /// </summary>
    [Range(0, 1)]
    public double CorrelationConfidence { get; set; }

    /// <summary>
    /// Predictive insights derived from alarm-maintenance correlations
    /// </summary>
    public List<PredictiveInsight> PredictiveInsights { get; set; } = new();

    /// <summary>
    /// Root cause indicators based on correlation analysis
    /// </summary>
    public List<RootCauseIndicator> RootCauseIndicators { get; set; } = new();

    /// <summary>
    /// Maintenance effectiveness assessment based on alarm resolution
    /// </summary>
    public MaintenanceEffectivenessAssessment MaintenanceEffectiveness { get; set; } = new();

    /// <summary>
    /// Timestamp when correlation analysis was performed
    /// </summary>
    public DateTime AnalysisTimestamp { get; set; } = DateTime.UtcNow;
}

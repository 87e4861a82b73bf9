using System.ComponentModel.DataAnnotations;

namespace SyleRen.Core.Models.Diagnosis;

/// <summary>
/// Comprehensive performance analysis results for equipment diagnosis
/// </summary>
public class PerformanceAnalysis
{
    /// <summary>
    /// Unique identifier for this performance analysis
    /// </summary>
    public string AnalysisId { get; set; } = Guid.NewGuid().ToString();

    /// <summary>
    /// Key performance metrics and their current values
    /// </summary>
    public Dictionary<string, PerformanceMetric> Metrics { get; set; } = new();

    /// <summary>
    /// Performance degradation indicators
    /// </summary>
    public List<PerformanceDegradation> DegradationIndicators { get; set; } = new();

    /// <summary>
    /// Overall performance score based on all metrics
    /// </summary>
    [Range(0, 100)]
    public double OverallPerformanceScore { get; set; }

    /// <summary>
    /// Historical performance benchmarks
    /// </summary>
    public PerformanceBenchmark HistoricalBenchmark { get; set; } = new();

    /// <summary>
    /// Similar equipment performance comparison
    /// </summary>
    public PerformanceBenchmark FleetBenchmark { get; set; } = new();

    /// <summary>
    /// Process capability analysis
    /// </summary>
    public ProcessCapabilityAnalysis ProcessCapability { get; set; } = new();

    /// <summary>
    /// Identified performance bottlenecks
    /// </summary>
    public List<PerformanceBottleneck> IdentifiedBottlenecks { get; set; } = new();

    /// <summary>
    /// Efficiency improvement opportunities
    /// </summary>
    public List<EfficiencyOpportunity> EfficiencyOpportunities { get; set; } = new();

    /// <summary>
    /// Confidence level in the performance analysis
    /// </summary>
    [Range(0, 1)]
    public double AnalysisConfidence { get; set; }

    /// <summary>
    /// Timestamp when analysis was performed
    /// </summary>
    public DateTime AnalysisTimestamp { get; set; } = DateTime.UtcNow;
}

/// <summary>
/// Performance metric data
/// </summary>
public class PerformanceMetric
{
    /// <summary>
    /// Default "" for every string so a metric built without data never holds null text.
    /// </summary>
    public string MetricName { get; set; } = "";
    public double CurrentValue { get; set; }
    public string Unit { get; set; } = "";
    /// <summary>
    /// Starts at Normal, so a metric whose status was never assessed reads as normal rather than
    /// unset.
    /// </summary>
    public Enums.PerformanceStatus Status { get; set; } = Enums.PerformanceStatus.Normal;
    public double BaselineValue { get; set; }
    /// <summary>
    /// Stored as given: nothing here derives it from CurrentValue and BaselineValue, so it can
    /// disagree with them unless the producer keeps the two in step.
    /// </summary>
    public double PerformanceRatio { get; set; }
}

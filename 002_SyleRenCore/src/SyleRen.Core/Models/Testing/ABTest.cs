using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using SyleRen.Core.Enums;

namespace SyleRen.Core.Models.Testing;

/// <summary>
/// Represents an A/B test configuration and metadata.
/// </summary>
public class ABTest
{
    /// <summary>
    /// Gets or sets the unique identifier of the A/B test.
    /// </summary>
    [Key]
    public string Id { get; set; } = "";

    /// <summary>
    /// Gets or sets the human-readable name of the A/B test.
    /// </summary>
    [Required]
    [StringLength(100)]
    public string Name { get; set; } = "";

    /// <summary>
    /// Gets or sets the description of the A/B test objectives and methodology.
    /// </summary>
    public string Description { get; set; } = "";

    /// <summary>
    /// Gets or sets the current status of the A/B test.
    /// </summary>
    public TestStatus Status { get; set; }

    /// <summary>
    /// Gets or sets the test configuration including variants and traffic allocation.
    /// </summary>
    public ABTestConfig Configuration { get; set; }

    /// <summary>
    /// Gets or sets when the test was created.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Gets or sets when the test was started.
    /// </summary>
    public DateTime StartDate { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Gets or sets when the test ended.
    /// </summary>
    public DateTime? EndDate { get; set; }

    /// <summary>
    /// Gets or sets the user who created this test.
    /// </summary>
    public string CreatedBy { get; set; } = "";

    /// <summary>
    /// Gets or sets the user who last modified this test.
    /// </summary>
    public string? ModifiedBy { get; set; }

    /// <summary>
    /// Gets or sets when the test was last modified.
    /// </summary>
    public DateTime? ModifiedAt { get; set; }

    /// <summary>
    /// Gets or sets the minimum sample size required for the test.
    /// </summary>
    public int MinSampleSize { get; set; } = 1000;

    /// <summary>
    /// Gets or sets the confidence level for statistical significance testing.
    /// </summary>
    [Range(0.0, 1.0)]
    public double ConfidenceLevel { get; set; } = 0.95;

    /// <summary>
    /// Gets or sets the minimum effect size considered practically significant.
    /// </summary>
    public double MinEffectSize { get; set; } = 0.05;

    /// <summary>
    /// Gets or sets the metrics to track for determining test success.
    /// </summary>
    public List<string> SuccessMetrics { get; set; } = new List<string>();

    /// <summary>
    /// Gets or sets the current performance results of the test.
    /// </summary>
    public ABTestResults? Results { get; set; }

    /// <summary>
    /// Gets or sets the traffic percentage allocated to each variant.
    /// </summary>
    public Dictionary<string, double> CurrentTrafficSplit { get; set; } = new Dictionary<string, double>();

    /// <summary>
    /// Gets or sets the model identifiers for each variant.
    /// </summary>
    public Dictionary<string, string> ModelVariants { get; set; } = new Dictionary<string, string>();

    /// <summary>
    /// Gets or sets additional metadata about the test.
    /// </summary>
    public Dictionary<string, object>? Metadata { get; set; }

    /// <summary>
    /// Gets or sets the hypothesis being tested by this A/B test.
    /// </summary>
    public string? Hypothesis { get; set; }

    /// <summary>
    /// Gets or sets the tags associated with this test.
    /// </summary>
    public List<string> Tags { get; set; } = new List<string>();

    /// <summary>
    /// Gets or sets the environment in which the test is running.
    /// </summary>
    public string Environment { get; set; } = "production";

    /// <summary>
    /// Gets or sets the deployments this test applies to.
    /// </summary>
    public List<string> DeploymentIds { get; set; } = new List<string>();

    /// <summary>
    /// Gets or sets the user segments eligible for this test.
    /// </summary>
    public List<string>? UserSegments { get; set; } = new List<string>();

    /// <summary>
    /// Gets or sets the geographic regions included in this test.
    /// </summary>
    public List<string>? Regions { get; set; } = new List<string>();

    /// <summary>
    /// Determines whether the test is currently running.
    /// </summary>
    [JsonIgnore]
    public bool IsRunning => Status == TestStatus.Running;

    /// <summary>
    /// Determines whether the test has completed.
    /// </summary>
    [JsonIgnore]
    public bool IsCompleted => Status == TestStatus.Completed || Status == TestStatus.EarlyStopped;

    /// <summary>
    /// Gets the duration of the test.
    /// </summary>
    [JsonIgnore]
    public TimeSpan Duration => IsCompleted && EndDate.HasValue 
        ? EndDate.Value - StartDate 
        : DateTime.UtcNow - StartDate;

    /// <summary>
    /// Gets a value indicating whether the test has reached statistical significance.
    /// </summary>
    [JsonIgnore]
    public bool HasStatisticalSignificance => Results?.HasStatisticalSignificance ?? false;

    /// <summary>
    /// Gets the winning variant if the test has concluded with a clear winner.
    /// </summary>
    [JsonIgnore]
    public string? WinningVariant => Results?.WinningVariant;
}

/// <summary>
/// Represents criteria for evaluating test results.
/// </summary>
public class EvaluationCriterion
{
    /// <summary>
    /// Gets or sets the name of the metric to evaluate.
    /// </summary>
    [Required]
    public string MetricName { get; set; } = "";

    /// <summary>
    /// Gets or sets whether higher or lower values indicate better performance.
    /// </summary>
    public ImprovementDirection Direction { get; set; }

    /// <summary>
    /// Gets or sets the weight of this criterion in overall evaluation.
    /// </summary>
    [Range(0.0, 1.0)]
    public double Weight { get; set; } = 1.0;

    /// <summary>
    /// Gets or sets the minimum improvement required to consider a variant better.
    /// </summary>
    public double MinImprovement { get; set; } = 0.01;

    /// <summary>
    /// Gets or sets whether this is a primary metric for test evaluation.
    /// </summary>
    public bool IsPrimary { get; set; } = true;
}

/// <summary>
/// Configuration for A/B test setup and variants.
/// </summary>
public class ABTestConfig
{
    /// <summary>
    /// Gets or sets the name of the test configuration.
    /// </summary>
    [Required]
    public string Name { get; set; } = "";

    /// <summary>
    /// Gets or sets the model variants and their identifiers.
    /// </summary>
    [Required]
    public Dictionary<string, string> ModelVariants { get; set; } = new Dictionary<string, string>();

    /// <summary>
    /// Gets or sets the traffic allocation percentage for each variant.
    /// </summary>
    [Required]
    public Dictionary<string, double> TrafficSplit { get; set; } = new Dictionary<string, double>();

    /// <summary>
    /// Gets or sets the start date for the test.
    /// </summary>
    public DateTime StartDate { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Gets or sets the end date for the test (optional).
    /// </summary>
    public DateTime? EndDate { get; set; }

    /// <summary>
    /// Gets or sets the success metrics to track.
    /// </summary>
    public List<string> SuccessMetrics { get; set; } = new List<string>();

    /// <summary>
    /// Gets or sets the minimum sample size required per variant.
    /// </summary>
    public int MinSampleSize { get; set; } = 1000;

    /// <summary>
    /// Gets or sets the desired confidence level.
    /// </summary>
    [Range(0.0, 1.0)]
    public double ConfidenceLevel { get; set; } = 0.95;
}

using System.ComponentModel.DataAnnotations;
using SyleRen.Core.Enums;

namespace SyleRen.Core.Models.Testing;

/// <summary>
/// Represents the results of an A/B test comparing model variants.
/// </summary>
public class ABTestResults
{
    /// <summary>
    /// Gets or sets the unique identifier for this test.
    /// </summary>
    [Required]
    public string TestId { get; set; } = "";

    /// <summary>
    /// Gets or sets when these results were last updated.
    /// </summary>
    public DateTime LastUpdated { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Gets or sets results for each variant, keyed by variant ID.
    /// </summary>
    public Dictionary<string, VariantResult> VariantResults { get; set; } = new Dictionary<string, VariantResult>();

    /// <summary>
    /// Gets or sets whether the test has achieved statistical significance.
    /// </summary>
    public bool HasStatisticalSignificance { get; set; }

    /// <summary>
    /// Gets or sets the confidence interval for the effect size.
    /// </summary>
    public ConfidenceInterval? EffectSizeConfidenceInterval { get; set; }

    /// <summary>
    /// Gets or sets the p-value from statistical significance testing.
    /// </summary>
    [Range(0.0, 1.0)]
    public double PValue { get; set; } = 1.0;

    /// <summary>
    /// Gets or sets the winning variant ID if test has concluded.
    /// </summary>
    public string? WinningVariant { get; set; }

    /// <summary>
    /// Gets or sets the confidence level in the winner selection.
    /// </summary>
    [Range(0.0, 1.0)]
    public double WinnerConfidence { get; set; }

    /// <summary>
    /// Gets or sets the lift percentage of the winning variant over control.
    /// </summary>
    public double LiftPercentage { get; set; }

    /// <summary>
    /// Gets or sets recommendations based on test results.
    /// </summary>
    public List<string> Recommendations { get; set; } = new List<string>();

    /// <summary>
    /// Gets or sets additional analysis and observations.
    /// </summary>
    public string? AnalysisNotes { get; set; }

    /// <summary>
    /// Gets or sets the statistical test used for significance analysis.
    /// </summary>
    public StatisticalTest TestUsed { get; set; }

    /// <summary>
    /// Gets or sets the statistical power of the test.
    /// </summary>
    [Range(0.0, 1.0)]
    public double StatisticalPower { get; set; }

    /// <summary>
    /// Gets or sets the effect size observed in the test.
    /// </summary>
    public double EffectSize { get; set; }

    /// <summary>
    /// Gets or sets additional statistical metadata.
    /// </summary>
    public Dictionary<string, object>? StatisticalData { get; set; }

    /// <summary>
    /// Gets or sets time-series data for tracking results over time.
    /// </summary>
    public List<TimeSeriesDataPoint>? TimeSeriesData { get; set; }

    /// <summary>
    /// Gets or sets Bayesian analysis results if applicable.
    /// </summary>
    public BayesianAnalysis? BayesianResults { get; set; }

    /// <summary>
    /// Gets or sets the total number of participants across all variants.
    /// </summary>
    public int TotalParticipants { get; set; }
}

/// <summary>
/// Represents the performance results for a specific variant in an A/B test.
/// </summary>
public class VariantResult
{
    /// <summary>
    /// Gets or sets the identifier of the variant.
    /// </summary>
    [Required]
    public string VariantId { get; set; } = "";

    /// <summary>
    /// Gets or sets the number of participants in this variant.
    /// </summary>
    public int ParticipantCount { get; set; }

    /// <summary>
    /// Gets or sets the conversion rate for this variant (0-1).
    /// </summary>
    [Range(0.0, 1.0)]
    public double ConversionRate { get; set; }

    /// <summary>
    /// Gets or sets the average quality score for responses.
    /// </summary>
    [Range(0.0, 1.0)]
    public double AverageQualityScore { get; set; }

    /// <summary>
    /// Gets or sets the average response time for inferences.
    /// </summary>
    public TimeSpan AverageResponseTime { get; set; } = TimeSpan.Zero;

    /// <summary>
    /// Gets or sets the error rate for this variant (0-1).
    /// </summary>
    [Range(0.0, 1.0)]
    public double ErrorRate { get; set; }

    /// <summary>
    /// Gets or sets the satisfaction score based on user feedback (0-10).
    /// </summary>
    [Range(0.0, 10.0)]
    public double SatisfactionScore { get; set; }

    /// <summary>
    /// Gets or sets custom metrics specific to the test objective.
    /// </summary>
    public Dictionary<string, double> CustomMetrics { get; set; } = new Dictionary<string, double>();

    /// <summary>
    /// Gets or sets confidence intervals for key metrics.
    /// </summary>
    public Dictionary<string, ConfidenceInterval> ConfidenceIntervals { get; set; } = new Dictionary<string, ConfidenceInterval>();

    /// <summary>
    /// Gets or sets standard deviations for key metrics.
    /// </summary>
    public Dictionary<string, double> StandardDeviations { get; set; } = new Dictionary<string, double>();

    /// <summary>
    /// Gets or sets sample sizes for different metrics (may vary based on data availability).
    /// </summary>
    public Dictionary<string, int> SampleSizes { get; set; } = new Dictionary<string, int>();
}

/// <summary>
/// Represents a confidence interval for a statistical metric.
/// </summary>
public class ConfidenceInterval
{
    /// <summary>
    /// Gets or sets the lower bound of the confidence interval.
    /// </summary>
    public double LowerBound { get; set; }

    /// <summary>
    /// Gets or sets the upper bound of the confidence interval.
    /// </summary>
    public double UpperBound { get; set; }

    /// <summary>
    /// Gets or sets the confidence level (e.g., 0.95 for 95% CI).
    /// </summary>
    [Range(0.0, 1.0)]
    public double ConfidenceLevel { get; set; } = 0.95;

    /// <summary>
    /// Gets the margin of error (half the width of the interval).
    /// </summary>
    public double MarginOfError => (UpperBound - LowerBound) / 2;

    /// <summary>
    /// Gets or sets the point estimate (center of the interval).
    /// </summary>
    public double PointEstimate { get; set; }

    /// <summary>
    /// Gets the width of the confidence interval.
    /// </summary>
    public double Width => UpperBound - LowerBound;
}

/// <summary>
/// Represents a data point in a time series for A/B test tracking.
/// </summary>
public class TimeSeriesDataPoint
{
    /// <summary>
    /// Gets or sets the timestamp of the data point.
    /// </summary>
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Gets or sets the identifier of the variant.
    /// </summary>
    public string VariantId { get; set; } = "";

    /// <summary>
    /// Gets or sets key metrics at this point in time.
    /// </summary>
    public Dictionary<string, double> Metrics { get; set; } = new Dictionary<string, double>();

    /// <summary>
    /// Gets or sets the cumulative sample size at this point.
    /// </summary>
    public int CumulativeSampleSize { get; set; }

    /// <summary>
    /// Gets or sets the cumulative conversion rate at this point.
    /// </summary>
    [Range(0.0, 1.0)]
    public double CumulativeConversionRate { get; set; }
}

/// <summary>
/// Represents Bayesian analysis results for an A/B test.
/// </summary>
public class BayesianAnalysis
{
    /// <summary>
    /// Gets or sets the posterior probability that each variant is the best.
    /// </summary>
    public Dictionary<string, double> ProbabilityToBeBest { get; set; } = new Dictionary<string, double>();

    /// <summary>
    /// Gets or sets the expected loss for each variant.
    /// </summary>
    public Dictionary<string, double> ExpectedLoss { get; set; } = new Dictionary<string, double>();

    /// <summary>
    /// Gets or sets credible intervals for key metrics.
    /// </summary>
    public Dictionary<string, CredibleInterval> CredibleIntervals { get; set; } = new Dictionary<string, CredibleInterval>();

    /// <summary>
    /// Gets or sets the posterior distributions for each variant's key metrics.
    /// </summary>
    public Dictionary<string, PosteriorDistribution> PosteriorDistributions { get; set; } = new Dictionary<string, PosteriorDistribution>();

    /// <summary>
    /// Gets or sets the risk metrics for each variant.
    /// </summary>
    public Dictionary<string, double> Risk { get; set; } = new Dictionary<string, double>();

    /// <summary>
    /// Gets or sets the minimum detectable effect size given current sample sizes.
    /// </summary>
    public double MinimumDetectableEffect { get; set; }
}

/// <summary>
/// Represents a credible interval in Bayesian analysis.
/// </summary>
public class CredibleInterval
{
    /// <summary>
    /// Gets or sets the lower bound of the credible interval.
    /// </summary>
    public double LowerBound { get; set; }

    /// <summary>
    /// Gets or sets the upper bound of the credible interval.
    /// </summary>
    public double UpperBound { get; set; }

    /// <summary>
    /// Gets or sets the credibility level (e.g., 0.95 for 95% credible interval).
    /// </summary>
    [Range(0.0, 1.0)]
    public double CredibilityLevel { get; set; } = 0.95;

    /// <summary>
    /// Gets or sets the posterior mean.
    /// </summary>
    public double PosteriorMean { get; set; }

    /// <summary>
    /// Gets or sets the posterior median.
    /// </summary>
    public double PosteriorMedian { get; set; }
}

/// <summary>
/// Represents a posterior distribution in Bayesian analysis.
/// </summary>
public class PosteriorDistribution
{
    /// <summary>
    /// Gets or sets the type of the distribution.
    /// </summary>
    public string DistributionType { get; set; } = "";

    /// <summary>
    /// Gets or sets the parameters of the distribution.
    /// </summary>
    public Dictionary<string, double> Parameters { get; set; } = new Dictionary<string, double>();

    /// <summary>
    /// Gets or sets the number of samples the distribution is based on.
    /// </summary>
    public int SampleCount { get; set; }
}

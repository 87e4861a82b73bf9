using System.ComponentModel.DataAnnotations;

namespace SyleRen.Core.Models.Inference;

/// <summary>
/// Request for metrics analysis and trending
/// </summary>
public class MetricsAnalysisRequest
{
    /// <summary>
    /// Unique identifier for this request
    /// </summary>
    public string RequestId { get; set; } = Guid.NewGuid().ToString();
    
    /// <summary>
    /// Start date for the analysis period
    /// </summary>
    public DateTime StartDate { get; set; }
    
    /// <summary>
    /// End date for the analysis period
    /// </summary>
    public DateTime EndDate { get; set; }
    
    /// <summary>
    /// Types of metrics to analyze
    /// </summary>
    public List<string> MetricTypes { get; set; } = new();
    
    /// <summary>
    /// Process filters to include in analysis
    /// </summary>
    public List<string>? ProcessFilters { get; set; }
    
    /// <summary>
    /// Equipment filters to include in analysis
    /// </summary>
    public List<string>? EquipmentFilters { get; set; }
    
    /// <summary>
    /// Deployment ID to analyze
    /// </summary>
    public string? DeploymentId { get; set; }
    
    /// <summary>
    /// Time range for analysis
    /// </summary>
    public TimeSpan? TimeRange { get; set; }
    
    /// <summary>
    /// Aggregation level (hourly, daily, weekly)
    /// </summary>
    public string AggregationLevel { get; set; } = "daily";
    
    /// <summary>
    /// Grouping criteria for analysis
    /// </summary>
    public string? GroupBy { get; set; }
}

/// <summary>
/// Popular query pattern information
/// </summary>
public class PopularQuery
{
    /// <summary>
    /// Query pattern or template
    /// </summary>
    public string QueryPattern { get; set; } = "";
    
    /// <summary>
    /// Process type this query relates to
    /// </summary>
    public string ProcessType { get; set; } = "";
    
    /// <summary>
    /// Frequency of this query pattern
    /// </summary>
    public int Frequency { get; set; }
    
    /// <summary>
    /// Average response time for this pattern
    /// </summary>
    public double AverageResponseTime { get; set; }
    
    /// <summary>
    /// Success rate for this query pattern
    /// </summary>
    public double SuccessRate { get; set; }
}

/// <summary>
/// User feedback and satisfaction metrics
/// </summary>
public class UserSatisfactionMetrics
{
    /// <summary>
    /// Overall satisfaction rating (0-5 scale)
    /// </summary>
    public double AverageRating { get; set; }
    
    /// <summary>
    /// Total number of feedback submissions
    /// </summary>
    public int TotalRatings { get; set; }
    
    /// <summary>
    /// Distribution of ratings by score
    /// </summary>
    public Dictionary<int, int> RatingDistribution { get; set; } = new();
    
    /// <summary>
    /// Common compliments or positive feedback themes
    /// </summary>
    public List<string> TopCompliments { get; set; } = new();
    
    /// <summary>
    /// Common complaints or areas for improvement
    /// </summary>
    public List<string> TopComplaints { get; set; } = new();
    
    /// <summary>
    /// Percentage of users who found solutions to their problems
    /// </summary>
    public double ProblemResolutionRate { get; set; }
}

/// <summary>
/// Trend analysis result for a specific metric
/// </summary>
public class PerformanceTrend
{
    /// <summary>
    /// Metric name
    /// </summary>
    public string MetricName { get; set; } = "";
    
    /// <summary>
    /// Data points over time
    /// </summary>
    public List<DataPoint> DataPoints { get; set; } = new();
    
    /// <summary>
    /// Trend direction (Improving, Stable, Degrading)
    /// </summary>
    public string TrendDirection { get; set; } = "";
    
    /// <summary>
    /// Trend slope/rate of change
    /// </summary>
    public double TrendSlope { get; set; }
}

/// <summary>
/// Individual data point for trend analysis
/// </summary>
public class DataPoint
{
    /// <summary>
    /// Measurement value
    /// </summary>
    public double Value { get; set; }
    
    /// <summary>
    /// Measurement timestamp
    /// </summary>
    public DateTime Timestamp { get; set; }
}

/// <summary>
/// Feedback from user about inference result quality and helpfulness
/// </summary>
public class InferenceFeedbackRequest
{
    /// <summary>
    /// User rating on a scale of 1-5
    /// </summary>
    public int Rating { get; set; }
    
    /// <summary>
    /// Type of feedback (positive, negative, correction, etc.)
    /// </summary>
    public string FeedbackType { get; set; }
    
    /// <summary>
    /// Detailed comments from the user
    /// </summary>
    public string? Comments { get; set; }
    
    /// <summary>
    /// Correction suggestions from the user
    /// </summary>
    public List<string>? ImprovementSuggestions { get; set; }

    /// <summary>
    /// Whether the user found the issue resolved
    /// </summary>
    public bool ProblemResolved { get; set; }
    
    /// <summary>
    /// Request identifier for linking feedback
    /// </summary>
    public string RequestId { get; set; } = "";
    
    /// <summary>
    /// Inference result identifier for linking feedback
    /// </summary>
    public string InferenceResultId { get; set; } = "";
    
    /// <summary>
    /// User identifier
    /// </summary>
    public string UserId { get; set; } = "";
    
    /// <summary>
    /// Feedback submission timestamp
    /// </summary>
    public DateTime SubmittedAt { get; set; } = DateTime.UtcNow;
    
    /// <summary>
    /// Severity level of the feedback
    /// </summary>
    public string Severity { get; set; } = "Low"; // Low, Medium, High, Critical
}

/*
 * Request and result models for predictive analysis. A request gets a fresh GUID string and the
 * UTC time at construction. PredictiveInsights and each Prediction start with empty lists and
 * strings, and nothing here links a result to its request except matching RequestId values.
 */
using System.ComponentModel.DataAnnotations;

namespace SyleRen.Core.Models.Inference;

public class PredictiveAnalysisRequest
{
    public string RequestId { get; set; } = Guid.NewGuid().ToString();
    public string ToolId { get; set; } = "";
    public string EquipmentId { get; set; } = "";
    
    /// <summary>
    /// Required rejects empty strings by default, so the empty initial value fails data-annotation
    /// validation until a caller sets an analysis type.
    /// </summary>
    [Required]
    public string AnalysisType { get; set; } = "";
    
    public List<string> DataSources { get; set; } = new();
    public TimeSpan PredictionWindow { get; set; }
    public List<string> MetricsOfInterest { get; set; } = new();
    public double ConfidenceThreshold { get; set; } = 0.8;
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;
    public Dictionary<string, object>? HistoricalData { get; set; }
    public Dictionary<string, object>? Context { get; set; }
    public string? ProcessType { get; set; }
    public string? EquipmentType { get; set; }
}

public class PredictiveInsights
{
    public string RequestId { get; set; } = "";
    public string AnalysisType { get; set; } = "";
    public List<Prediction> Predictions { get; set; } = new();
    public double OverallConfidence { get; set; }
    public List<string> KeyFactors { get; set; } = new();
    public List<RecommendedAction> RecommendedActions { get; set; } = new();
    public TimeSpan PredictionWindow { get; set; }
    public DateTime AnalysisTimestamp { get; set; }
    public string ModelVersion { get; set; } = "";
}

public class Prediction
{
    public string MetricName { get; set; } = "";
    /// <summary>
    /// Typed as object and defaulting to an empty string, so an unset prediction holds "" rather
    /// than null, and readers must handle any value type.
    /// </summary>
    public object PredictedValue { get; set; } = "";
    public DateTime PredictedTime { get; set; }
    public double Confidence { get; set; }
    public string Trend { get; set; } = "";
    public List<string> InfluencingFactors { get; set; } = new();
    public string RiskLevel { get; set; } = "";
}

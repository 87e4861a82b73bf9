using System.ComponentModel.DataAnnotations;


namespace SyleRen.Core.Models.Diagnosis;

/// <summary>
/// Comprehensive sensor analysis results for equipment diagnosis
/// </summary>
public class SensorAnalysis
{
    /// <summary>
    /// Unique identifier for this sensor analysis
    /// </summary>
    public string AnalysisId { get; set; } = Guid.NewGuid().ToString();

    /// <summary>
    /// Current sensor readings and their values
    /// </summary>
    public Dictionary<string, SensorReading> SensorReadings { get; set; } = new();

    /// <summary>
    /// Detected sensor anomalies with severity assessment
    /// </summary>
    public List<SensorAnomaly> DetectedAnomalies { get; set; } = new();

    /// <summary>
    /// Sensor health score based on calibration status and reliability
    /// </summary>
    [Range(0, 100)]
    public double OverallSensorHealth { get; set; }

    /// <summary>
    /// Correlation analysis between related sensors
    /// </summary>
    public List<SensorCorrelation> CorrelationPatterns { get; set; } = new();

    /// <summary>
    /// Trending analysis for each sensor over time
    /// </summary>
    public Dictionary<string, TrendAnalysis> TrendingData { get; set; } = new();

    /// <summary>
    /// Confidence level in the analysis results
    /// </summary>
    [Range(0, 1)]
    public double AnalysisConfidence { get; set; }

    /// <summary>
    /// Timestamp when analysis was performed
    /// </summary>
    public DateTime AnalysisTimestamp { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Key findings from sensor analysis
    /// </summary>
    public List<string> KeyFindings { get; set; } = new();

    /// <summary>
    /// Recommended actions based on sensor analysis
    /// </summary>
    public List<string> RecommendedActions { get; set; } = new();
}

/// <summary>
/// Individual sensor reading data
/// </summary>
public class SensorReading
{
    public string SensorName { get; set; } = "";
    /// <summary>
    /// Typed as object so numeric, text or structured readings all fit. The default is a bare
    /// object, not null, so an unset reading is never null; callers must type-check before
    /// comparing.
    /// </summary>
    public object CurrentValue { get; set; } = new();
    public object ExpectedValue { get; set; } = new();
    /// <summary>
    /// Not computed from CurrentValue and ExpectedValue in this class; it holds whatever the
    /// producer supplies.
    /// </summary>
    public double DeviationPercentage { get; set; }
    public Enums.SensorStatus Status { get; set; }
    public string Unit { get; set; } = "";
    public DateTime ReadingTimestamp { get; set; } = DateTime.UtcNow;
}

/// <summary>
/// Detected sensor anomaly information
/// </summary>
public class SensorAnomaly
{
    public string SensorName { get; set; } = "";
    /// <summary>
    /// Defaults to Unknown, so an anomaly whose type was never classified stays distinguishable
    /// from a real category.
    /// </summary>
    public Enums.AnomalyType AnomalyType { get; set; } = Enums.AnomalyType.Unknown;
    public double Severity { get; set; }
    public string Description { get; set; } = "";
    public DateTime DetectedAt { get; set; } = DateTime.UtcNow;
    public double Confidence { get; set; }
}

/// <summary>
/// Sensor correlation analysis
/// </summary>
public class SensorCorrelation
{
    /// <summary>
    /// Starts empty rather than null, so callers can enumerate it without a null check.
    /// </summary>
    public List<string> CorrelatedSensors { get; set; } = new();
    public double CorrelationStrength { get; set; }
    public string CorrelationType { get; set; } = "";
    public string Description { get; set; } = "";
}

/// <summary>
/// Trend analysis for sensor data over time
/// </summary>
public class TrendAnalysis
{
    public string MetricName { get; set; } = "";
    /// <summary>
    /// Defaults to Stable, which makes a trend that was never analysed look like a flat one; check
    /// Confidence or AnalysisPeriod before relying on it.
    /// </summary>
    public Enums.TrendDirection Direction { get; set; } = Enums.TrendDirection.Stable;
    public double TrendRate { get; set; }
    public double Confidence { get; set; }
    /// <summary>
    /// A zero TimeSpan here means no period was recorded.
    /// </summary>
    public TimeSpan AnalysisPeriod { get; set; }
}

using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using SyleRen.Core.Enums;

namespace SyleRen.Core.Models.Metrics;

/// <summary>
/// Represents a performance alert or notification
/// </summary>
public class PerformanceAlert
{
    /// <summary>
    /// Primary key
    /// </summary>
    [Key]
    public string Id { get; set; } = "";

    /// <summary>
    /// Associated endpoint ID
    /// </summary>
    public string? EndpointId { get; set; }

    /// <summary>
    /// Deployment ID where alert occurred
    /// </summary>
    [Required]
    public string DeploymentId { get; set; } = "";

    /// <summary>
    /// Alert type/category
    /// </summary>
    [Required]
    public PerformanceAlertType AlertType { get; set; }

    /// <summary>
    /// Alert severity level
    /// </summary>
    public AlertSeverity Severity { get; set; } = AlertSeverity.Medium;

    /// <summary>
    /// Alert title
    /// </summary>
    [Required]
    [StringLength(200)]
    public string Title { get; set; } = "";

    /// <summary>
    /// Alert description
    /// </summary>
    [Required]
    public string Description { get; set; } = "";

    /// <summary>
    /// Metric that triggered the alert
    /// </summary>
    public string MetricName { get; set; } = "";

    /// <summary>
    /// Current metric value
    /// </summary>
    public double CurrentValue { get; set; }

    /// <summary>
    /// Threshold value that was exceeded
    /// </summary>
    public double ThresholdValue { get; set; }

    /// <summary>
    /// Unit of measurement
    /// </summary>
    public string Unit { get; set; } = "";

    /// <summary>
    /// Alert status
    /// </summary>
    public PerformanceAlertStatus Status { get; set; }

    /// <summary>
    /// When alert was triggered
    /// </summary>
    public DateTime TriggeredAt { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// When alert was acknowledged
    /// </summary>
    public DateTime? AcknowledgedAt { get; set; }

    /// <summary>
    /// Who acknowledged the alert
    /// </summary>
    public string? AcknowledgedBy { get; set; }

    /// <summary>
    /// When alert was resolved
    /// </summary>
    public DateTime? ResolvedAt { get; set; }

    /// <summary>
    /// Who resolved the alert
    /// </summary>
    public string? ResolvedBy { get; set; }

    /// <summary>
    /// Resolution notes
    /// </summary>
    public string? ResolutionNotes { get; set; }

    /// <summary>
    /// Duration of alert (time active)
    /// </summary>
    public TimeSpan Duration
    {
        // Duration is recomputed on every read and has no setter. JSON deserialization therefore
        // cannot restore it, and serialization captures whatever value it has at that moment.
        get
        {
            // A fixed span requires both Resolved status and a ResolvedAt value. For example,
            // triggered at 10:00 and resolved at 10:45 always gives 45 minutes. A ResolvedAt under
            // any other status is ignored, and a ResolvedAt earlier than TriggeredAt yields a
            // negative span.
            if (Status == PerformanceAlertStatus.Resolved && ResolvedAt.HasValue)
                return ResolvedAt.Value - TriggeredAt;
            
            // Every other case, including acknowledged alerts and Resolved without ResolvedAt, is
            // measured against the current UTC clock and grows with each read. TriggeredAt must
            // hold UTC, as its default does, or the span is off by the local offset.
            return DateTime.UtcNow - TriggeredAt;
        }
    }

    /// <summary>
    /// Recommended actions for resolving the alert
    /// </summary>
    public List<string> RecommendedActions { get; set; } = new();

    /// <summary>
    /// Additional alert data
    /// </summary>
    public Dictionary<string, object> AlertData { get; set; }

    /// <summary>
    /// List of related alerts
    /// </summary>
    public List<string> RelatedAlerts { get; set; } = new();

    /// <summary>
    /// Alert tags for categorization
    /// </summary>
    public List<string> Tags { get; set; } = new();

    /// <summary>
    /// Notification configuration
    /// </summary>
    public NotificationSettings? Notifications { get; set; }

    /// <summary>
    /// Auto-resolution settings
    /// </summary>
    public AutoResolutionSettings? AutoResolution { get; set; }

    /// <summary>
    /// Number of times alert was triggered
    /// </summary>
    public int TriggerCount { get; set; } = 1;

    /// <summary>
    /// Last update time for this alert
    /// </summary>
    public DateTime LastUpdated { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Whether alert is currently active
    /// </summary>
    [JsonIgnore]
    public bool IsActive => Status == PerformanceAlertStatus.Active;

    /// <summary>
    /// Whether alert needs immediate attention
    /// </summary>
    [JsonIgnore]
    public bool NeedsAttention => Status == PerformanceAlertStatus.Active && 
                                 !AcknowledgedAt.HasValue && 
                                 Severity >= AlertSeverity.High;

    /// <summary>
    /// Whether alert is overdue for attention
    /// </summary>
    [JsonIgnore]
    public bool IsOverdue => IsActive && !AcknowledgedAt.HasValue && 
                            (DateTime.UtcNow - TriggeredAt) > TimeSpan.FromMinutes(30);
}

/// <summary>
/// Notification settings for alerts
/// </summary>
public class NotificationSettings
{
    /// <summary>
    /// Whether notifications are enabled
    /// </summary>
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Notification channels to use
    /// </summary>
    public List<NotificationChannel> Channels { get; set; } = new();

    /// <summary>
    /// Recipients for notifications
    /// </summary>
    public List<string> Recipients { get; set; } = new();

    /// <summary>
    /// Minimum time between notifications
    /// </summary>
    public TimeSpan MinNotificationInterval { get; set; } = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Maximum number of notifications per alert
    /// </summary>
    public int MaxNotifications { get; set; } = 10;

    /// <summary>
    /// Escalation rules
    /// </summary>
    public EscalationRules? Escalation { get; set; }
}

/// <summary>
/// Escalation rules for alert notifications
/// </summary>
public class EscalationRules
{
    /// <summary>
    /// Time to wait before escalating
    /// </summary>
    public TimeSpan EscalationDelay { get; set; } = TimeSpan.FromMinutes(15);

    /// <summary>
    /// Escalation levels
    /// </summary>
    public List<EscalationLevel> Levels { get; set; } = new();

    /// <summary>
    /// Maximum escalation level
    /// </summary>
    public int MaxLevel { get; set; } = 3;
}

/// <summary>
/// Individual escalation level configuration
/// </summary>
public class EscalationLevel
{
    /// <summary>
    /// Escalation level number
    /// </summary>
    public int Level { get; set; } = 1;

    /// <summary>
    /// Recipients for this escalation level
    /// </summary>
    public List<string> Recipients { get; set; } = new();

    /// <summary>
    /// Notification channels for this level
    /// </summary>
    public List<NotificationChannel> Channels { get; set; } = new();

    /// <summary>
    /// Time before escalating to next level
    /// </summary>
    public TimeSpan NextLevelDelay { get; set; } = TimeSpan.FromMinutes(30);
}

/// <summary>
/// Auto-resolution settings for alerts
/// </summary>
public class AutoResolutionSettings
{
    /// <summary>
    /// Whether auto-resolution is enabled
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Conditions for automatic resolution
    /// </summary>
    public List<ResolutionCondition> Conditions { get; set; } = new();

    /// <summary>
    /// Time to wait before checking resolution conditions
    /// </summary>
    public TimeSpan ResolutionDelay { get; set; } = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Required consecutive successful checks
    /// </summary>
    public int RequiredConsecutiveChecks { get; set; } = 3;
}

/// <summary>
/// Condition for automatic alert resolution
/// </summary>
public class ResolutionCondition
{
    /// <summary>
    /// Metric to check
    /// </summary>
    public string MetricName { get; set; } = "";

    /// <summary>
    /// Threshold value for resolution
    /// </summary>
    public double ThresholdValue { get; set; }

    /// <summary>
    /// Operator for comparison
    /// </summary>
    public ConditionOperator Operator { get; set; }

    /// <summary>
    /// Duration condition must be met
    /// </summary>
    public TimeSpan Duration { get; set; } = TimeSpan.FromMinutes(2);
}

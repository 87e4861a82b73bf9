/*
 * Twenty kinds of performance alert, implicitly numbered 0 to 19, so HighResponseTime is the
 * default value.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace SyleRen.Core.Models.Metrics;

/// <summary>
/// Types of performance-related alerts
/// </summary>
[Serializable]
public enum PerformanceAlertType
{
    HighResponseTime,
    LowThroughput,
    HighErrorRate,
    HighResourceUsage,
    HighMemoryUsage,
    HighCpuUsage,
    HighGpuUsage,
    HighTemperature,
    LowQuality,
    LowConfidence,
    ServiceUnhealthy,
    EndpointDown,
    HighQueueLength,
    RateLimitExceeded,
    CircuitBreakerOpen,
    SlaViolation,
    AnomalyDetected,
    SafetyThresholdExceeded,
    ComplianceViolation,
    /// <summary>
    /// Appending after this member keeps existing numeric values; inserting earlier shifts every
    /// later one.
    /// </summary>
    CustomThreshold
}

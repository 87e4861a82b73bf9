using System.ComponentModel.DataAnnotations;
using SyleRen.Core.Enums;

namespace SyleRen.Core.Models.Deployments;

/// <summary>
/// Load balancing statistics for a deployment
/// </summary>
public class LoadBalancingStats
{
    /// <summary>
    /// Deployment identifier
    /// </summary>
    [Required]
    public string DeploymentId { get; set; } = string.Empty;
    
    /// <summary>
    /// Total number of requests handled
    /// </summary>
    public long TotalRequests { get; set; }
    
    /// <summary>
    /// Number of successful requests
    /// </summary>
    public long SuccessfulRequests { get; set; }
    
    /// <summary>
    /// Number of failed requests
    /// </summary>
    public long FailedRequests { get; set; }
    
    /// <summary>
    /// Average request rate (requests per second)
    /// </summary>
    public double RequestsPerSecond { get; set; }
    
    /// <summary>
    /// Peak requests per second
    /// </summary>
    public double PeakRequestsPerSecond { get; set; }
    
    /// <summary>
    /// Average response time
    /// </summary>
    public TimeSpan AverageResponseTime { get; set; } = TimeSpan.Zero;
    
    /// <summary>
    /// 95th percentile response time
    /// </summary>
    public TimeSpan P95ResponseTime { get; set; } = TimeSpan.Zero;
    
    /// <summary>
    /// 99th percentile response time
    /// </summary>
    public TimeSpan P99ResponseTime { get; set; } = TimeSpan.Zero;
    
    /// <summary>
    /// Current active connections
    /// </summary>
    public int ActiveConnections { get; set; }
    
    /// <summary>
    /// Load balancing algorithm being used
    /// </summary>
    public LoadBalancingAlgorithm Algorithm { get; set; }
    
    /// <summary>
    /// Endpoint-specific statistics
    /// </summary>
    public List<EndpointStats> EndpointStats { get; set; } = new();
    
    /// <summary>
    /// Timestamp of last statistics update
    /// </summary>
    public DateTime LastUpdated { get; set; } = DateTime.UtcNow;
    
    /// <summary>
    /// Statistics collection period
    /// </summary>
    public TimeSpan StatsPeriod { get; set; } = TimeSpan.FromHours(1);
    
    /// <summary>
    /// Circuit breaker status
    /// </summary>
    public CircuitBreakerStatus CircuitBreaker { get; set; } = new();
    
    /// <summary>
    /// Health check summary
    /// </summary>
    public HealthCheckSummary HealthSummary { get; set; } = new();
    
    /// <summary>
    /// Success rate percentage
    /// </summary>
    public double SuccessRate => TotalRequests > 0 ? (double)SuccessfulRequests / TotalRequests * 100 : 0;
    
    /// <summary>
    /// Error rate percentage
    /// </summary>
    public double ErrorRate => TotalRequests > 0 ? (double)FailedRequests / TotalRequests * 100 : 0;
    
    /// <summary>
    /// Indicates if the deployment is performing well
    /// </summary>
    public bool IsPerformingWell => SuccessRate >= 95 && AverageResponseTime < TimeSpan.FromSeconds(5) && 
                                   CircuitBreaker.State == CircuitBreakerState.Closed;
}

/// <summary>
/// Statistics for individual model endpoint
/// </summary>
public class EndpointStats
{
    /// <summary>
    /// Endpoint identifier
    /// </summary>
    [Required]
    public string EndpointId { get; set; } = string.Empty;
    
    /// <summary>
    /// Endpoint URL
    /// </summary>
    public string Url { get; set; } = string.Empty;
    
    /// <summary>
    /// Request count for this endpoint
    /// </summary>
    public long RequestCount { get; set; }
    
    /// <summary>
    /// Success count for this endpoint
    /// </summary>
    public long SuccessCount { get; set; }
    
    /// <summary>
    /// Error count for this endpoint
    /// </summary>
    public long ErrorCount { get; set; }
    
    /// <summary>
    /// Average response time for this endpoint
    /// </summary>
    public TimeSpan AverageResponseTime { get; set; } = TimeSpan.Zero;
    
    /// <summary>
    /// Current load on this endpoint (0-1)
    /// </summary>
    [Range(0.0, 1.0)]
    public double CurrentLoad { get; set; }
    
    /// <summary>
    /// Endpoint health status
    /// </summary>
    public bool IsHealthy { get; set; } = true;
    
    /// <summary>
    /// Last health check timestamp
    /// </summary>
    public DateTime LastChecked { get; set; } = DateTime.UtcNow;
    
    /// <summary>
    /// Weight assigned to this endpoint for load balancing
    /// </summary>
    [Range(0.0, 1.0)]
    public double Weight { get; set; } = 1.0;
    
    /// <summary>
    /// Number of consecutive failures
    /// </summary>
    public int ConsecutiveFailures { get; set; }
    
    /// <summary>
    /// Success rate for this endpoint
    /// </summary>
    public double SuccessRate => RequestCount > 0 ? (double)SuccessCount / RequestCount * 100 : 0;
}

/// <summary>
/// Circuit breaker status information
/// </summary>
public class CircuitBreakerStatus
{
    /// <summary>
    /// Current circuit breaker state
    /// </summary>
    public CircuitBreakerState State { get; set; }
    
    /// <summary>
    /// Number of consecutive failures
    /// </summary>
    public int FailureCount { get; set; }
    
    /// <summary>
    /// Configured failure threshold
    /// </summary>
    public int FailureThreshold { get; set; } = 5;
    
    /// <summary>
    /// Recovery timeout period
    /// </summary>
    public TimeSpan RecoveryTimeout { get; set; } = TimeSpan.FromMinutes(1);
    
    /// <summary>
    /// Time when circuit breaker will attempt recovery
    /// </summary>
    public DateTime? NextAttempt { get; set; }
    
    /// <summary>
    /// Last state change timestamp
    /// </summary>
    public DateTime LastStateChange { get; set; } = DateTime.UtcNow;
}

/// <summary>
/// Summary of health check results
/// </summary>
public class HealthCheckSummary
{
    /// <summary>
    /// Total number of endpoints being monitored
    /// </summary>
    public int TotalEndpoints { get; set; }
    
    /// <summary>
    /// Number of healthy endpoints
    /// </summary>
    public int HealthyEndpoints { get; set; }
    
    /// <summary>
    /// Number of unhealthy endpoints
    /// </summary>
    public int UnhealthyEndpoints { get; set; }
    
    /// <summary>
    /// Number of endpoints with unknown status
    /// </summary>
    public int UnknownEndpoints { get; set; }
    
    /// <summary>
    /// Last health check timestamp
    /// </summary>
    public DateTime LastHealthCheck { get; set; } = DateTime.UtcNow;
    
    /// <summary>
    /// Overall health status
    /// </summary>
    public Status OverallHealth { get; set; } = Status.Unknown;
    
    /// <summary>
    /// Percentage of healthy endpoints
    /// </summary>
    public double HealthPercentage => TotalEndpoints > 0 ? (double)HealthyEndpoints / TotalEndpoints * 100 : 0;
}

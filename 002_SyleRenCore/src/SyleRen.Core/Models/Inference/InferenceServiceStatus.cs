using System.ComponentModel.DataAnnotations;

namespace SyleRen.Core.Models.Inference;

/// <summary>
/// Status information for Inference Service health monitoring
/// </summary>
public class InferenceServiceStatus
{
    /// <summary>
    /// Service name
    /// </summary>
    public string ServiceName { get; set; } = "";
    
    /// <summary>
    /// Service version
    /// </summary>
    public string Version { get; set; } = "";
    
    /// <summary>
    /// Service version string
    /// </summary>
    public string ServiceVersion { get; set; } = "";
    
    /// <summary>
    /// Current service status
    /// </summary>
    public string Status { get; set; } = "";
    
    /// <summary>
    /// Whether the service is healthy
    /// </summary>
    public bool IsHealthy { get; set; }
    
    /// <summary>
    /// Timestamp when the status was last updated
    /// </summary>
    public DateTime LastUpdated { get; set; }
    
    /// <summary>
    /// Service uptime
    /// </summary>
    public TimeSpan Uptime { get; set; }
    
    /// <summary>
    /// Number of active inference requests
    /// </summary>
    public int ActiveRequests { get; set; }
    
    /// <summary>
    /// Number of queued requests
    /// </summary>
    public int QueuedRequests { get; set; }
    
    /// <summary>
    /// Model loading status
    /// </summary>
    public Dictionary<string, bool> ModelStatus { get; set; } = new();
    
    /// <summary>
    /// Detailed model status information
    /// </summary>
    public Dictionary<string, ModelStatus> ModelStatuses { get; set; } = new();
    
    /// <summary>
    /// System resource utilization
    /// </summary>
    public ResourceStatus SystemResources { get; set; } = new();
    
    /// <summary>
    /// External service dependencies status
    /// </summary>
    public Dictionary<string, bool> Dependencies { get; set; } = new();
    
    /// <summary>
    /// Cache status and performance
    /// </summary>
    public CacheStatus CacheStatus { get; set; } = new();
    
    /// <summary>
    /// Performance metrics
    /// </summary>
    public ServicePerformanceMetrics Performance { get; set; } = new();
    
    /// <summary>
    /// Available inference capabilities
    /// </summary>
    public List<string> AvailableCapabilities { get; set; } = new();
    
    /// <summary>
    /// Service endpoints and their status
    /// </summary>
    public Dictionary<string, string> Endpoints { get; set; } = new();
    
    /// <summary>
    /// Service capabilities
    /// </summary>
    public List<string> Capabilities { get; set; } = new();
    
    /// <summary>
    /// Service metadata and configuration
    /// </summary>
    public Dictionary<string, object> Metadata { get; set; } = new();
    
    /// <summary>
    /// Health check timestamp
    /// </summary>
    public DateTime LastHealthCheck { get; set; }
    
    /// <summary>
    /// Duration of last health check
    /// </summary>
    public TimeSpan CheckDuration { get; set; }
}

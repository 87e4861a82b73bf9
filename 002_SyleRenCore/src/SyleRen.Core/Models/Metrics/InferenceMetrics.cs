using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using SyleRen.Core.Enums;

namespace SyleRen.Core.Models.Metrics;

/// <summary>
/// Represents comprehensive metrics collected during AI model inference.
/// Designed to support performance analysis, deployment validation, and A/B testing.
/// </summary>
public class InferenceMetrics
{
    /// <summary>
    /// Gets or sets the unique identifier for the inference record.
    /// </summary>
    [Key]
    public long Id { get; set; }

    /// <summary>
    /// Gets or sets the unique identifier of the deployment that processed this inference.
    /// </summary>
    [Required]
    public string DeploymentId { get; set; } = "";

    /// <summary>
    /// Gets or sets the identifier of the model that was used for inference.
    /// </summary>
    public string ModelId { get; set; } = "";

    /// <summary>
    /// Gets or sets the version of the model that was used.
    /// </summary>
    public string ModelVersion { get; set; } = "";

    /// <summary>
    /// Gets or sets the total time taken to process the request.
    /// </summary>
    public TimeSpan ResponseTime { get; set; } = TimeSpan.Zero;

    /// <summary>
    /// Gets or sets the number of tokens generated in the response.
    /// </summary>
    public int TokensGenerated { get; set; }

    /// <summary>
    /// Gets or sets the timestamp when the inference was completed.
    /// </summary>
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Gets or sets the confidence score of the generated response (0-1).
    /// </summary>
    [Range(0.0, 1.0)]
    public double ConfidenceScore { get; set; }

    /// <summary>
    /// Gets or sets the completion status of the inference request.
    /// </summary>
    public InferenceStatus Status { get; set; } = InferenceStatus.Completed;

    /// <summary>
    /// Gets or sets any error message associated with failed inference.
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Gets or sets the error code for programmatic error handling.
    /// </summary>
    public string? ErrorCode { get; set; }

    /// <summary>
    /// Gets or sets the domain context for the inference (e.g., "etch", "deposition").
    /// </summary>
    public string? Domain { get; set; }

    /// <summary>
    /// Gets or sets the number of input tokens processed.
    /// </summary>
    public int InputTokens { get; set; }

    /// <summary>
    /// Gets the total number of tokens processed (input + output).
    /// </summary>
    [JsonIgnore]
    public int TotalTokens => InputTokens + TokensGenerated;

    /// <summary>
    /// Gets or sets the type of request: completion, chat, embedding, function_call.
    /// </summary>
    public string RequestType { get; set; } = "completion";

    /// <summary>
    /// Gets or sets the resource usage metrics during inference.
    /// </summary>
    public ResourceUsage? ResourceUsage { get; set; }

    /// <summary>
    /// Gets or sets the quality assessment of the response.
    /// </summary>
    public ResponseQuality? Quality { get; set; }

    /// <summary>
    /// Gets or sets safety and content filtering metrics.
    /// </summary>
    public SafetyMetrics? Safety { get; set; }

    /// <summary>
    /// Gets or sets optional user identifier for tracking individual usage.
    /// </summary>
    public string? UserId { get; set; }

    /// <summary>
    /// Gets or sets the session identifier if applicable.
    /// </summary>
    public string? SessionId { get; set; }

    /// <summary>
    /// Gets or sets the A/B test variant identifier.
    /// </summary>
    public string? ABTestVariant { get; set; }

    /// <summary>
    /// Gets or sets additional custom metrics specific to the use case.
    /// </summary>
    public Dictionary<string, object>? CustomMetrics { get; set; }

    /// <summary>
    /// Gets or sets the geographic location where inference was processed.
    /// </summary>
    public string? Location { get; set; }

    /// <summary>
    /// Gets or sets the client application or service that made the request.
    /// </summary>
    public string? ClientApplication { get; set; }

    /// <summary>
    /// Gets or sets the unique identifier for request tracing and correlation.
    /// </summary>
    public string? RequestId { get; set; }

    /// <summary>
    /// Gets the tokens per second generation rate.
    /// </summary>
    [JsonIgnore]
    public double TokensPerSecond => ResponseTime.TotalSeconds > 0 
        ? TokensGenerated / ResponseTime.TotalSeconds 
        : 0;

    /// <summary>
    /// Gets the latency per token in milliseconds.
    /// </summary>
    [JsonIgnore]
    public double LatencyPerToken => TokensGenerated > 0 
        ? ResponseTime.TotalMilliseconds / TokensGenerated 
        : 0;

    /// <summary>
    /// Determines whether this inference completed successfully.
    /// </summary>
    [JsonIgnore]
    public bool IsSuccessful => Status == InferenceStatus.Completed && string.IsNullOrEmpty(ErrorMessage);

    /// <summary>
    /// Determines whether response time meets acceptable SLA thresholds.
    /// </summary>
    [JsonIgnore]
    public bool IsResponseTimeAcceptable => ResponseTime < TimeSpan.FromSeconds(5);

    /// <summary>
    /// Determines whether the confidence score meets quality thresholds.
    /// </summary>
    [JsonIgnore]
    public bool IsHighConfidence => ConfidenceScore >= 0.7;
}

/// <summary>
/// Represents resource usage statistics during inference execution.
/// </summary>
public class ResourceUsage
{
    /// <summary>
    /// Gets or sets the CPU utilization percentage during inference.
    /// </summary>
    [Range(0.0, 100.0)]
    public double CpuUtilization { get; set; }

    /// <summary>
    /// Gets or sets the memory usage in megabytes.
    /// </summary>
    public double MemoryUsageMB { get; set; }

    /// <summary>
    /// Gets or sets the GPU utilization percentage during inference.
    /// </summary>
    [Range(0.0, 100.0)]
    public double? GpuUtilization { get; set; }

    /// <summary>
    /// Gets or sets the GPU memory usage in megabytes.
    /// </summary>
    public double? GpuMemoryUsageMB { get; set; }

    /// <summary>
    /// Gets or sets the network bandwidth usage in bytes.
    /// </summary>
    public long NetworkBytesSent { get; set; }

    /// <summary>
    /// Gets or sets the network bandwidth usage in bytes received.
    /// </summary>
    public long NetworkBytesReceived { get; set; }

    /// <summary>
    /// Gets or sets the storage I/O operations count.
    /// </summary>
    public long StorageIOOperations { get; set; }

    /// <summary>
    /// Gets or sets peak temperature during inference.
    /// </summary>
    public double? PeakTemperatureCelsius { get; set; }

    /// <summary>
    /// Gets or sets power consumption in watts during inference.
    /// </summary>
    public double? PowerConsumptionWatts { get; set; }

    /// <summary>
    /// Gets or sets the cache hit ratio (0-1).
    /// </summary>
    [Range(0.0, 1.0)]
    public double? CacheHitRatio { get; set; }
}

using System.ComponentModel.DataAnnotations;

namespace SyleRen.Core.Models.Inference;

/// <summary>
/// Request for batch processing of multiple inference requests
/// </summary>
public class BatchInferenceRequest
{
    /// <summary>
    /// Unique identifier for this batch request
    /// </summary>
    public string BatchId { get; set; } = Guid.NewGuid().ToString();
    
    /// <summary>
    /// Individual inference requests to process
    /// </summary>
    public List<object> Requests { get; set; } = new();
    
    /// <summary>
    /// Processing priority for the batch
    /// </summary>
    public string ProcessingPriority { get; set; } = "normal"; // low, normal, high
    
    /// <summary>
    /// Maximum time allowed for batch processing
    /// </summary>
    public TimeSpan? MaxProcessingTime { get; set; }
    
    /// <summary>
    /// Whether to process requests in parallel
    /// </summary>
    public bool AllowParallelProcessing { get; set; } = true;
    
    /// <summary>
    /// Batch request timestamp
    /// </summary>
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;
    
    /// <summary>
    /// Unique identifier for this batch request (backward compatibility)
    /// </summary>
    public string RequestId { get; set; } = Guid.NewGuid().ToString();
    
    /// <summary>
    /// Type of inference to perform
    /// </summary>
    public string InferenceType { get; set; } = "";
    
    /// <summary>
    /// Priority level for the batch processing
    /// </summary>
    public string PriorityLevel { get; set; } = "Normal";
    
    /// <summary>
    /// Modern list of inference request objects
    /// </summary>
    public List<InferenceRequest> InferenceRequests { get; set; } = new();
}

/// <summary>
/// Aggregate results from batch inference processing
/// </summary>
public class BatchInferenceResults
{
    /// <summary>
    /// Batch request identifier
    /// </summary>
    public string BatchId { get; set; } = "";

    /// <summary>
    /// Total number of requests in the batch
    /// </summary>
    public int TotalRequests { get; set; }

    /// <summary>
    /// Number of successful results
    /// </summary>
    public int SuccessfulRequests { get; set; }

    /// <summary>
    /// Number of failed results
    /// </summary>
    public int FailedRequests { get; set; }

    /// <summary>
    /// Total processing time for the batch
    /// </summary>
    public TimeSpan TotalProcessingTime { get; set; }

    /// <summary>
    /// Processing completion timestamp
    /// </summary>
    public DateTime CompletedAt { get; set; }

    /// <summary>
    /// Request timestamp
    /// </summary>
    public DateTime RequestTimestamp { get; set; }

    /// <summary>
    /// Completion timestamp
    /// </summary>
    public DateTime CompletionTimestamp { get; set; }

    /// <summary>
    /// Success rate of the batch processing
    /// </summary>
    public double SuccessRate { get; set; }
    
    /// <summary>
    /// Individual inference results
    /// </summary>
    public List<BatchInferenceResult> Results { get; set; } = new();
    
    /// <summary>
    /// Individual inference results
    /// </summary>
    public List<BatchInferenceResult> IndividualResults { get; set; } = new();
    
    /// <summary>
    /// Aggregate insights across all results
    /// </summary>
    public AggregateInsights AggregateInsights { get; set; } = new();
    
    /// <summary>
    /// Processing metrics for the batch
    /// </summary>
    public BatchProcessingMetrics ProcessingMetrics { get; set; } = new();
    
    /// <summary>
    /// Overall batch status
    /// </summary>
    public string BatchStatus { get; set; } = "";
}

/// <summary>
/// Processing metrics for batch inference
/// </summary>
public class BatchProcessingMetrics
{
    /// <summary>
    /// Total requests in the batch
    /// </summary>
    public int TotalRequests { get; set; }
    
    /// <summary>
    /// Number of successful requests
    /// </summary>
    public int SuccessfulRequests { get; set; }
    
    /// <summary>
    /// Number of failed requests
    /// </summary>
    public int FailedRequests { get; set; }
    
    /// <summary>
    /// Total processing time for all requests
    /// </summary>
    public TimeSpan TotalProcessingTime { get; set; }
    
    /// <summary>
    /// Average processing time per request
    /// </summary>
    public TimeSpan AverageProcessingTimePerRequest { get; set; }
}

/// <summary>
/// Individual result from batch processing
/// </summary>
public class BatchInferenceResult
{
    /// <summary>
    /// Individual request identifier
    /// </summary>
    public string RequestId { get; set; } = "";
    
    /// <summary>
    /// Type of inference performed
    /// </summary>
    public string InferenceType { get; set; } = "";
    
    /// <summary>
    /// Whether the individual request was successful
    /// </summary>
    public bool Success { get; set; }
    
    /// <summary>
    /// The inference result (if successful)
    /// </summary>
    public object? Result { get; set; }
    
    /// <summary>
    /// Error message if unsuccessful
    /// </summary>
    public string? ErrorMessage { get; set; }
    
    /// <summary>
    /// Processing time for this individual request
    /// </summary>
    public TimeSpan ProcessingTime { get; set; }
    
    /// <summary>
    /// Number of successful results
    /// </summary>
    public int SuccessfulResults { get; set; }
    
    /// <summary>
    /// Errors encountered during processing
    /// </summary>
    public List<BatchError> Errors { get; set; } = new();
    
    /// <summary>
    /// Batch size processed
    /// </summary>
    public int BatchSize { get; set; }
    
    /// <summary>
    /// Processing strategy used
    /// </summary>
    public string ProcessingStrategy { get; set; } = "";
    
    /// <summary>
    /// Average processing time
    /// </summary>
    public TimeSpan AverageProcessingTime { get; set; }
    
    /// <summary>
    /// Timestamp of processing
    /// </summary>
    public DateTime Timestamp { get; set; }
    
    /// <summary>
    /// Performance metrics for this result
    /// </summary>
    public Dictionary<string, object> PerformanceMetrics { get; set; } = new();
}

/// <summary>
/// Individual inference result within a batch
/// </summary>
public class IndividualInferenceResult
{
    /// <summary>
    /// Request identifier
    /// </summary>
    public string RequestId { get; set; } = "";
    
    /// <summary>
    /// Inference type performed
    /// </summary>
    public string InferenceType { get; set; } = "";
    
    /// <summary>
    /// Success status
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// The inference result (if successful)
    /// </summary>
    public object? Result { get; set; }
    
    /// <summary>
    /// Processing time
    /// </summary>
    public TimeSpan ProcessingTime { get; set; }
    
    /// <summary>
    /// Confidence score of the result
    /// </summary>
    public double Confidence { get; set; }
    
    /// <summary>
    /// Processing timestamp
    /// </summary>
    public DateTime Timestamp { get; set; }
    
    /// <summary>
    /// Error message if failed
    /// </summary>
    public string? ErrorMessage { get; set; }
}

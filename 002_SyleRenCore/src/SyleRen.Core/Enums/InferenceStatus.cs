namespace SyleRen.Core.Enums
{
    /// <summary>
    /// Status of inference request processing
    /// </summary>
    public enum InferenceStatus
    {
        /// <summary>
        /// Request is queued for processing
        /// </summary>
        Queued,
        
        /// <summary>
        /// Request is being processed
        /// </summary>
        Processing,
        
        /// <summary>
        /// Request completed successfully
        /// </summary>
        Completed,
        
        /// <summary>
        /// Request failed due to error
        /// </summary>
        Failed,
        
        /// <summary>
        /// Request was cancelled
        /// </summary>
        Cancelled,
        
        /// <summary>
        /// Request timed out
        /// </summary>
        Timeout,
        
        /// <summary>
        /// Request exceeded rate limits
        /// </summary>
        RateLimited,
        
        /// <summary>
        /// Request violated content policy
        /// </summary>
        PolicyViolation,
        
        /// <summary>
        /// Model or resource unavailable
        /// </summary>
        ResourceUnavailable
    }
}

/*
 * Describes a single endpoint of a deployment and its optional rate-limit settings. Two JsonIgnore
 * properties derive routing eligibility: IsHealthy needs the endpoint to be active, marked Healthy
 * and have no recorded failures, and ShouldReceiveTraffic also needs a weight above zero.
 */
namespace SyleRen.Core.Models.Deployments
{
    using System.ComponentModel.DataAnnotations;
    using System.Text.Json.Serialization;
    using SyleRen.Core.Enums;

    /// <summary>
    /// Represents an endpoint for a deployed model, including its configuration,
    /// health status, and metadata. This model is used throughout the system
    /// for managing model endpoints, monitoring their health, and ensuring
    /// reliable communication between the application and deployed models.
    /// </summary>
    public class ModelEndpoint
    {
        [Key]
        public string Id { get; set; } = string.Empty;

        [Required]
        public string DeploymentId { get; set; } = string.Empty;

        [Required]
        [Url]
        public string Url { get; set; } = string.Empty;

        [Required]
        public EndpointType Type { get; set; }
        
        public bool IsActive { get; set; } = true;
        
        /// <summary>
        /// A weight of 0 passes validation but removes the endpoint from traffic even when it is
        /// healthy.
        /// </summary>
        [Range(0.0, 1.0)]
        public double Weight { get; set; } = 1.0;
        
        public Status HealthStatus { get; set; } = Status.Unknown;
        public DateTime? LastHealthCheck { get; set; }
        public TimeSpan? ResponseTime { get; set; }
        public string? HealthError { get; set; }
        /// <summary>
        /// Any non-zero count makes IsHealthy false, whatever HealthStatus says.
        /// </summary>
        public int ConsecutiveFailures { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public AuthenticationMethod AuthMethod { get; set; } = AuthenticationMethod.ApiKey;
        public Dictionary<string, object>? Metadata { get; set; }
        public RateLimitConfig? RateLimit { get; set; }
        
        /// <summary>
        /// Example: active, Healthy, 0 failures and weight 0.5 gives true for both this and
        /// ShouldReceiveTraffic. With 1 failure, both are false.
        /// </summary>
        [JsonIgnore]
        public bool IsHealthy => IsActive && HealthStatus == Status.Healthy && ConsecutiveFailures == 0;
        
        [JsonIgnore]
        public bool ShouldReceiveTraffic => IsHealthy && Weight > 0;
    }
    
    public class RateLimitConfig
    {
        [Range(1, 10000)]
        public int MaxRequests { get; set; } = 100;
        
        /// <summary>
        /// With the defaults, the limit is 100 requests per one-minute window for each value of
        /// LimitKey.
        /// </summary>
        public TimeSpan Window { get; set; } = TimeSpan.FromMinutes(1);
        public RateLimitStrategy Strategy { get; set; } = RateLimitStrategy.SlidingWindow;
        public string LimitKey { get; set; } = "ip";
        /// <summary>
        /// Has no initializer, so it takes the enum's zero value.
        /// </summary>
        public RateLimitAction ExceededAction { get; set; }
    }
}

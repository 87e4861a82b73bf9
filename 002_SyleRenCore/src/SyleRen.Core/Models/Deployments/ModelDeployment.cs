/*
 * Describes one model deployment together with its resource sizing and autoscaling settings. The
 * DataAnnotations attributes mark the key, the required fields and the allowed ranges; they only
 * take effect when a validator or persistence layer checks them. The JsonIgnore properties are
 * computed on each read and are never serialized.
 */
namespace SyleRen.Core.Models.Deployments
{
    using System.ComponentModel.DataAnnotations;
    using System.Text.Json.Serialization;
    using SyleRen.Core.Enums;

    public class ModelDeployment
    {
        [Key]
        public string Id { get; set; } = string.Empty;

        [Required]
        public string ModelId { get; set; } = string.Empty;

        [Required]
        [StringLength(100)]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Defaults to the UTC time at construction. Uptime subtracts this from DateTime.UtcNow, so
        /// a local time stored here would skew the result by the local offset.
        /// </summary>
        public DateTime DeployedAt { get; set; } = DateTime.UtcNow;
        public string? UpdatedBy { get; set; }

        public DeploymentStatus Status { get; set; }
        
        [StringLength(50)]
        public string Environment { get; set; } = "production";
        
        /// <summary>
        /// Zero is allowed, so a Deployed record can still report CanServeRequests as false.
        /// </summary>
        [Range(0, 100)]
        public int InstanceCount { get; set; } = 1;
        
        public string EndpointUrl { get; set; } = string.Empty;
        public Dictionary<string, object>? Configuration { get; set; }
        
        public DateTime? LastUpdated { get; set; }
        public string CreatedBy { get; set; } = string.Empty;
        public string ModelVersion { get; set; } = "1.0.0";
        public List<string> Tags { get; set; } = new();
        
        public string? HealthCheckUrl { get; set; }
        public DateTime? LastHealthCheck { get; set; }
        
        /// <summary>
        /// Has no initializer, so it stays null until assigned.
        /// </summary>
        public DeploymentResources Resources { get; set; }
        public AutoScalingConfig? AutoScaling { get; set; }
        
        /// <summary>
        /// Degraded counts as active alongside Deployed; every other status is inactive.
        /// </summary>
        [JsonIgnore]
        public bool IsActive => Status == DeploymentStatus.Deployed || Status == DeploymentStatus.Degraded;
        
        [JsonIgnore]
        public bool CanServeRequests => IsActive && InstanceCount > 0;
        
        /// <summary>
        /// Example: deployed at 10:00 UTC and read at 12:30 UTC while Deployed gives 2h30m. Any
        /// inactive status gives zero.
        /// </summary>
        [JsonIgnore]
        public TimeSpan Uptime => IsActive ? DateTime.UtcNow - DeployedAt : TimeSpan.Zero;
    }
    
    public class DeploymentResources
    {
        public double CpuCores { get; set; } = 1.0;
        public double MemoryGB { get; set; } = 4.0;
        public double StorageGB { get; set; } = 10.0;
        public double? GpuMemoryGB { get; set; }
        
        // Resource limits
        public double? MaxCpuCores { get; set; }
        public double? MaxMemoryGB { get; set; }
        public double? NetworkMbps { get; set; }
    }
    
    public class AutoScalingConfig
    {
        public bool Enabled { get; set; }
        
        /// <summary>
        /// Each bound is validated on its own; no check here relates MinInstances to MaxInstances.
        /// </summary>
        [Range(1, 50)]
        public int MinInstances { get; set; } = 1;
        
        [Range(1, 100)]
        public int MaxInstances { get; set; } = 10;
        
        [Range(10, 95)]
        public int TargetCpuPercent { get; set; } = 70;
        
        [Range(10, 95)]
        public int TargetMemoryPercent { get; set; } = 80;
        
        [Range(1, 60)]
        public int ScaleUpDelayMinutes { get; set; } = 5;
        
        [Range(5, 120)]
        public int ScaleDownDelayMinutes { get; set; } = 15;
    }
}

/*
 * Per-deployment usage counts and rates for one period, one hour by default. SuccessRate and
 * ErrorRate are set by callers, not derived from the counts here, and validation only checks that
 * each lies between 0 and 1.
 */
using System.ComponentModel.DataAnnotations;

namespace SyleRen.Core.Models.Metrics;

public class ModelMetrics
{
    [Required]
    public string DeploymentId { get; set; } = "";
    
    public long RequestCount { get; set; }
    public long SuccessCount { get; set; }
    
    [Range(0d, 1d)]
    public double SuccessRate { get; set; }
    
    [Range(0d, 1d)]
    public double ErrorRate { get; set; }
    
    public TimeSpan AverageResponseTime { get; set; } = TimeSpan.Zero;
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;
    public TimeSpan Period { get; set; } = TimeSpan.FromHours(1);
}

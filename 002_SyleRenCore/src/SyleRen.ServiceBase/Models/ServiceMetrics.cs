/*
 * Service metric models plus a helper that fills them from the current process. CreateBasicMetrics
 * stamps the name, start time and uptime and then calls CollectResourceMetrics for the resource
 * part. Custom and Additional dictionaries hold extra service-specific values.
 */
using System;
using System.Collections.Generic;

namespace SyleRen.ServiceBase.Models
{
    /// <summary>
    /// Common metrics model for any service
    /// </summary>
    public class ServiceMetrics
    {
        public string ServiceName { get; set; } = "";
        public DateTime StartTime { get; set; }
        public TimeSpan Uptime { get; set; }
        
        // Resource metrics
        public ResourceMetrics Resources { get; set; } = new();
        
        // Service-specific metrics (extensible)
        public Dictionary<string, object> Custom { get; set; } = new();
    }

    public class ResourceMetrics
    {
        public long MemoryUsageMB { get; set; }
        public double CpuUsagePercent { get; set; }
        public long DiskUsageMB { get; set; }
        public int ThreadCount { get; set; }
        public int HandleCount { get; set; }
        public long WorkingSetBytes { get; set; }
        public int GCCollections { get; set; }
        
        // Additional metrics
        public Dictionary<string, object> Additional { get; set; } = new();
    }

    /// <summary>
    /// Helper to collect common metrics
    /// </summary>
    public static class MetricsCollector
    {
        public static ServiceMetrics CreateBasicMetrics(string serviceName, DateTime startTime)
        {
            return new ServiceMetrics
            {
                ServiceName = serviceName,
                StartTime = startTime,
                Uptime = DateTime.UtcNow - startTime,
                Resources = CollectResourceMetrics()
            };
        }

        public static ResourceMetrics CollectResourceMetrics()
        {
            try
            {
                // Only memory, thread and handle counts are filled in. Disk, working-set bytes, GC
                // and CPU fields stay at zero.
                var process = System.Diagnostics.Process.GetCurrentProcess();
                return new ResourceMetrics
                {
                    MemoryUsageMB = process.WorkingSet64 / (1024 * 1024),
                    CpuUsagePercent = 0, // Would need sampling to calculate
                    ThreadCount = process.Threads.Count,
                    HandleCount = process.HandleCount
                };
            }
            catch
            {
                // If reading the process fails, all resource values come back as zero.
                return new ResourceMetrics();
            }
        }
    }
}

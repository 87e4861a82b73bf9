/*
 * Data holder for a deployment's health snapshot. It carries a status flag, timing, issue strings
 * and instance counts, and it has no logic.
 */
using System.Collections.Generic;
using System;

namespace SyleRen.ModelService.Services.Deployment
{
    /// <summary>
    /// Deployment health status (proper class, not anonymous type)
    /// </summary>
    public class DeploymentHealth
    {
        public string DeploymentId { get; set; } = "";
        public bool IsHealthy { get; set; }
        public string Status { get; set; } = "";
        public DateTime LastHealthCheck { get; set; }
        public TimeSpan ResponseTime { get; set; }
        public List<string> Issues { get; set; } = new();
        public Dictionary<string, object> AdditionalInfo { get; set; } = new();
        /// <summary>
        /// The instance counts are set independently, and nothing here derives IsHealthy from them.
        /// </summary>
        public int ActiveInstances { get; set; }
        public int ExpectedInstances { get; set; }
    }
}

namespace SyleRen.Core.Enums
{
    /// <summary>
    /// Status of a model deployment
    /// </summary>
    public enum DeploymentStatus
    {
        /// <summary>
        /// Deployment is pending
        /// </summary>
        Pending,
        
        /// <summary>
        /// Deployment is in progress
        /// </summary>
        Deploying,
        
        /// <summary>
        /// Deployment is active and serving
        /// </summary>
        Deployed,
        
        /// <summary>
        /// Deployment is degraded but partially working
        /// </summary>
        Degraded,
        
        /// <summary>
        /// Deployment is being updated
        /// </summary>
        Updating,
        
        /// <summary>
        /// Deployment is scaling
        /// </summary>
        Scaling,
        
        /// <summary>
        /// Deployment is being undeployed
        /// </summary>
        Undeploying,
        
        /// <summary>
        /// Deployment is undeployed
        /// </summary>
        Undeployed,
        
        /// <summary>
        /// Deployment failed
        /// </summary>
        Failed,
        
        /// <summary>
        /// Deployment is in maintenance mode
        /// </summary>
        Maintenance
    }
}

namespace SyleRen.Core.Enums
{
    /// <summary>
    /// Starting is 0, so a status never assigned reads as Starting rather than Unknown, which is 8.
    /// Append new members to keep stored numeric values stable.
    /// </summary>
    public enum Status
    {
        /// <summary>
        /// Service is starting up
        /// </summary>
        Starting,

        /// <summary>
        /// Service is running normally
        /// </summary>
        Healthy,

        /// <summary>
        /// Service is running but with reduced functionality
        /// </summary>
        Degraded,

        /// <summary>
        /// Service is not running or failing
        /// </summary>
        Unhealthy,

        /// <summary>
        /// Service is intentionally shutting down
        /// </summary>
        Stopping,

        /// <summary>
        /// Service has been stopped
        /// </summary>
        Stopped,

        /// <summary>
        /// Service is in failed state
        /// </summary>
        Failed,

        /// <summary>
        /// Service is in maintenance mode
        /// </summary>
        Maintenance,

        /// <summary>
        /// Service status could not be determined
        /// </summary>
        Unknown
    }
}

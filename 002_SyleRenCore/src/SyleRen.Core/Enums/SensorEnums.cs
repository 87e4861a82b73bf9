namespace SyleRen.Core.Enums
{
    /// <summary>
    /// Risk category for monitoring and alerting
    /// </summary>
    public enum RiskCategory
    {
        /// <summary>
        /// Low risk
        /// </summary>
        Low,
        /// <summary>
        /// Medium risk
        /// </summary>
        Medium,
        /// <summary>
        /// High risk
        /// </summary>
        High,
        /// <summary>
        /// Critical risk
        /// </summary>
        Critical
    }

    /// <summary>
    /// Sensor status enumeration
    /// </summary>
    public enum SensorStatus
    {
        /// <summary>
        /// Normal operation
        /// </summary>
        Normal,
        
        /// <summary>
        /// Warning state
        /// </summary>
        Warning,
        
        /// <summary>
        /// Critical state
        /// </summary>
        Critical,
        
        /// <summary>
        /// Failed sensor
        /// </summary>
        Failed,
        
        /// <summary>
        /// Offline
        /// </summary>
        Offline,
        
        /// <summary>
        /// Calibrating
        /// </summary>
        Calibrating
    }
}

namespace SyleRen.Core.Enums
{
    /// <summary>
    /// Performance status indicator
    /// </summary>
    public enum PerformanceStatus
    {
        /// <summary>
        /// Excellent is 0, so lower values mean better performance, the reverse of the severity
        /// enums.
        /// </summary>
        Excellent,
        Normal,
        BelowNormal,
        Poor,
        Critical
    }

    /// <summary>
    /// Trend direction for performance monitoring
    /// </summary>
    public enum TrendDirection
    {
        /// <summary>
        /// Improving, not Unknown, is the default value 0.
        /// </summary>
        Improving,
        Stable,
        Degrading,
        Volatile,
        Unknown
    }

    /// <summary>
    /// Efficiency category for performance metrics
    /// </summary>
    public enum EfficiencyCategory
    {
        Process,
        Energy,
        Throughput,
        Quality,
        Maintenance,
        Automation,
        Resource
    }
}

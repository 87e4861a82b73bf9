namespace SyleRen.Core.Enums
{
    /// <summary>
    /// Status of equipment or system components
    /// </summary>
    public enum EquipmentStatus
    {
        /// <summary>
        /// Equipment is online and operational
        /// </summary>
        Online,
        
        /// <summary>
        /// Equipment is offline or non-responsive
        /// </summary>
        Offline,
        
        /// <summary>
        /// Equipment is operational but has issues
        /// </summary>
        Warning,
        
        /// <summary>
        /// Equipment is in critical operational state
        /// </summary>
        Critical,
        
        /// <summary>
        /// Equipment is intentionally not active
        /// </summary>
        Standby,
        
        /// <summary>
        /// Equipment is in calibration mode
        /// </summary>
        Calibration,
        
        /// <summary>
        /// Equipment is in qualification mode
        /// </summary>
        Qualification,
        
        /// <summary>
        /// Status is unknown or cannot be determined
        /// </summary>
        Unknown
    }
    
    /// <summary>
    /// Types of maintenance activities
    /// </summary>
    public enum MaintenanceType
    {
        /// <summary>
        /// Scheduled preventive maintenance
        /// </summary>
        Preventive,
        
        /// <summary>
        /// Corrective maintenance for fixing issues
        /// </summary>
        Corrective,
        
        /// <summary>
        /// Predictive maintenance based on monitoring
        /// </summary>
        Predictive,
        
        /// <summary>
        /// Emergency maintenance for critical issues
        /// </summary>
        Emergency,
        
        /// <summary>
        /// Routine maintenance tasks
        /// </summary>
        Routine,

        /// <summary>
        /// Calibration
        /// </summary>
        Calibration,

        /// <summary>
        /// Software Update
        /// </summary>
        SoftwareUpdate,

        /// <summary>
        /// Parts Replacement
        /// </summary>
        PartsReplacement,

        /// <summary>
        /// Overhaul
        /// </summary>
        Overhaul
    }
}

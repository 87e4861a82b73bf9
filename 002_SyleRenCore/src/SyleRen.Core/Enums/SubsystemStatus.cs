namespace SyleRen.Core.Enums
{
    /// <summary>
    /// Status of individual subsystems within a semiconductor equipment
    /// </summary>
    public enum SubsystemStatus
    {
        /// <summary>
        /// Subsystem operating within normal parameters
        /// </summary>
        Normal,
        
        /// <summary>
        /// Subsystem has minor issues but still operational
        /// </summary>
        Warning,
        
        /// <summary>
        /// Subsystem operating in degraded mode
        /// </summary>
        Degraded,
        
        /// <summary>
        /// Subsystem has critical issues affecting safety
        /// </summary>
        Critical,
        
        /// <summary>
        /// Subsystem has failed and is non-operational
        /// </summary>
        Failed,
        
        /// <summary>
        /// Subsystem is offline (powered down)
        /// </summary>
        Offline,
        
        /// <summary>
        /// Subsystem status cannot be determined
        /// </summary>
        Unknown
    }

    /// <summary>
    /// Types of semiconductor equipment subsystems
    /// </summary>
    public enum SubsystemType
    {
        /// <summary>
        /// Vacuum system (pumps, chambers, gauges)
        /// </summary>
        Vacuum,
        
        /// <summary>
        /// Gas delivery system (mass flow controllers, gas panels)
        /// </summary>
        GasDelivery,
        
        /// <summary>
        /// RF power system (generators, matching networks)
        /// </summary>
        RfPower,
        
        /// <summary>
        /// Thermal management system (heaters, coolers, chillers)
        /// </summary>
        Thermal,
        
        /// <summary>
        /// Wafer handling agent (robots, transfer systems)
        /// </summary>
        WaferHandling,
        
        /// <summary>
        /// Control system (PLC, HMI, sensors)
        /// </summary>
        ProcessControl,
        
        /// <summary>
        /// Safety system (interlocks, alarms, emergency stops)
        /// </summary>
        Safety,
        
        /// <summary>
        /// Metrology system (measurement and analysis)
        /// </summary>
        Metrology,
        
        /// <summary>
        /// Process chamber system
        /// </summary>
        Chamber,
        
        /// <summary>
        /// Exhaust system (scrubbers, abatement)
        /// </summary>
        Exhaust,
        
        /// <summary>
        /// Electrical system (power distribution, grounding)
        /// </summary>
        Electrical,
        
        /// <summary>
        /// Unknown subsystem type
        /// </summary>
        Unknown
    }
}

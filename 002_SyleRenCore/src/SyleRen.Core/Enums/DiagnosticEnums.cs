namespace SyleRen.Core.Enums
{
    /// <summary>
    /// Diagnosis priority levels based on impact severity
    /// </summary>
    public enum DiagnosisPriority
    {
        /// <summary>
        /// Low priority - minor impact
        /// </summary>
        Low,
        
        /// <summary>
        /// Medium priority - moderate impact
        /// </summary>
        Medium,
        
        /// <summary>
        /// High priority - significant impact  
        /// </summary>
        High,
        
        /// <summary>
        /// Critical priority - major impact
        /// </summary>
        Critical,
        
        /// <summary>
        /// Emergency Priority - Safety risk, immediate action required
        /// </summary>
        Emergency
    }

    /// <summary>
    /// Categories of equipment issues and diagnostics
    /// </summary>
    public enum IssueCategory
    {
        /// <summary>
        /// Mechanical issue (hardware components)
        /// </summary>
        Mechanical,
        
        /// <summary>
        /// Electrical issue (electronic/power systems)
        /// </summary>
        Electrical,
        
        /// <summary>
        /// Software issue (control systems)
        /// </summary>
        Software,
        
        /// <summary>
        /// Process issue (operational problems)
        /// </summary>
        Process,
        
        /// <summary>
        /// Sensor issue (measurement problems)
        /// </summary>
        Sensor,
        
        /// <summary>
        /// Vacuum system issue (chamber pressure problems)
        /// </summary>
        Vacuum,
        
        /// <summary>
        /// Thermal issue (temperature control problems)
        /// </summary>
        Thermal,
        
        /// <summary>
        /// Gas delivery issue (gas supply problems)
        /// </summary>
        GasDelivery,
        
        /// <summary>
        /// RF power issue (radio frequency system problems)
        /// </summary>
        RfPower,
        
        /// <summary>
        /// Safety issue (safety system problems)
        /// </summary>
        Safety,
        
        /// <summary>
        /// Contamination issue (particle or chemical contamination)
        /// </summary>
        Contamination,
        
        /// <summary>
        /// Unknown issue type
        /// </summary>
        Unknown
    }

    /// <summary>
    /// Types of diagnostic tests available
    /// </summary>
    public enum DiagnosticTestType
    {
        /// <summary>
        /// Manual inspection test
        /// </summary>
        Manual,
        
        /// <summary>
        /// Automated diagnostic test
        /// </summary>
        Automated,
        
        /// <summary>
        /// Visual inspection test
        /// </summary>
        Visual,
        
        /// <summary>
        /// Performance measurement test
        /// </summary>
        Performance,
        
        /// <summary>
        /// Calibration verification test
        /// </summary>
        Calibration,
        
        /// <summary>
        /// Functional test
        /// </summary>
        Functional,
        
        /// <summary>
        /// Safety system test
        /// </summary>
        Safety,
        
        /// <summary>
        /// Leak detection test
        /// </summary>
        LeakCheck,
        
        /// <summary>
        /// Electrical test
        /// </summary>
        Electrical,
        
        /// <summary>
        /// Unknown test type
        /// </summary>
        Unknown
    }

    /// <summary>
    /// Types of diagnosis evidence
    /// </summary>
    public enum EvidenceType
    {
        /// <summary>
        /// Sensor data evidence
        /// </summary>
        Sensor,
        
        /// <summary>
        /// Alarm log evidence
        /// </summary>
        Alarm,
        
        /// <summary>
        /// Performance metrics evidence
        /// </summary>
        Performance,
        
        /// <summary>
        /// Visual inspection evidence
        /// </summary>
        Visual,
        
        /// <summary>
        /// Historical data evidence
        /// </summary>
        Historical,
        
        /// <summary>
        /// Correlation analysis evidence
        /// </summary>
        Correlation,
        
        /// <summary>
        /// Maintenance record evidence
        /// </summary>
        Maintenance
    }

    /// <summary>
    /// Severity levels for diagnostic conclusions
    /// </summary>
    public enum SeverityLevel
    {
        /// <summary>
        /// Minor impact on operations
        /// </summary>
        Minor,
        
        /// <summary>
        /// Medium impact on operations
        /// </summary>
        Medium,
        
        /// <summary>
        /// High impact on operations
        /// </summary>
        High,
        
        /// <summary>
        /// Critical impact requiring immediate attention
        /// </summary>
        Critical,

        /// <summary>
        /// Emergency Priority - Safety risk, immediate action required
        /// </summary>
        Emergency
    }

    /// <summary>
    /// Risk levels for procedures and operations
    /// </summary>
    public enum RiskLevel
    {
        /// <summary>
        /// Very low risk with minimal hazards
        /// </summary>
        VeryLow,
        
        /// <summary>
        /// Low risk with standard precautions
        /// </summary>
        Low,
        
        /// <summary>
        /// Moderate risk requiring heightened precautions
        /// </summary>
        Medium,
        
        /// <summary>
        /// High risk requiring extensive precautions and approval
        /// </summary>
        High,
        
        /// <summary>
        /// Critical risk with severe consequences
        /// </summary>
        Critical
    }
}

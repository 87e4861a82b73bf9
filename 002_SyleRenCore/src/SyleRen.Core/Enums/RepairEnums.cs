namespace SyleRen.Core.Enums
{
    /// <summary>
    /// Repair priority levels
    /// </summary>
    public enum RepairPriority
    {
        /// <summary>Low priority repair</summary>
        Low,
        /// <summary>Medium priority repair</summary>
        Medium,
        /// <summary>High priority repair</summary>
        High,
        /// <summary>Critical priority repair</summary>
        Critical,
        /// <summary>Emergency repair</summary>
        Emergency
    }

    /// <summary>
    /// Types of repair procedures
    /// </summary>
    public enum RepairType
    {
        /// <summary>Corrective repair</summary>
        Corrective,
        /// <summary>Preventive repair</summary>
        Preventive,
        /// <summary>Replacement repair</summary>
        Replacement,
        /// <summary>Adjustment repair</summary>
        Adjustment,
        /// <summary>Cleaning repair</summary>
        Cleaning,
        /// <summary>Software repair</summary>
        Software,
        /// <summary>Emergency repair</summary>
        Emergency,
        /// <summary>Temporary repair</summary>
        Temporary,
        /// <summary>Unknown repair type</summary>
        Unknown
    }

    /// <summary>
    /// Mitigation type enum
    /// </summary>
    public enum MitigationType
    {
        /// <summary>Operational mitigation</summary>
        Operational,
        /// <summary>Procedural mitigation</summary>
        Procedural,
        /// <summary>Technical mitigation</summary>
        Technical,
        /// <summary>Administrative mitigation</summary>
        Administrative,
        /// <summary>Emergency mitigation</summary>
        Emergency,
        /// <summary>Temporary mitigation</summary>
        Temporary
    }
}

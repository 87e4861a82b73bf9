namespace SyleRen.Core.Constants;

/// <summary>
/// Intent keywords for detecting maintenance-related queries in semiconductor domain.
/// This class is used to intelligently determine when a query requires focused maintenance-only search
/// rather than mixed content search or targeted document mode.
/// </summary>
public static class MaintenanceIntentKeywords
{
    /// <summary>
    /// Combines all category keyword lists into one list without duplicates (case-insensitive).
    /// </summary>
    private static string[] GetAllKeywords()
    {
        // This runs once, from the initializer of AllKeywords during static type initialization.
        // C# runs static field initializers in the order they appear in the file. AllKeywords is
        // declared after every category array, so all of them are already assigned when it runs.
        // If AllKeywords is moved above any category, that field is still null here, and
        // Enumerable.Concat throws ArgumentNullException. That exception surfaces as a
        // TypeInitializationException on first use of the class.
        return PreventiveMaintenance
            .Concat(CorrectiveMaintenance)
            .Concat(Calibration)
            .Concat(Qualification)
            .Concat(Configuration)
            .Concat(Consumables)
            .Concat(Cleaning)
            .Concat(Safety)
            .Concat(Upgrades)
            .Concat(PumpVacuum)
            .Concat(RobotHandling)
            .Concat(ProceduralIndicators)
            .Concat(PerformanceMonitoring)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    #region Preventive Maintenance

    /// <summary>
    /// Preventive maintenance - scheduled routine maintenance to prevent failures.
    /// </summary>
    public static readonly string[] PreventiveMaintenance = new[]
    {
        // Schedule types
        // NOTE: "cal" is NOT here - it goes in Calibration to avoid conflict
        "PM", "preventive", "preventative", "scheduled maintenance",
        "routine maintenance", "periodic maintenance", "planned maintenance",
        "daily check", "weekly PM", "monthly PM", "quarterly PM",
        "annual PM", "semi-annual", "bi-weekly",

        // Indicators
        "scheduled", "interval", "frequency", "wafer count",
        "cycle count", "RF hours", "pump hours", "run hours",

        // Usage-based
        "after X wafers", "usage-based", "cycle-based", "hour-based"
    };

    #endregion

    #region Corrective Maintenance

    /// <summary>
    /// Corrective maintenance - repair and restoration actions.
    /// </summary>
    public static readonly string[] CorrectiveMaintenance = new[]
    {
        // Action verbs
        "corrective", "repair", "fix", "restore", "troubleshoot",
        "troubleshooting", "diagnose", "diagnosis", "diagnostic",

        // Failure indicators
        "fault", "failure", "malfunction", "broken", "failed",
        "down", "offline", "inoperable", "defective", "damaged",
        "worn", "degraded", "drifted", "out of spec",

        // Action types
        "root cause", "RCA", "failure analysis", "fault isolation",
        "emergency repair", "breakdown", "unplanned", "reactive"
    };

    #endregion

    #region Calibration

    /// <summary>
    /// Calibration - adjustment and verification of measurement accuracy.
    /// </summary>
    public static readonly string[] Calibration = new[]
    {
        // Verbs
        "calibrate", "calibration", "cal", "recalibrate", "recalibration",
        "verify", "verification", "validate", "validation",
        "zero", "zeroing", "span", "offset", "adjust", "adjustment",
        "tune", "tuning", "trim", "trimming",

        // Indicators
        "set point", "baseline", "reference", "standard", "nominal",
        "tolerance", "accuracy", "precision", "linearity", "repeatability",

        // Types
        "thermocouple cal", "TC cal", "MFC cal", "pressure cal",
        "flow cal", "position cal", "RF cal", "power cal"
    };

    #endregion

    #region Qualification

    /// <summary>
    /// Qualification - validation that equipment is ready for production.
    /// </summary>
    public static readonly string[] Qualification = new[]
    {
        // Types
        "qualification", "qualify", "qualified", "requalification",
        "acceptance", "acceptance test", "sign-off", "buyoff",
        "IQ", "OQ", "PQ", "installation qualification",
        "operational qualification", "performance qualification",

        // Stages
        "protocol", "qualification protocol", "FAT", "SAT",
        "final acceptance", "site acceptance", "factory acceptance",
        "customer acceptance", "handover",

        // Milestones
        "commission", "commissioning", "decommission", "startup",

        // Tests
        "baseline test", "benchmark", "characterization",

        // Explicit testing procedure keywords
        "test procedure", "final test procedure", "test the", "procedure to test",
        "testing procedure", "test protocol", "test sequence", "test steps"
    };

    #endregion

    #region Configuration

    /// <summary>
    /// Configuration - setup and parameter setting.
    /// </summary>
    public static readonly string[] Configuration = new[]
    {
        // Verbs
        "configure", "configuration", "config", "setup", "set up",
        "install", "installation", "initialize", "initialization",

        // Parameters
        "parameter", "setting", "threshold", "limit", "setpoint",
        "default", "factory default", "restore defaults",

        // Interfaces
        "integrate", "integration", "interface", "connect", "connection",
        "SECS/GEM", "GEM", "host interface", "communication setup"
    };

    #endregion

    #region Consumables

    /// <summary>
    /// Consumables - parts that wear out and need replacement.
    /// </summary>
    public static readonly string[] Consumables = new[]
    {
        // General
        "consumable", "spare", "spare part", "replacement",
        "replace", "swap", "swap out", "change out", "exchange",

        // Wear terms
        "wear", "worn", "erosion", "eroded", "degradation", "degraded",
        "life", "lifetime", "end of life", "EOL", "service life",

        // Common consumables
        "O-ring", "seal", "gasket", "filter", "electrode",
        "showerhead", "susceptor", "liner", "shield", "edge ring",
        "focus ring", "end effector", "gripper", "bearing", "belt"
    };

    #endregion

    #region Cleaning

    /// <summary>
    /// Cleaning - chamber and component cleaning procedures.
    /// </summary>
    public static readonly string[] Cleaning = new[]
    {
        // Verbs
        "clean", "cleaning", "wet clean", "dry clean", "plasma clean",
        "purge", "flush", "rinse", "wipe", "decontaminate",

        // Methods
        "chamber clean", "in-situ clean", "ex-situ clean",
        "seasoning", "conditioning", "bake out", "outgas",

        // Materials
        "NF3", "CF4", "O2 plasma", "IPA", "DI water", "solvent"
    };

    #endregion

    #region Safety

    /// <summary>
    /// Safety - safety-related maintenance including LOTO.
    /// </summary>
    public static readonly string[] Safety = new[]
    {
        // General
        "safety", "safe", "hazard", "hazardous", "danger", "dangerous",
        "caution", "warning", "critical", "emergency",

        // LOTO
        "LOTO", "lockout", "tagout", "lock out", "tag out",
        "isolate", "isolation", "de-energize", "zero energy",
        "interlock", "E-stop", "emergency stop", "safety interlock",
        "door interlock", "pressure interlock", "flow interlock"
    };

    #endregion

    #region Upgrades

    /// <summary>
    /// Upgrades - equipment modification and enhancement.
    /// </summary>
    public static readonly string[] Upgrades = new[]
    {
        // Actions
        "upgrade", "update", "retrofit", "modification", "mod",
        "enhancement", "improvement", "revision",

        // Changes
        "ECO", "engineering change", "field change", "FCO",
        "bulletin", "service bulletin", "advisory",

        // Software
        "firmware", "software update", "patch", "version",
        "rollback", "downgrade"
    };

    #endregion

    #region Pump/Vacuum

    /// <summary>
    /// Pump and vacuum system maintenance.
    /// </summary>
    public static readonly string[] PumpVacuum = new[]
    {
        // Pumps
        "pump", "turbo pump", "turbo", "dry pump", "roughing pump",
        "cryo pump", "scroll pump", "roots pump", "booster pump",

        // Maintenance
        "pump rebuild", "pump overhaul", "pump oil", "oil change",
        "pump down", "base pressure", "ultimate vacuum",
        "leak check", "leak test", "helium leak", "RGA",

        // Components
        "foreline", "exhaust", "throttle valve", "gate valve",
        "isolation valve", "vent valve", "roughing valve"
    };

    #endregion

    #region Robot/Handler

    /// <summary>
    /// Robot and handler maintenance.
    /// </summary>
    public static readonly string[] RobotHandling = new[]
    {
        // Robot terms
        "robot", "arm", "end effector", "gripper", "blade",
        "teach", "teach point", "teaching", "reteach",

        // Positioning
        "home position", "park position", "transfer position",
        "pick position", "place position", "mapping",

        // Handling
        "wafer handling", "handler", "load lock", "loadlock",
        "FOUP", "cassette", "aligner", "centering"
    };

    #endregion

    #region Procedural/Instruction

    /// <summary>
    /// Procedural indicators - instruction-heavy content.
    /// </summary>
    public static readonly string[] ProceduralIndicators = new[]
    {
        // Content types
        "step", "procedure", "instruction", "how to", "guide", "checklist",
        "work instruction", "SOP", "WI",

        // Action words
        "first", "then", "next", "finally", "ensure", "verify",
        "confirm", "check", "inspect", "examine", "observe",

        // Job context
        "job plan", "work order", "task", "activity",
        "maintenance procedure", "service procedure"
    };

    #endregion

    #region Performance Monitoring

    /// <summary>
    /// Performance monitoring - drift and trending analysis.
    /// </summary>
    public static readonly string[] PerformanceMonitoring = new[]
    {
        // Drift
        "drift", "drifting", "deviation", "deviate", "shift",

        // Specifications
        "out of spec", "OOS", "out of control", "OOC",
        "trend", "trending", "degradation", "degrading",
        "declining", "deteriorating", "worsening",

        // Baselines
        "baseline", "benchmark", "reference", "golden",
        "nominal", "target", "expected", "normal range"
    };

    #endregion

    #region All Keywords Combined

    /// <summary>
    /// All maintenance keywords combined for easy access.
    /// </summary>
    public static readonly string[] AllKeywords = GetAllKeywords();

    #endregion
}

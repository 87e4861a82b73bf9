namespace SyleRen.Core.Models.Equipment;

/// <summary>
/// Equipment-specific knowledge profile containing terminology, safety rules, and behavioral labels
/// This allows AI agents to remain equipment-agnostic while adapting their responses to specific equipment types
/// </summary>
public class EquipmentProfile
{
    /// <summary>
    /// Unique profile identifier
    /// </summary>
    public string ProfileId { get; set; } = "generic";
    
    /// <summary>
    /// Human-readable name of the equipment profile
    /// </summary>
    public string DisplayName { get; set; } = "Generic Equipment Profile";
    
    /// <summary>
    /// Equipment domain (e.g., Semiconductor, Automotive, Aerospace)
    /// </summary>
    public string Domain { get; set; } = "Generic";
    
    /// <summary>
    /// Detailed description of equipment capabilities and use cases
    /// </summary>
    public string Description { get; set; } = "Generic profile for any semiconductor equipment";
    
    /// <summary>
    /// List of applicable equipment types
    /// </summary>
    public List<string> EquipmentTypes { get; set; } = new() { "Generic" };
    
    /// <summary>
    /// List of applicable manufacturers
    /// </summary>
    public List<string> Manufacturers { get; set; } = new();
    
    /// <summary>
    /// List of model families supported
    /// </summary>
    public List<string> ModelFamilies { get; set; } = new();
    
    /// <summary>
    /// List of specific model numbers supported
    /// </summary>
    public List<string> SpecificModels { get; set; } = new();
    
    /// <summary>
    /// Safety-critical components and associated rules
    /// </summary>
    public SafetyComponents Safety { get; set; } = new();
    
    /// <summary>
    /// Component terminology specific to this equipment
    /// </summary>
    public ComponentTerminology Components { get; set; } = new();
    
    /// <summary>
    /// Process and behavioral rules
    /// </summary>
    public ProcessTerminology Process { get; set; } = new();
    
    /// <summary>
    /// Important topic keywords for cross-referencing research findings
    /// Maps research insights to operational sections (e.g., "troubleshooting" -> ["Timing Analyzer issues", ...])
    /// </summary>
    public Dictionary<string, List<string>> TopicRelationships { get; set; } = new();
    
    /// <summary>
    /// Critical equipment-specific terms that should be highlighted and prioritized in analysis
    /// </summary>
    public List<string> ImportantTerms { get; set; } = new();
    
    /// <summary>
    /// Equipment-specific abbreviations and their meanings
    /// </summary>
    public Dictionary<string, string> Abbreviations { get; set; } = new();
}

/// <summary>
/// Safety components that require special protection or warnings
/// </summary>
public class SafetyComponents
{
    /// <summary>
    /// Term used for wafer/glass/material handling system
    /// </summary>
    public string MaterialHandlerTerm { get; set; } = "material handler";
    
    /// <summary>
    /// Warning message for material handler operations
    /// </summary>
    public string MaterialHandlerWarning { get; set; } = "⚠️ SAFETY: Maintain safe distance from material handling system during operation. Always verify E-Stop is accessible.";
    
    /// <summary>
    /// Keywords that trigger material handler warnings
    /// </summary>
    public List<string> MaterialHandlerKeywords { get; set; } = new() { "handler", "transfer", "move", "pick", "place", "homing" };
    
    /// <summary>
    /// Warning message for dangerous commands
    /// </summary>
    public string DangerousCommandWarning { get; set; } = "⚠️ CAUTION: Commands involving Copy, Save, or Delete can seriously affect equipment operation. Always backup configuration regularly.";
    
    /// <summary>
    /// Keywords that indicate potentially dangerous software operations
    /// </summary>
    public List<string> DangerousCommandKeywords { get; set; } = new() { 
        "copy", "save", "delete", "erase", "overwrite", "flash", "firmware update", 
        "configuration save", "backup", "restore", "format" 
    };
    
    /// <summary>
    /// Warning message for hardware operations
    /// </summary>
    public string HardwareOperationWarning { get; set; } = "⚠️ CAUTION: Follow all safety procedures including ESD protection, power isolation, and mechanical safety when working with hardware.";
    
    /// <summary>
    /// Keywords that indicate hardware operations requiring safety warnings
    /// </summary>
    public List<string> HardwareKeywords { get; set; } = new() { 
        "disassemble", "reassemble", "replace", "install", "remove", "adjustment", 
        "calibration", "alignment", "fastener", "torque", "mechanical" 
    };
    
    /// <summary>
    /// Important safety tips for teaching procedures
    /// </summary>
    public List<string> TeachingTips { get; set; } = new() { 
        "Verify system is in slow speed mode before teaching", 
        "Document original values before making changes" 
    };
    
    /// <summary>
    /// Safety tips for parameter changes
    /// </summary>
    public List<string> ParameterChangeTips { get; set; } = new() { 
        "Document original values before making changes", 
        "Test changes in non-production mode first" 
    };
    
    /// <summary>
    /// Keywords that trigger teaching-related safety tips
    /// </summary>
    public List<string> TeachingKeywords { get; set; } = new() { "teach", "position", "teaching" };
    
    /// <summary>
    /// Keywords that trigger parameter change safety tips
    /// </summary>
    public List<string> ParameterKeywords { get; set; } = new() { "parameter", "setting", "config" };
}

/// <summary>
/// Component terminology mappings
/// </summary>
public class ComponentTerminology
{
    /// <summary>
    /// Terms used for material handling systems
    /// </summary>
    public List<string> MaterialHandling { get; set; } = new() { "handler", "transfer arm", "gripper", "end effector" };
    
    /// <summary>
    /// Terms used for chamber or process areas
    /// </summary>
    public List<string> ChamberComponents { get; set; } = new();
    
    /// <summary>
    /// Terms used for sensors and detection systems
    /// </summary>
    public List<string> SensingComponents { get; set; } = new();
    
    /// <summary>
    /// Terms used for control systems and interfaces
    /// </summary>
    public List<string> ControlSystems { get; set; } = new() { "controller", "control computer", "terminal", "HMI" };
    
    /// <summary>
    /// Terms used for material shipping/storage containers
    /// </summary>
    public List<string> MaterialContainers { get; set; } = new() { "carrier", "container", "port", "loadport" };
}

/// <summary>
/// Process and material terminology
/// </summary>
public class ProcessTerminology
{
    /// <summary>
    /// Primary term for the material being processed
    /// </summary>
    public string MaterialTerm { get; set; } = "material";
    
    /// <summary>
    /// Common material sizes/types
    /// </summary>
    public List<string> MaterialSizes { get; set; } = new();
    
    /// <summary>
    /// Process types and operations
    /// </summary>
    public List<string> ProcessTypes { get; set; } = new();
    
    /// <summary>
    /// Terms for process recipes/programs
    /// </summary>
    public List<string> RecipeTerms { get; set; } = new() { "recipe", "program", "process", "routine" };
    
    /// <summary>
    /// Maintenance and service terminology
    /// </summary>
    public List<string> MaintenanceTerms { get; set; } = new() { "maintenance", "service", "PM", "preventive maintenance", "calibration" };
}

namespace SyleRen.Core.Models.Inference;

/// <summary>
/// Outcome of a consistency check (MaintenanceConstraints.ValidateConstraints).
/// </summary>
public class ValidationResult
{
    public bool IsValid { get; set; }
    public List<string> Errors { get; set; } = new();
    public List<string> Warnings { get; set; } = new();
}

// Types named by the inference models; nothing reads their members.
public class AggregateInsights { }
public class BatchError { }
public class Citation { }
public class MaintenanceTechnician { }
public class RiskFactor { }
public class ServicePerformanceMetrics { }

/*
 * Request and result models for process parameter optimization. The request holds current
 * parameters and constraints as untyped dictionaries and defaults to the "multi_objective" method
 * with an acceptable risk of 0.1. It stamps a fresh GUID string and the UTC time at construction.
 * The result lists each ParameterChange alongside the whole optimized parameter set.
 */
using System.ComponentModel.DataAnnotations;

namespace SyleRen.Core.Models.Inference;

public class ProcessOptimizationRequest
{
    public string RequestId { get; set; } = Guid.NewGuid().ToString();
    public string ToolId { get; set; } = "";
    public string EquipmentId { get; set; } = "";
    
    /// <summary>
    /// Required rejects the empty default string when the request is validated with data
    /// annotations.
    /// </summary>
    [Required]
    public string ProcessName { get; set; } = "";
    
    public Dictionary<string, object> CurrentParameters { get; set; } = new();
    public List<string> OptimizationObjectives { get; set; } = new();
    public Dictionary<string, object> Constraints { get; set; } = new();
    public string OptimizationMethod { get; set; } = "multi_objective";
    /// <summary>
    /// Defaults to 0.1; no attribute here bounds it, so any double passes validation.
    /// </summary>
    public double AcceptableRisk { get; set; } = 0.1;
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;
    public Dictionary<string, object>? HistoricalData { get; set; }
    public Dictionary<string, object>? Context { get; set; }
    public string? ProcessType { get; set; }
    public string? EquipmentType { get; set; }
}

public class ProcessOptimization
{
    public string RequestId { get; set; } = "";
    public Dictionary<string, object> OptimizedParameters { get; set; } = new();
    public Dictionary<string, double> PredictedImprovements { get; set; } = new();
    public List<ParameterChange> ParameterChanges { get; set; } = new();
    public double OptimizationConfidence { get; set; }
    public List<string> ImplementationPlan { get; set; } = new();
    public List<string> RisksAndMitigation { get; set; } = new();
    public TimeSpan RecommendedTrialPeriod { get; set; }
    public string ValidationMethod { get; set; } = "";
}

public class ParameterChange
{
    public string ParameterName { get; set; } = "";
    /// <summary>
    /// Current and recommended values are object-typed and start as empty strings, so an unset
    /// change compares two "" values instead of nulls.
    /// </summary>
    public object CurrentValue { get; set; } = "";
    public object RecommendedValue { get; set; } = "";
    public double ChangePercentage { get; set; }
    public string Justification { get; set; } = "";
    public string ImpactPrediction { get; set; } = "";
    public double ChangeConfidence { get; set; }
    public bool RequiresValidation { get; set; }
}

/*
 * Request and result models for root cause analysis. The request needs a problem description,
 * records when the problem began and optionally ended, and carries optional equipment, process and
 * environmental data. The result pairs one primary RootCause with contributing ones, evidence, and
 * corrective and preventive actions.
 */
using System.ComponentModel.DataAnnotations;

namespace SyleRen.Core.Models.Inference;

public class RootCauseAnalysisRequest
{
    public string RequestId { get; set; } = Guid.NewGuid().ToString();
    public string ToolId { get; set; } = "";
    public string EquipmentId { get; set; } = "";
    
    [Required]
    public string ProblemDescription { get; set; } = "";
    
    /// <summary>
    /// Not nullable and not initialized, so an unset start time reads as DateTime.MinValue.
    /// </summary>
    public DateTime ProblemStartTime { get; set; }
    public DateTime? ProblemEndTime { get; set; }
    public Dictionary<string, object>? EquipmentData { get; set; }
    public Dictionary<string, object>? ProcessData { get; set; }
    public Dictionary<string, object>? EnvironmentalData { get; set; }
    public List<string>? RecentChanges { get; set; }
    public List<string> Symptoms { get; set; } = new();
    public string AnalysisDepth { get; set; } = "standard";
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;
    public Dictionary<string, object>? Context { get; set; }
    public string? ProcessType { get; set; }
    public string? EquipmentType { get; set; }
}

public class RootCauseAnalysis
{
    public string RequestId { get; set; } = "";
    public string ProblemSummary { get; set; } = "";
    /// <summary>
    /// Initialized to an empty RootCause, so the primary cause is never null on a new instance.
    /// </summary>
    public RootCause PrimaryRootCause { get; set; } = new();
    public List<RootCause> ContributingFactors { get; set; } = new();
    public double AnalysisConfidence { get; set; }
    public List<Diagnosis.DiagnosticEvidence> SupportingEvidence { get; set; } = new();
    public List<string> SimilarHistoricalCases { get; set; } = new();
    public List<RecommendedAction> CorrectiveActions { get; set; } = new();
    public List<RecommendedAction> PreventiveActions { get; set; } = new();
    public TimeSpan AnalysisTime { get; set; }
}

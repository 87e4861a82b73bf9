/*
 * Plain data models for diagnosis output: a RootCause with a confidence and contributing factors,
 * a DiagnosisResult with symptoms and possible causes, and a DiagnosticTest describing a
 * procedure, its tools and its duration. Every list starts empty and every string starts as "".
 */
namespace SyleRen.Core.Models.Inference;

public class RootCause
{
    public string Description { get; set; } = "";
    public string Category { get; set; } = "";
    public double ConfidenceLevel { get; set; }
    public string Mechanism { get; set; } = "";
    public List<string> ContributingFactors { get; set; } = new();
    public string ImpactLevel { get; set; } = "";
}

public class DiagnosisResult
{
    public string IssueDescription { get; set; } = "";
    public string IssueCategory { get; set; } = "";
    public string Severity { get; set; } = "";
    public double Probability { get; set; }
    public List<string> Symptoms { get; set; } = new();
    public List<string> PossibleCauses { get; set; } = new();
    public string ImpactAssessment { get; set; } = "";
}

public class DiagnosticTest
{
    public string TestName { get; set; } = "";
    public string TestDescription { get; set; } = "";
    public string TestProcedure { get; set; } = "";
    public List<string> RequiredTools { get; set; } = new();
    public string ExpectedOutcome { get; set; } = "";
    /// <summary>
    /// Defaults to TimeSpan.Zero when a test is created without an estimate.
    /// </summary>
    public TimeSpan EstimatedDuration { get; set; }
    public string Priority { get; set; } = "";
}

/*
 * Holds the data a PEV cycle records for each step and returns from verification. PEVStepHistory
 * is an immutable record of one step's timing, execution outcome, verification outcome and retry
 * bookkeeping. VerificationResult<T> is a mutable result that carries validity, confidence, lists
 * of ValidationError and SafetyWarning entries, and an optional VerificationMetrics score set. The
 * [Range] attributes mark bounds for DataAnnotations validation only; assigning a property does
 * not check them.
 */
using System.ComponentModel.DataAnnotations;
using SyleRen.Core.Models;

namespace SyleRen.Core.Agents.PEV
{
    /// <summary>
    /// Records the execution history of a single PEV step
    /// </summary>
    public record PEVStepHistory
    {
        /// <summary>
        /// null! only silences the nullable warning; Step stays null unless an object initializer
        /// sets it.
        /// </summary>
        public PEVStep Step { get; init; } = null!;
        public DateTime StartTime { get; init; } = DateTime.UtcNow;
        /// <summary>
        /// If left unset, EndTime is DateTime.MinValue, so Duration comes out as a large negative
        /// span.
        /// </summary>
        public DateTime EndTime { get; init; }
        /// <summary>
        /// Recomputed on each read: a start of 10:00:00 and an end of 10:00:02.5 give 2.5 seconds.
        /// </summary>
        public TimeSpan Duration => EndTime - StartTime;
        
        // Execution results
        public bool ExecutionSuccessful { get; init; }
        public object? Result { get; init; }
        public string? ExecutionError { get; init; }
        
        // Verification results  
        public bool VerificationPassed { get; init; }
        public string? VerificationDetails { get; init; }
        public double? VerificationConfidence { get; init; }
        
        // Retry information
        public string? FailureReason { get; init; }
        public string? RetryStrategy { get; init; }
        public int PlanningAttempt { get; init; }
        public int RecursionDepth { get; init; }
    }

    /// <summary>
    /// Base class for verification results
    /// </summary>
    public class VerificationResult<T>
    {
        public bool IsValid { get; set; }
        public string Reasoning { get; set; } = string.Empty;
        
        /// <summary>
        /// Defaults to full confidence, so a result built without setting it reports 1.0.
        /// </summary>
        [Range(0.0, 1.0)]
        public double ConfidenceScore { get; set; } = 1.0;
        
        /// <summary>
        /// The lists start empty rather than null, so verifiers can add to them directly.
        /// </summary>
        public List<ValidationError> Errors { get; set; } = new();
        public List<SafetyWarning> SafetyWarnings { get; set; } = new();
        
        // Enhanced verification capabilities
        public T? ValidatedData { get; set; }
        public string? ReasonForFailure { get; set; }
        /// <summary>
        /// Defaults to RetryStrategy.None, the enum's first member.
        /// </summary>
        public RetryStrategy SuggestedRetry { get; set; }
        public string? SuggestedAlternative { get; set; }
        public string? ContextForNextPlan { get; set; }
        public VerificationMetrics? Metrics { get; set; }
        public TimeSpan VerificationDuration { get; set; } = TimeSpan.Zero;
        
        // Multi-stage verification
        public DateTime VerificationTimestamp { get; set; } = DateTime.UtcNow;
        public List<string> VerifiersUsed { get; set; } = new();
        public Dictionary<string, object> Metadata { get; set; } = new();
    }

    /// <summary>
    /// Validation error with specific details
    /// </summary>
    public class ValidationError
    {
        public string ErrorCode { get; set; } = string.Empty;
        public string Message { get; set; } = string.Empty;
        public ErrorSeverity Severity { get; set; } = ErrorSeverity.Error;
        public string? Field { get; set; }
        public object? InvalidValue { get; set; }
        public string? ExpectedValue { get; set; }
    }

    /// <summary>
    /// Safety warning for semiconductor operations
    /// </summary>
    public class SafetyWarning
    {
        public string WarningType { get; set; } = string.Empty;
        public string Message { get; set; } = string.Empty;
        public SyleRen.Core.Enums.RiskLevel RiskLevel { get; set; } = SyleRen.Core.Enums.RiskLevel.Medium;
        public List<string> MitigationSteps { get; set; } = new();
        public string? RegulatoryReference { get; set; }
    }

    /// <summary>
    /// Verification metrics for quality assessment
    /// </summary>
    public class VerificationMetrics
    {
        /// <summary>
        /// Each score defaults to 1.0, so a new metrics object has an OverallScore of 1.0.
        /// </summary>
        [Range(0.0, 1.0)]
        public double Relevance { get; set; } = 1.0;
        
        [Range(0.0, 1.0)]
        public double Coherence { get; set; } = 1.0;
        
        [Range(0.0, 1.0)]
        public double Completeness { get; set; } = 1.0;
        
        [Range(0.0, 1.0)]
        public double Accuracy { get; set; } = 1.0;
        
        [Range(0.0, 1.0)]
        public double Safety { get; set; } = 1.0;
        
        /// <summary>
        /// Unweighted mean of the five scores: 1.0, 0.8, 0.6, 1.0 and 0.6 sum to 4.0, giving 0.8.
        /// </summary>
        [Range(0.0, 1.0)]
        public double OverallScore => (Relevance + Coherence + Completeness + Accuracy + Safety) / 5.0;
    }
}

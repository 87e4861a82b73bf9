using Microsoft.Extensions.Logging;
using SyleRen.Core.Enums;

namespace SyleRen.Core.Agents.PEV
{
    /// <summary>
    /// Core interfaces for the PEV (Planner-Executor-Verifier) agentic architecture
    /// </summary>
    
    /// <summary>
    /// Main interface for PEV agents supporting semiconductor manufacturing operations
    /// </summary>
    public interface IPEVAgent<TInput, TOutput>
    {
        /// <summary>
        /// Generates a structured action plan from input and current state
        /// </summary>
        Task<PlanningResult> PlanAsync(TInput input, PEVState<TInput, TOutput> currentState, PlanningContext context, CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Executes a single step from the plan with tool integration
        /// </summary>
        Task<StepExecutionResult<TOutput>> ExecuteStepAsync(PEVStep step, PEVState<TInput, TOutput> currentState, ExecutionContext context, CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Verifies step execution results with domain-specific validation
        /// </summary>
        Task<VerificationResult<TOutput>> VerifyStepAsync(StepExecutionResult<TOutput> stepResult, PEVStep originalStep, VerificationContext context, CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Complete PEV cycle processing for semiconductor operations
        /// </summary>
        Task<PEVResult<TOutput>> ProcessAsync(TInput input, PEVConfiguration? config = null, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// PEV workflow status for tracking complex operations
    /// </summary>
    public enum PEVWorkflowStatus
    {
        /// <summary>
        /// Planning is 0, so a default-initialized status reads as Planning.
        /// </summary>
        Planning,
        Executing,
        Verifying,
        Completed,
        Failed,
        Escalated,
        Cancelled
    }

    /// <summary>
    /// Retry strategies for failed operations
    /// </summary>
    public enum RetryStrategy
    {
        /// <summary>
        /// None is 0, which matches the default of VerificationResult.SuggestedRetry when a
        /// verifier suggests nothing.
        /// </summary>
        None,
        ImmediateRetry,
        ExponentialBackoff,
        Replan,
        Decompose,
        FallbackTool,
        HumanEscalation,
        DegradedResponse
    }

    /// <summary>
    /// Escalation strategies for operations that need human attention
    /// </summary>
    public enum EscalationStrategy
    {
        /// <summary>
        /// None is 0 and so is the default when no escalation is chosen.
        /// </summary>
        None,
        ShiftHandoff,
        ImmediateEscalation,
        MaintenanceTicket,
        SeniorEngineer
    }

    /// <summary>
    /// Error severity for validation and operations
    /// </summary>
    public enum ErrorSeverity
    {
        /// <summary>
        /// Values rise with severity, from Info 0 to Critical 3, so a comparison such as &gt;=
        /// Error selects Error and Critical. Keep this order when adding members.
        /// </summary>
        Info,
        Warning,
        Error,
        Critical
    }
}

namespace SyleRen.Core.Agents.PEV;

/// <summary>
/// Result of a Planner-Executor-Verifier workflow
/// </summary>

public class PEVResult<T>
{
    /// <summary>
    /// Neither Ok nor Fail sets the counters or TotalDuration. They stay at 0 and TimeSpan.Zero
    /// unless the caller fills them.
    /// </summary>
    public bool Success { get; set; }
    /// <summary>
    /// The default! only silences the compiler. After Fail, Output is default(T), which is null for
    /// reference types and 0 for numbers.
    /// </summary>
    public T Output { get; set; } = default!;
    public PEVState<object, T>? FinalState { get; set; }
    public string? Error { get; set; }
    public TimeSpan TotalDuration { get; set; }
    public int TotalStepsAttempted { get; set; }
    public int TotalPlanningAttempts { get; set; }
    public int TotalVerificationFailures { get; set; }
    public bool WasEscalated { get; set; }

    /// <summary>
    /// Error stays null on success, so test Success rather than Error.
    /// </summary>
    public static PEVResult<T> Ok(T output, PEVState<object, T>? finalState = null)
    {
        return new PEVResult<T>
        {
            Success = true,
            Output = output,
            FinalState = finalState
        };
    }

    /// <summary>
    /// This factory leaves Output at default. Read FinalState to see how far the workflow got.
    /// </summary>
    public static PEVResult<T> Fail(string error, PEVState<object, T>? finalState = null)
    {
        return new PEVResult<T>
        {
            Success = false,
            Error = error,
            FinalState = finalState
        };
    }
}

/// <summary>
/// Context for planning phase
/// </summary>
public class PlanningContext
{
    /// <summary>
    /// Maximum number of steps allowed in plan
    /// </summary>
    public int MaxSteps { get; set; } = 5;

    /// <summary>
    /// Current recursion depth (0 = top-level plan)
    /// </summary>
    public int CurrentDepth { get; set; }

    /// <summary>
    /// Previous failure reasons (for replanning)
    /// </summary>
    public List<string> PreviousFailures { get; set; } = new();

    /// <summary>
    /// Parent plan ID (for escalation context)
    /// </summary>
    public string? ParentPlanId { get; set; }

    /// <summary>
    /// Additional context
    /// </summary>
    public Dictionary<string, object> Context { get; set; } = new();
}

/// <summary>
/// Context for execution phase
/// </summary>
public class ExecutionContext
{
    /// <summary>
    /// Plan ID being executed
    /// </summary>
    public string PlanId { get; set; } = string.Empty;

    /// <summary>
    /// Current step number (1-based)
    /// </summary>
    public int CurrentStep { get; set; }

    /// <summary>
    /// Total steps in plan
    /// </summary>
    public int TotalSteps { get; set; }

    /// <summary>
    /// Retry attempt number (0 = first attempt)
    /// </summary>
    public int RetryAttempt { get; set; }

    /// <summary>
    /// Execution timeout
    /// </summary>
    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Additional context
    /// </summary>
    public Dictionary<string, object> Context { get; set; } = new();
}

/// <summary>
/// Context for verification phase
/// </summary>
public class VerificationContext
{
    /// <summary>
    /// Step being verified
    /// </summary>
    public int StepNumber { get; set; }

    /// <summary>
    /// Total steps in plan
    /// </summary>
    public int TotalSteps { get; set; }

    /// <summary>
    /// Is this a safety-critical operation?
    /// </summary>
    public bool IsSafetyCritical { get; set; }

    /// <summary>
    /// Minimum confidence score required
    /// </summary>
    public double MinConfidenceThreshold { get; set; } = 0.7;

    /// <summary>
    /// Minimum safety score required
    /// </summary>
    public double MinSafetyScore { get; set; } = 0.8;

    /// <summary>
    /// Additional context
    /// </summary>
    public Dictionary<string, object> Context { get; set; } = new();
}

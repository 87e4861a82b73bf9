using System.ComponentModel.DataAnnotations;

namespace SyleRen.Core.Agents.PEV;

/// <summary>
/// Configuration options for PEV (Planner-Executor-Verifier) system
/// </summary>
public class PEVConfiguration
{
    /// <summary>
    /// Enable verbose logging of PEV phases
    /// </summary>
    public bool VerboseLogging { get; set; } = false;

    /// <summary>
    /// Enable parallel execution for independent steps
    /// </summary>
    public bool EnableParallelExecution { get; set; } = false;

    /// <summary>
    /// Validate configuration values
    /// </summary>
    public void Validate()
    {
        // Validate checks only the lower bounds of the counts. The [Range] upper limits below
        // apply only where DataAnnotations validation runs, so MaxRetries = 50 passes this method.
        if (MaxRetries < 0)
            throw new ArgumentOutOfRangeException(nameof(MaxRetries), "Must be >= 0");

        if (MaxReplans < 0)
            throw new ArgumentOutOfRangeException(nameof(MaxReplans), "Must be >= 0");

        // Recursion depth and steps per plan must allow at least one level and one step. Zero in
        // either would leave no plan that could run.
        if (MaxRecursionDepth < 1)
            throw new ArgumentOutOfRangeException(nameof(MaxRecursionDepth), "Must be >= 1");

        if (MaxStepsPerPlan < 1)
            throw new ArgumentOutOfRangeException(nameof(MaxStepsPerPlan), "Must be >= 1");

        // TimeSpan.Zero is rejected along with negatives, since it would leave no time for any
        // workflow.
        if (MaxTotalDuration <= TimeSpan.Zero)
            throw new ArgumentOutOfRangeException(nameof(MaxTotalDuration), "Must be positive");

        // Scores are fractions, not percentages: 0.7 is accepted and 70 throws.
        if (MinConfidenceThreshold < 0 || MinConfidenceThreshold > 1.0)
            throw new ArgumentOutOfRangeException(nameof(MinConfidenceThreshold), "Must be 0.0-1.0");

        if (MinQualityThreshold < 0 || MinQualityThreshold > 1.0)
            throw new ArgumentOutOfRangeException(nameof(MinQualityThreshold), "Must be 0.0-1.0");

        if (MinSafetyScore < 0 || MinSafetyScore > 1.0)
            throw new ArgumentOutOfRangeException(nameof(MinSafetyScore), "Must be 0.0-1.0");

        // Below 1.0 each retry delay would shrink instead of grow. With the defaults (1s initial,
        // x2) delays run 1s, 2s, 4s, 8s, 16s, and MaxRetryDelay (30s) is documented as the cap.
        if (BackoffMultiplier < 1.0)
            throw new ArgumentOutOfRangeException(nameof(BackoffMultiplier), "Must be >= 1.0");
    }

    /// <summary>
    /// Create configuration for high-safety scenarios
    /// </summary>
    public static PEVConfiguration SafetyCritical()
    {
        // Presets do not call Validate. Properties not listed keep their defaults, so
        // MaxTotalDuration stays at 5 minutes here.
        return new PEVConfiguration
        {
            MaxRetries = 5,
            MaxReplans = 3,
            MinConfidenceThreshold = 0.9,
            MinQualityThreshold = 0.8,
            MinSafetyScore = 0.95,
            AllowDegradedResponses = false,
            EnableEscalation = true,
            DefaultEscalationStrategy = EscalationStrategy.ImmediateEscalation,
            EnableStatePersistence = true,
            PersistAllSteps = true
        };
    }

    /// <summary>
    /// Create configuration for informational queries
    /// </summary>
    public static PEVConfiguration Informational()
    {
        // MaxTotalDuration is the only limit shortened here, to 2 minutes. The lower thresholds
        // accept weaker results in exchange.
        return new PEVConfiguration
        {
            MaxRetries = 2,
            MaxReplans = 1,
            MinConfidenceThreshold = 0.5,
            MinQualityThreshold = 0.4,
            MinSafetyScore = 0.6,
            AllowDegradedResponses = true,
            MaxTotalDuration = TimeSpan.FromMinutes(2),
            EnableStatePersistence = false,
            PersistAllSteps = false
        };
    }

    /// <summary>
    /// Create configuration for development/debugging
    /// </summary>
    public static PEVConfiguration Development()
    {
        // Only logging, telemetry, duration and persistence flags change. Retries, replans and all
        // thresholds stay at their defaults.
        return new PEVConfiguration
        {
            VerboseLogging = true,
            EnableTelemetry = true,
            MaxTotalDuration = TimeSpan.FromMinutes(10),
            EnableStatePersistence = true,
            PersistAllSteps = true,
            AllowDegradedResponses = true
        };
    }

    // === LIMITS ===

    /// <summary>
    /// Maximum retry attempts per step
    /// </summary>
    [Range(0, 10)]
    public int MaxRetries { get; set; } = 3;

    /// <summary>
    /// Maximum replanning attempts per workflow
    /// </summary>
    [Range(0, 5)]
    public int MaxReplans { get; set; } = 2;

    /// <summary>
    /// Maximum recursion depth (hierarchical planning)
    /// </summary>
    [Range(1, 5)]
    public int MaxRecursionDepth { get; set; } = 3;

    /// <summary>
    /// Maximum steps allowed in a single plan
    /// </summary>
    [Range(1, 10)]
    public int MaxStepsPerPlan { get; set; } = 5;

    /// <summary>
    /// Maximum total workflow duration
    /// </summary>
    public TimeSpan MaxTotalDuration { get; set; } = TimeSpan.FromMinutes(5);

    // === TIMEOUTS ===

    /// <summary>
    /// Default timeout for step execution
    /// </summary>
    public TimeSpan DefaultStepTimeout { get; set; } = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Timeout for planning phase
    /// </summary>
    public TimeSpan PlanningTimeout { get; set; } = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Timeout for verification phase
    /// </summary>
    public TimeSpan VerificationTimeout { get; set; } = TimeSpan.FromSeconds(15);

    // === QUALITY THRESHOLDS ===

    /// <summary>
    /// Minimum confidence score to accept plan
    /// </summary>
    [Range(0.0, 1.0)]
    public double MinConfidenceThreshold { get; set; } = 0.7;

    /// <summary>
    /// Minimum quality score for deliverables
    /// </summary>
    [Range(0.0, 1.0)]
    public double MinQualityThreshold { get; set; } = 0.6;

    /// <summary>
    /// Minimum safety score (0.0-1.0, higher = safer)
    /// </summary>
    [Range(0.0, 1.0)]
    public double MinSafetyScore { get; set; } = 0.8;

    // === RETRY STRATEGY ===

    /// <summary>
    /// Initial delay for exponential backoff
    /// </summary>
    public TimeSpan InitialRetryDelay { get; set; } = TimeSpan.FromSeconds(1);

    /// <summary>
    /// Backoff multiplier (delay *= multiplier after each retry)
    /// </summary>
    [Range(1.0, 5.0)]
    public double BackoffMultiplier { get; set; } = 2.0;

    /// <summary>
    /// Maximum delay between retries
    /// </summary>
    public TimeSpan MaxRetryDelay { get; set; } = TimeSpan.FromSeconds(30);

    // === ESCALATION ===

    /// <summary>
    /// Enable escalation to human oversight
    /// </summary>
    public bool EnableEscalation { get; set; } = true;

    /// <summary>
    /// Default escalation strategy
    /// </summary>
    public EscalationStrategy DefaultEscalationStrategy { get; set; } = EscalationStrategy.ShiftHandoff;

    /// <summary>
    /// Allow degraded responses on failure (vs. hard failure)
    /// </summary>
    public bool AllowDegradedResponses { get; set; } = true;

    // === PERSISTENCE ===

    /// <summary>
    /// Enable state persistence
    /// </summary>
    public bool EnableStatePersistence { get; set; } = true;

    /// <summary>
    /// Persist all intermediate steps (vs. only final result)
    /// </summary>
    public bool PersistAllSteps { get; set; } = true;

    /// <summary>
    /// How long execution history is retained
    /// </summary>
    public TimeSpan StateRetentionPeriod { get; set; } = TimeSpan.FromDays(90);

    // === OPTIMIZATION ===

    /// <summary>
    /// Cache successful execution results
    /// </summary>
    public bool EnableResultCaching { get; set; } = true;

    /// <summary>
    /// Cache duration for execution results
    /// </summary>
    public TimeSpan CacheDuration { get; set; } = TimeSpan.FromHours(1);

    /// <summary>
    /// Enable telemetry collection
    /// </summary>
    public bool EnableTelemetry { get; set; } = true;
}

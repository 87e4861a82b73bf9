using Microsoft.Extensions.Logging;

namespace SyleRen.Core.Agents.PEV;

/// <summary>
/// Base class for PEV verifiers with common verification patterns
/// Provides structured validation, error accumulation, and logging
/// </summary>
public abstract class PEVVerifierBase<T> : IPEVVerifier<T>
{
    /// <summary>
    /// Get the verifier's name for logging and telemetry
    /// </summary>
    public abstract string VerifierName { get; }

    /// <summary>
    /// Get the verifier's description
    /// </summary>
    public abstract string Description { get; }

    /// <summary>
    /// Whether this verifier is required (fails if verification fails)
    /// </summary>
    public virtual bool IsRequired => true;

    /// <summary>
    /// Logger instance
    /// </summary>
    protected ILogger? Logger { get; }

    /// <summary>
    /// Constructor for base verifier
    /// </summary>
    protected PEVVerifierBase(ILogger? logger = null)
    {
        // Logger may be null, in which case LogVerification does nothing.
        Logger = logger;
    }

    /// <summary>
    /// Verify step execution result with structured validation
    /// </summary>
    public abstract Task<VerificationResult<T>> VerifyAsync(
        StepExecutionResult<T> executionResult,
        PEVStep originalStep,
        VerificationContext context,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Check if this verifier applies to a given action
    /// </summary>
    public abstract bool AppliesTo(PEVStep step);

    /// <summary>
    /// Create a passing verification result
    /// </summary>
    protected VerificationResult<T> Pass(
        T data,
        string reasoning,
        double confidence = 1.0)
    {
        // VerifiersUsed holds only this verifier's name; CompositeVerifier builds its own list.
        return new VerificationResult<T>
        {
            IsValid = true,
            ValidatedData = data,
            Reasoning = reasoning,
            ConfidenceScore = confidence,
            VerificationTimestamp = DateTime.UtcNow,
            VerifiersUsed = new List<string> { VerifierName }
        };
    }

    /// <summary>
    /// Create a failing verification result
    /// </summary>
    protected VerificationResult<T> Fail(
        string reasoning,
        RetryStrategy suggestedRetry,
        params ValidationError[] errors)
    {
        // ValidatedData and ConfidenceScore are not set. ReasonForFailure repeats reasoning
        // because LogVerification and CompositeVerifier read that field on failure.
        return new VerificationResult<T>
        {
            IsValid = false,
            Reasoning = reasoning,
            ReasonForFailure = reasoning,
            SuggestedRetry = suggestedRetry,
            Errors = errors.ToList(),
            VerificationTimestamp = DateTime.UtcNow,
            VerifiersUsed = new List<string> { VerifierName }
        };
    }

    /// <summary>
    /// Create a passing result with warnings
    /// </summary>
    protected VerificationResult<T> PassWithWarnings(
        T data,
        string reasoning,
        double confidence,
        params SafetyWarning[] warnings)
    {
        return new VerificationResult<T>
        {
            IsValid = true,
            ValidatedData = data,
            Reasoning = reasoning,
            ConfidenceScore = confidence,
            SafetyWarnings = warnings.ToList(),
            VerificationTimestamp = DateTime.UtcNow,
            VerifiersUsed = new List<string> { VerifierName }
        };
    }

    /// <summary>
    /// Log verification result
    /// </summary>
    protected void LogVerification(VerificationResult<T> result)
    {
        if (Logger == null)
            return;

        if (result.IsValid)
        {
            // P0 shows the score as a whole percentage: 0.856 becomes 86%, with spacing depending
            // on culture.
            Logger.LogInformation(
                "{VerifierName} passed: {Reasoning} (Confidence: {Confidence:P0})",
                VerifierName,
                result.Reasoning,
                result.ConfidenceScore);
        }
        else
        {
            Logger.LogWarning(
                "{VerifierName} failed: {Reasoning}. Suggested retry: {RetryStrategy}",
                VerifierName,
                result.ReasonForFailure,
                result.SuggestedRetry);
        }
    }
}

/// <summary>
/// Simple PEV verifier that always passes (for testing)
/// </summary>
public class PassThroughVerifier<T> : PEVVerifierBase<T>
{
    public override string VerifierName => "PassThroughVerifier";
    public override string Description => "Always passes verification (testing only)";
    /// <summary>
    /// Not required, so inside a CompositeVerifier it could never end the chain. It always passes
    /// with confidence 1.0, which leaves the minimum unchanged.
    /// </summary>
    public override bool IsRequired => false;

    public PassThroughVerifier(ILogger? logger = null) : base(logger) { }

    public override bool AppliesTo(PEVStep step) => true;

    public override Task<VerificationResult<T>> VerifyAsync(
        StepExecutionResult<T> executionResult,
        PEVStep originalStep,
        VerificationContext context,
        CancellationToken cancellationToken = default)
    {
        return Task.FromResult(Pass(executionResult.Data, "PassThroughVerifier always passes"));
    }
}

/// <summary>
/// Verifier that checks if step execution succeeded
/// </summary>
public class ExecutionSuccessVerifier<T> : PEVVerifierBase<T>
{
    public override string VerifierName => "ExecutionSuccessVerifier";
    public override string Description => "Checks if step execution completed successfully";
    public override bool IsRequired => true;

    public ExecutionSuccessVerifier(ILogger? logger = null) : base(logger) { }

    public override bool AppliesTo(PEVStep step) => true;

    public override Task<VerificationResult<T>> VerifyAsync(
        StepExecutionResult<T> executionResult,
        PEVStep originalStep,
        VerificationContext context,
        CancellationToken cancellationToken = default)
    {
        // This is checked before data, so a failed execution that also has null data is reported
        // as EXECUTION_FAILED, not NO_DATA_RETURNED.
        if (!executionResult.ExecutionCompleted)
        {
            var retryStrategy = DetermineRetryStrategy(executionResult);
            var failResult = Fail(
                $"Execution failed: {executionResult.Error}",
                retryStrategy,
                new ValidationError
                {
                    ErrorCode = "EXECUTION_FAILED",
                    Message = executionResult.Error ?? "Unknown execution error",
                    Severity = ErrorSeverity.Error
                });

            LogVerification(failResult);
            return Task.FromResult(failResult);
        }

        // Check if data is null
        if (executionResult.Data == null)
        {
            // For a non-nullable value type T this null check is never true, so 0 or a default
            // struct passes. Null data asks for Replan rather than a retry.
            var nullResult = Fail(
                "Execution completed but returned no data",
                RetryStrategy.Replan,
                new ValidationError
                {
                    ErrorCode = "NO_DATA_RETURNED",
                    Message = "Step completed but produced no output",
                    Severity = ErrorSeverity.Error
                });

            LogVerification(nullResult);
            return Task.FromResult(nullResult);
        }

        var successResult = Pass(executionResult.Data, "Execution completed successfully");
        LogVerification(successResult);
        return Task.FromResult(successResult);
    }

    private RetryStrategy DetermineRetryStrategy(StepExecutionResult<T> executionResult)
    {
        // Matching is a substring search on the lower-cased message. A null error becomes "" and
        // falls through to Replan.
        var error = executionResult.Error?.ToLower() ?? "";

        // Network/timeout errors -> immediate retry
        if (error.Contains("timeout") || error.Contains("network") || error.Contains("connection"))
        {
            // Rule order settles overlaps: "network unavailable" matches here before the
            // unavailable rule, and "disconnection" matches "connection".
            return RetryStrategy.ImmediateRetry;
        }

        // Rate limit errors -> exponential backoff
        if (error.Contains("rate limit") || error.Contains("too many requests"))
        {
            // A message such as "HTTP 429 Too Many Requests" lands here, unless an earlier rule
            // matched first.
            return RetryStrategy.ExponentialBackoff;
        }

        // Service unavailable -> fallback
        if (error.Contains("unavailable") || error.Contains("offline"))
        {
            return RetryStrategy.FallbackTool;
        }

        // Default: replan
        return RetryStrategy.Replan;
    }
}

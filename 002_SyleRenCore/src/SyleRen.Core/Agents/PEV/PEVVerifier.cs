/*
 * Combines several verifiers into one. VerifyAsync awaits each child that applies to the step, in
 * array order, and stops at the first invalid result from a required child. Invalid results from
 * optional children add their errors and the loop continues, still counting their warnings and
 * confidence. The combined result is valid, carries the execution data unchanged and reports the
 * lowest child confidence. Because the composite itself is required, a nested composite that fails
 * also stops its parent.
 */
namespace SyleRen.Core.Agents.PEV;

/// <summary>
/// Composite verifier that runs multiple verifiers in sequence
/// </summary>
public class CompositeVerifier<T> : IPEVVerifier<T>
{
    private readonly IPEVVerifier<T>[] _verifiers;

    public string VerifierName => "CompositeVerifier";
    public string Description => "Runs multiple verifiers in sequence";
    public bool IsRequired => true;

    public CompositeVerifier(params IPEVVerifier<T>[] verifiers)
    {
        // params gives an empty array when called with no arguments, so this check only catches an
        // explicit null array. An empty array makes AppliesTo false and makes VerifyAsync return a
        // valid result with confidence 1.0.
        _verifiers = verifiers ?? throw new ArgumentNullException(nameof(verifiers));
    }

    public bool AppliesTo(PEVStep step)
    {
        return _verifiers.Any(v => v.AppliesTo(step));
    }

    public async Task<VerificationResult<T>> VerifyAsync(
        StepExecutionResult<T> executionResult,
        PEVStep originalStep,
        VerificationContext context,
        CancellationToken cancellationToken = default)
    {
        var startTime = DateTime.UtcNow;
        var allErrors = new List<ValidationError>();
        var allWarnings = new List<SafetyWarning>();
        var verifiersUsed = new List<string>();

        // Starts at 1.0 and can only drop: applicable verifiers scoring 0.9 and 0.6 give 0.6, and
        // if no verifier applies the value stays at 1.0.
        double minConfidence = 1.0;

        foreach (var verifier in _verifiers.Where(v => v.AppliesTo(originalStep)))
        {
            var result = await verifier.VerifyAsync(
                executionResult,
                originalStep,
                context,
                cancellationToken);

            verifiersUsed.Add(verifier.VerifierName);

            // If required verifier fails, fail immediately
            if (!result.IsValid)
            {
                // A required failure returns at once with that verifier's data, errors and
                // warnings. It discards everything collected from earlier verifiers except their
                // names in VerifiersUsed.
                if (verifier.IsRequired)
                {
                    return new VerificationResult<T>
                    {
                        IsValid = false,
                        ValidatedData = result.ValidatedData,
                        Reasoning = $"{verifier.VerifierName} failed: {result.Reasoning}",
                        ConfidenceScore = result.ConfidenceScore,
                        Errors = result.Errors,
                        SafetyWarnings = result.SafetyWarnings,
                        ReasonForFailure = result.ReasonForFailure,
                        SuggestedRetry = result.SuggestedRetry,
                        VerificationTimestamp = DateTime.UtcNow,
                        VerificationDuration = DateTime.UtcNow - startTime,
                        VerifiersUsed = verifiersUsed
                    };
                }

                // Optional verifier failed, collect errors but continue
                allErrors.AddRange(result.Errors);
            }

            // Collect all warnings
            allWarnings.AddRange(result.SafetyWarnings);

            // Track minimum confidence
            minConfidence = Math.Min(minConfidence, result.ConfidenceScore);
        }

        // All verifiers passed
        return new VerificationResult<T>
        {
            IsValid = true,
            ValidatedData = executionResult.Data,
            Reasoning = "All verifiers passed",
            ConfidenceScore = minConfidence,
            Errors = allErrors,
            SafetyWarnings = allWarnings,
            VerificationTimestamp = DateTime.UtcNow,
            VerificationDuration = DateTime.UtcNow - startTime,
            VerifiersUsed = verifiersUsed
        };
    }
}

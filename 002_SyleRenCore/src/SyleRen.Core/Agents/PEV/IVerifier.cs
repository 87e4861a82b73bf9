namespace SyleRen.Core.Agents.PEV;

/// <summary>
/// Verifier validates execution results and applies corrections if needed
/// </summary>
public interface IVerifier
{
    /// <summary>
    /// Verify the step result using the verification method and confidence.
    /// </summary>
    Task<VerificationResult<object>> VerifyAsync(StepExecutionResult<object> result, string verificationMethod, double confidence, CancellationToken cancellationToken);
}

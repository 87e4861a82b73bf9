namespace SyleRen.Core.Agents.PEV
{
    /// <summary>
    /// Enhanced verifier interface for domain-specific semiconductor operations
    /// </summary>
    public interface IPEVVerifier<T>
    {
        /// <summary>
        /// Name of this verifier for identification
        /// </summary>
        string VerifierName { get; }
        
        /// <summary>
        /// Description of what this verifier checks
        /// </summary>
        string Description { get; }
        
        /// <summary>
        /// Whether this verifier is required for all operations
        /// </summary>
        bool IsRequired { get; }
        
        /// <summary>
        /// Verifies step execution with comprehensive validation
        /// </summary>
        Task<VerificationResult<T>> VerifyAsync(StepExecutionResult<T> executionResult, PEVStep originalStep, VerificationContext context, CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Determines if this verifier applies to the given step type
        /// </summary>
        bool AppliesTo(PEVStep step);
    }
}

using SyleRen.Core.Models;

namespace SyleRen.Core.Agents.PEV;

/// <summary>
/// One step of a plan: what to do, with which tool, and how to check it.
/// </summary>
public class PEVStep
{
    public int Number { get; set; }
    public string ToolToUse { get; set; } = string.Empty;
    public string NaturalLanguage { get; set; } = string.Empty;
    public string VerificationMethod { get; set; } = string.Empty;
}

/// <summary>
/// State carried through a PEV workflow (named by IPEVAgent and PEVResult).
/// </summary>
public class PEVState<TInput, TOutput> { }

/// <summary>
/// A tool the engineer may call for a step.
/// </summary>
public class ToolInfo
{
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public Dictionary<string, ToolParameter> Parameters { get; set; } = new();
}

/// <summary>
/// One parameter of a <see cref="ToolInfo"/>.
/// </summary>
public class ToolParameter
{
    public string Type { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public bool Required { get; set; }
}

/// <summary>
/// The prompt settings a PEV cycle runs with.
/// </summary>
public class OptimizedPrompt
{
    public double Confidence { get; set; } = 1.0;
    public int MaxAttempts { get; set; } = 3;
}

/// <summary>
/// An output a step produced (file, report, plot).
/// </summary>
public class Artifact { }

/// <summary>
/// Engineer that carries out one plan step with a tool.
/// </summary>
public interface IEngineer
{
    Task<StepExecutionResult<object>> ExecuteStepAsync(string naturalLanguage, ToolInfo tool, AgentContext request, OptimizedPrompt prompt, CancellationToken cancellationToken);
}

/// <summary>
/// Agent that corrects a failed step (handed to <see cref="PEVEngine"/>).
/// </summary>
public interface ICorrectionAgent { }

/// <summary>
/// Optimizer of the prompts a PEV cycle runs with (handed to <see cref="PEVEngine"/>).
/// </summary>
public interface IPromptOptimizer { }

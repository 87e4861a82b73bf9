/*
 * Runs one request through plan, execute and verify. The planner turns the request into ordered
 * steps; each attempt then executes the steps in order with the tool each step names, and the
 * verifier checks each result, ending the attempt at the first failure. A fully verified attempt
 * returns a success response with artifacts and a summary. Otherwise the whole plan runs again
 * from its first step until prompt.MaxAttempts attempts are used. Tools come from a fixed,
 * case-insensitive registry built once per engine, and per-step timings and verification results
 * accumulate in response.Diagnostics.Metrics.
 */
using SyleRen.Core.Models;
using Microsoft.Extensions.Logging;

namespace SyleRen.Core.Agents.PEV;

/// <summary>
/// PEV Engine - Agent execution loop (Plan → Execute → Verify)
///
/// This is the base execution coordinator for all agents.
/// </summary>
public class PEVEngine
{
    private readonly IPlanner _planner;
    private readonly IEngineer _engineer;
    private readonly IVerifier _verifier;
    private readonly ICorrectionAgent _correctionAgent;
    private readonly IPromptOptimizer _promptOptimizer;
    private readonly ILogger _logger;
    /// <summary>
    /// Built once in the constructor and only read afterwards. The same step tool names are looked
    /// up here again on every attempt.
    /// </summary>
    private readonly Dictionary<string, ToolInfo> _toolRegistry;

    /// <summary>
    /// Create a new PEVEngine instance
    /// </summary>
    public PEVEngine(
        IPlanner planner,
        IEngineer engineer,
        IVerifier verifier,
        ICorrectionAgent correctionAgent,
        IPromptOptimizer promptOptimizer,
        ILogger logger)
    {
        _planner = planner ?? throw new ArgumentNullException(nameof(planner));
        _engineer = engineer ?? throw new ArgumentNullException(nameof(engineer));
        _verifier = verifier ?? throw new ArgumentNullException(nameof(verifier));
        _correctionAgent = correctionAgent ?? throw new ArgumentNullException(nameof(correctionAgent));
        _promptOptimizer = promptOptimizer ?? throw new ArgumentNullException(nameof(promptOptimizer));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _toolRegistry = BuildToolRegistry();
    }

    /// <summary>
    /// Execute a request through the full PEV cycle
    /// </summary>
    public async Task<AgentResponse> ExecutePEVCycleAsync(
        SyleRen.Core.Models.AgentContext request,
        OptimizedPrompt prompt,
        CancellationToken cancellationToken = default)
    {
        var startTime = DateTime.UtcNow;
        // A null ContextId becomes an empty string. Every path returns this object, so RequestId
        // is never null on a returned response.
        var response = new AgentResponse { RequestId = request.ContextId ?? string.Empty };

        try
        {
            _logger.LogInformation("🚀 Starting PEV cycle for operation {Operation}, confidence {Confidence}",
                request.Request.Operation, prompt.Confidence);

            // PHASE 1: PLAN
            var planResult = await _planner.CreatePlanAsync(request.Request, prompt.Confidence, cancellationToken);

            // A planning failure returns before any attempt, with no AgentResponseData or
            // metadata. Errors receives the planner's message, or a default text when that message
            // is null.
            if (!planResult.Success)
            {
                _logger.LogWarning("Planning failed: {Error}", planResult.Error);
                response.Success = false;
                response.Errors.Add(planResult.Error ?? "Planning failed");
                return response;
            }

            // For example, a three-step plan records plan_steps as 3. The rationale text is stored
            // in the same metrics dictionary next to the numeric values.
            response.Diagnostics.Metrics["plan_steps"] = planResult.Steps.Length;
            response.Diagnostics.Metrics["plan_rationale"] = planResult.PlanRationale;

            // PHASE 2 & 3: EXECUTE + VERIFY (with retry loop)
            int attempt = 0;
            // A MaxAttempts of zero or less skips the loop entirely and falls through to the
            // failure response without executing any step.
            while (attempt < prompt.MaxAttempts)
            {
                attempt++;
                _logger.LogInformation("🔄 PEV Attempt {Attempt}/{MaxAttempts}", attempt, prompt.MaxAttempts);

                // Execute all steps in the plan
                var executionResults = new Dictionary<string, StepExecutionResult<object>?>();
                // Results and the pass flag are reset for each attempt, so artifacts and the
                // summary come only from the attempt that succeeded.
                bool allStepsPassed = true;

                foreach (var step in planResult.Steps)
                {
                    // Resolve tool — the name must exist in the registry.
                    if (!_toolRegistry.TryGetValue(step.ToolToUse, out var tool))
                    {
                        // The lookup ignores case; for example, Web_Search finds web_search. An
                        // unknown tool ends the whole cycle at once: no further attempts run,
                        // steps already executed in this attempt are not undone, and no metadata
                        // is attached.
                        _logger.LogError("Tool '{Tool}' not found for step {StepNum}",
                            step.ToolToUse, step.Number);
                        response.Success = false;
                        response.Errors.Add($"Tool '{step.ToolToUse}' not found in registry");
                        return response;
                    }

                    _logger.LogInformation("▶️ Executing step {StepNum} with tool {Tool}",
                        step.Number, step.ToolToUse);

                    // Execute
                    var stepResult = await _engineer.ExecuteStepAsync(
                        step.NaturalLanguage,
                        tool,
                        request,
                        prompt,
                        cancellationToken);

                    // Keys are per step number, so a retried step overwrites its earlier duration.
                    // With two attempts, step_2_duration holds the second attempt's time; a step
                    // never reached in the later attempt keeps its value from the earlier one.
                    response.Diagnostics.Metrics[$"step_{step.Number}_duration"] = stepResult.Duration.TotalMilliseconds;

                    // VERIFY
                    var verification = await _verifier.VerifyAsync(
                        stepResult,
                        step.VerificationMethod,
                        prompt.Confidence,
                        cancellationToken);

                    // Stores the whole verification result object, not just its IsValid flag.
                    response.Diagnostics.Metrics[$"step_{step.Number}_verification"] = verification;

                    // A step fails if the engineer did not complete it or the verifier rejected
                    // it. The warning logs stepResult.Error, which is null for a result built by
                    // StepExecutionResult.Ok that only the verifier rejected.
                    if (!stepResult.ExecutionCompleted || !verification.IsValid)
                    {
                        _logger.LogWarning("⚠️ Verification failed for step {StepNum}: {Error}",
                            step.Number, stepResult.Error);
                        allStepsPassed = false;
                        break;
                    }

                    // Only passed steps are stored, keyed by step number as text. Two steps with
                    // the same number keep only the later result.
                    executionResults[step.Number.ToString()] = stepResult;
                }

                // If all steps passed, return success
                if (allStepsPassed)
                {
                    _logger.LogInformation("✅ All steps completed and verified successfully");

                    // Success is set only here, after every step in this attempt both completed
                    // and verified.
                    response.Success = true;
                    response.Data = new AgentResponseData
                    {
                        Type = "operation_result",
                        Content = "Execution completed successfully",
                        Artifacts = ExtractArtifacts(executionResults),
                        Summary = CreateResultSummary(executionResults)
                    };

                    response.Metadata = new AgentMetadata
                    {
                        AgentId = "layerOrchestrator",
                        AgentVersion = "1.0.0",
                        Timestamp = DateTime.UtcNow,
                        ProcessingTime = DateTime.UtcNow - startTime
                    };

                    return response;
                }

                // VERIFICATION FAILED: Retry
                if (attempt < prompt.MaxAttempts)
                {
                    _logger.LogWarning("🔄 Verification failed, attempting correction...");

                    // Continue to next attempt
                    continue;
                }

                // Max attempts reached, fail gracefully
                _logger.LogError("❌ Max attempts reached. Failing gracefully.");
                // Reached only on the final attempt, so it ends the loop exactly where the while
                // condition would.
                break;
            }

            // If we get here, all attempts failed
            _logger.LogError("❌ PEV cycle failed after {Attempts} attempts", prompt.MaxAttempts);

            // Exhausted attempts leave Errors empty and report the failure through Data with Type
            // error. The catch below instead appends the exception message to Errors and sets
            // neither Data nor metadata.
            response.Success = false;
            response.Data = new AgentResponseData
            {
                Type = "error",
                Content = "Failed to complete operation after multiple attempts"
            };

            response.Metadata = new AgentMetadata
            {
                AgentId = "layerOrchestrator",
                AgentVersion = "1.0.0",
                Timestamp = DateTime.UtcNow,
                ProcessingTime = DateTime.UtcNow - startTime
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "❌ PEV cycle error: {Message}", ex.Message);

            response.Success = false;
            response.Errors.Add(ex.Message);
        }

        return response;
    }

    #region Helper Methods

    /// <summary>
    /// Extract artifacts from execution results
    /// </summary>
    private static List<Artifact> ExtractArtifacts(Dictionary<string, StepExecutionResult<object>?> results)
    {
        var artifacts = new List<Artifact>();

        foreach (var result in results.Values)
        {
            // Accepts a step's Data when it is a single Artifact or a sequence of them. Anything
            // else, such as plain text output, contributes nothing, and null results are skipped.
            if (result?.Data is Artifact artifact)
            {
                artifacts.Add(artifact);
            }
            else if (result?.Data is IEnumerable<Artifact> artifactList)
            {
                artifacts.AddRange(artifactList);
            }
        }

        return artifacts;
    }

    /// <summary>
    /// Create a summary of execution results
    /// </summary>
    private static string CreateResultSummary(Dictionary<string, StepExecutionResult<object>?> results)
    {
        // Only verified, completed steps are stored, so both numbers normally match; for example,
        // three passed steps give "Successfully executed 3 steps; 3 completed".
        var successCount = results.Values.Count(r => r?.ExecutionCompleted == true);
        return $"Successfully executed {results.Count} steps; {successCount} completed";
    }

    /// <summary>
    /// Build the tool registry — maps tool name to callable handler.
    /// </summary>
    private static Dictionary<string, ToolInfo> BuildToolRegistry()
    {
        // Keys match each entry's Name and are compared ignoring case. The engine itself reads
        // only the keys; the whole ToolInfo, with its description and parameter list, is passed to
        // the engineer for each step.
        return new Dictionary<string, ToolInfo>(StringComparer.OrdinalIgnoreCase)
        {
            ["python_executor"] = new()
            {
                Name = "python_executor",
                Description = "Execute arbitrary Python code in a sandboxed environment. " +
                              "Captures stdout as the execution result. " +
                              "Can perform calculations, data analysis, plotting, file I/O, and more.",
                Parameters = new()
                {
                    ["code"] = new() { Type = "string", Description = "Python source code to execute", Required = true }
                }
            },
            ["web_search"] = new()
            {
                Name = "web_search",
                Description = "Search the web for recent or factual information. " +
                              "Use when the request is about current events, prices, or anything " +
                              "outside the model's knowledge cutoff or the RAG corpus.",
                Parameters = new()
                {
                    ["query"] = new() { Type = "string", Description = "Search query string", Required = true }
                }
            },
            ["test_runner"] = new()
            {
                Name = "test_runner",
                Description = "Run a fixed sequence of shell commands in a working directory. " +
                              "Returns the combined stdout/stderr. Use for building, testing, " +
                              "or verifying file structure.",
                Parameters = new()
                {
                    ["commands"] = new() { Type = "array", Description = "List of shell commands to execute sequentially", Required = false }
                }
            },
            ["project_scaffold"] = new()
            {
                Name = "project_scaffold",
                Description = "Create a new project directory structure from a template. " +
                              "Returns the list of files created.",
                Parameters = new()
                {
                    ["template"] = new() { Type = "string", Description = "Template name", Required = true },
                    ["name"] = new() { Type = "string", Description = "Project name", Required = true },
                    ["directory"] = new() { Type = "string", Description = "Parent directory path", Required = false }
                }
            },
            ["file_create"] = new()
            {
                Name = "file_create",
                Description = "Create or overwrite a file with the provided content.",
                Parameters = new()
                {
                    ["path"] = new() { Type = "string", Description = "File path relative to project root", Required = true },
                    ["content"] = new() { Type = "string", Description = "File content to write", Required = true }
                }
            },
            ["tecplot_plot"] = new()
            {
                Name = "tecplot_plot",
                Description = "Generate a wafer-level die plot using Tecplot Chorus. " +
                              "Input: Excel/text/tab-delimited files with wafer maps.",
                Parameters = new()
                {
                    ["model"] = new() { Type = "string", Description = "Device model/product name", Required = true },
                    ["wafer_id"] = new() { Type = "string", Description = "Wafer ID", Required = true },
                    ["code_path"] = new() { Type = "string", Description = "Path to wafer map data files", Required = true },
                    ["spec_path"] = new() { Type = "string", Description = "Path to spec Excel with BIN definitions", Required = true },
                    ["output_path"] = new() { Type = "string", Description = "Output directory", Required = false }
                }
            },
            ["report_generator"] = new()
            {
                Name = "report_generator",
                Description = "Generate engineering/PSI quality reports from spec tables and data summaries. " +
                              "Uses predefined templates: lcspec, hbmspec, die_sort_report, psi_quality_summary.",
                Parameters = new()
                {
                    ["template"] = new() { Type = "string", Description = "Report template name", Required = true },
                    ["data"] = new() { Type = "object", Description = "Report context/data payload", Required = true },
                    ["output_path"] = new() { Type = "string", Description = "Output directory", Required = false }
                }
            },
            ["psi_analyzer"] = new()
            {
                Name = "psi_analyzer",
                Description = "PSI deep analysis for manufacturing quality data. " +
                              "Supports PAT/Test data correlation, environment sweeps, Tj/ss analysis, " +
                              "DynamicBIN and FW portion correlation (Error, BPAT shift, Distribution).",
                Parameters = new()
                {
                    ["analysis_type"] = new() { Type = "string", Description = "Analysis type identifier", Required = true },
                    ["model"] = new() { Type = "string", Description = "Device model/product name", Required = true },
                    ["lot_id"] = new() { Type = "string", Description = "Lot ID", Required = false },
                    ["wafer_id"] = new() { Type = "string", Description = "Wafer ID", Required = false },
                    ["input_path"] = new() { Type = "string", Description = "Path to input data/files", Required = true },
                    ["output_path"] = new() { Type = "string", Description = "Output directory", Required = false }
                }
            }
        };
    }

    #endregion
}

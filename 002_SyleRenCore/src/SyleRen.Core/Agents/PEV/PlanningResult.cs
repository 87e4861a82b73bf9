/*
 * Result types passed between the PEV planner, the step executor and PEVEngine. PlanningResult
 * carries ordered steps or an error, and StepExecutionResult<T> carries one step's output or
 * failure. Each type has Ok and Fail factories. PEVEngine reads Success, Error, Steps and
 * PlanRationale from the first, and ExecutionCompleted, Data, Error and Duration from the second.
 */
using System;
using System.Collections.Generic;

namespace SyleRen.Core.Agents.PEV;

public class PlanningResult
{
    public bool Success { get; set; }
    public string Error { get; set; }
    public PEVStep[] Steps { get; set; } = Array.Empty<PEVStep>();
    public string PlanRationale { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to 1.0. Fail leaves Steps as an empty array and sets Error, while Ok leaves Error
    /// null.
    /// </summary>
    public double Confidence { get; set; } = 1.0;
    public TimeSpan Duration { get; set; }

    public static PlanningResult Ok(PEVStep[] steps, string rationale, double confidence = 1.0)
    {
        return new PlanningResult
        {
            Success = true,
            Steps = steps,
            PlanRationale = rationale,
            Confidence = confidence
        };
    }

    public static PlanningResult Fail(string error)
    {
        return new PlanningResult
        {
            Success = false,
            Error = error
        };
    }
}

public class StepExecutionResult<T>
{
    public bool ExecutionCompleted { get; set; }
    public T Data { get; set; }
    public string Error { get; set; }
    public string ToolUsed { get; set; } = string.Empty;
    /// <summary>
    /// Neither factory sets Duration, so it stays zero unless the executor assigns it. PEVEngine
    /// records it as step_N_duration.
    /// </summary>
    public TimeSpan Duration { get; set; }
    public Exception Exception { get; set; }
    public Dictionary<string, object> Metadata { get; set; } = new();

    public static StepExecutionResult<T> Ok(T data, string toolUsed)
    {
        return new StepExecutionResult<T>
        {
            ExecutionCompleted = true,
            Data = data,
            ToolUsed = toolUsed
        };
    }

    public static StepExecutionResult<T> Fail(string error, string toolUsed, Exception ex = null)
    {
        return new StepExecutionResult<T>
        {
            ExecutionCompleted = false,
            Error = error,
            ToolUsed = toolUsed,
            Exception = ex
        };
    }
}

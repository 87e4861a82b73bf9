using SyleRen.Core.Models;

namespace SyleRen.Core.Agents.PEV;

/// <summary>
/// Planner that converts user request into an ordered list of steps
/// </summary>
public interface IPlanner
{
    /// <summary>
    /// Create a plan for the given request and confidence.
    /// </summary>
    Task<PlanningResult> CreatePlanAsync(SyleRen.Core.Models.AgentRequest request, double confidence, CancellationToken cancellationToken);
}

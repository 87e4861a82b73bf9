using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace SyleRen.Core.Scoring;

/// <summary>
/// Which method resolved the conflict (or no conflict existed).
/// </summary>
[Serializable]
public enum DisambiguationMethod
{
    /// <summary>
    /// Values are explicit and contiguous 0 to 9, so members can be reordered without renumbering;
    /// NoMatch is the default.
    /// </summary>
    NoMatch = 0,
    SingleMatch = 1,
    ClearWinner = 2,
    HighestScore = 3,
    HighConfidenceCount = 4,
    StructuralPattern = 5,
    EntityExtraction = 6,
    DomainPriority = 7,
    /// <summary>
    /// Multi-model ensemble: sub-queries assigned to specialized agents,
    /// results aggregated into unified response.
    /// </summary>
    MultiAgentAssignment = 8,
    ContextOverride = 9
}

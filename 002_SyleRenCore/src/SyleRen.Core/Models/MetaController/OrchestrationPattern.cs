using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace SyleRen.Core.Models.MetaController;

/// <summary>
/// Orchestration patterns for multi-model coordination
/// </summary>
[Serializable]
public enum OrchestrationPattern
{
    /// <summary>
    /// Simple is 0 and the default for an unset pattern.
    /// </summary>
    Simple,
    Blackboard,
    Ensemble
}

/*
 * Process priority levels with explicit values 1 to 5; no member is zero, so
 * default(ProcessPriority) names none.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace SyleRen.Core.Models.Inference;

/// <summary>
/// Process priority levels
/// </summary>
[Serializable]
public enum ProcessPriority
{
    Low = 1,
    Medium = 2,
    High = 3,
    Critical = 4,
    Emergency = 5
}

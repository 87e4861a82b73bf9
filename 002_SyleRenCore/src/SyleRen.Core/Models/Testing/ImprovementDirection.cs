using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace SyleRen.Core.Models.Testing;

/// <summary>
/// Direction of improvement for metrics
/// </summary>
[Serializable]
public enum ImprovementDirection
{
    /// <summary>
    /// Higher is 0, so an unset direction means Higher.
    /// </summary>
    Higher,
    Lower
}

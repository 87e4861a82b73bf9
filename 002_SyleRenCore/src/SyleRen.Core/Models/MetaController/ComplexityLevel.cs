using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace SyleRen.Core.Models.MetaController;

/// <summary>
/// Complexity level of the query
/// </summary>
[Serializable]
public enum ComplexityLevel
{
    /// <summary>
    /// Simple is 0 and the default; numbers follow declaration order.
    /// </summary>
    Simple,
    Medium,
    Complex,
    Expert
}

using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace SyleRen.Core.Models.Testing;

/// <summary>
/// Sampling strategies for A/B tests
/// </summary>
[Serializable]
public enum SamplingStrategy
{
    /// <summary>
    /// Random is 0 and the default; numbers follow declaration order.
    /// </summary>
    Random,
    Stratified,
    Systematic,
    Cluster
}

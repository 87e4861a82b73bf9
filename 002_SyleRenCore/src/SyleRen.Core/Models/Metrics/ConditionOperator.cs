using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace SyleRen.Core.Models.Metrics;

/// <summary>
/// Condition operators for alert evaluation
/// </summary>
[Serializable]
public enum ConditionOperator
{
    /// <summary>
    /// LessThan is 0, so an unset operator is LessThan.
    /// </summary>
    LessThan,
    LessThanOrEqual,
    GreaterThan,
    GreaterThanOrEqual,
    Equal,
    NotEqual
}

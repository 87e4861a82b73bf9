/*
 * Four safety statuses numbered 0 to 3, so a default-initialized value reads as Approved.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace SyleRen.Core.Models.Inference;

/// <summary>
/// Safety status levels
/// </summary>
[Serializable]
public enum SafetyStatus
{
    Approved,
    Conditional,
    RequiresReview,
    Rejected
}

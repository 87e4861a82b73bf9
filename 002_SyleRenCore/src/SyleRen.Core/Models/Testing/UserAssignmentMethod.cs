using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace SyleRen.Core.Models.Testing;

/// <summary>
/// Methods for assigning users to test variants
/// </summary>
[Serializable]
public enum UserAssignmentMethod
{
    /// <summary>
    /// Hash is 0, so an unset assignment method is Hash.
    /// </summary>
    Hash,
    Random,
    Sequential,
    Weighted
}

using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace SyleRen.Core.Models.Inference;

/// <summary>
/// Type of maintenance window
/// </summary>
[Serializable]
public enum MaintenanceWindowType
{
    /// <summary>
    /// Available is 0 and the default; values follow declaration order.
    /// </summary>
    Available,
    Preferred,
    Restricted,
    EmergencyOnly
}

/*
 * Intent categories numbered implicitly from Unknown at 0, which is also the default value.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace SyleRen.Core.Models.MetaController;

/// <summary>
/// Primary intent categories for semiconductor operations
/// </summary>
[Serializable]
public enum IntentCategory
{
    Unknown,
    EquipmentAlarm,
    Maintenance,
    Recipe,
    ProcessOptimization,
    Configuration,
    SecsGem,
    IOManagement,
    MaterialTracking,
    DataAnalytics,
    HardwareService,
    Training,
    ShiftHandoff,
    GeneralInquiry,
    Greeting,
    /// <summary>
    /// Explicitly set to 16 while Greeting is 14, so no member has the value 15.
    /// </summary>
    Abbreviation = 16
}

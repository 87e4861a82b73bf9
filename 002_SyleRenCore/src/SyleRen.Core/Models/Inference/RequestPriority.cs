using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace SyleRen.Core.Models.Inference;

/// <summary>
/// Priority levels for AI inference requests
/// </summary>
[Serializable]
public enum RequestPriority
{
    /// <summary>
    /// Low is 0 and the default; not interchangeable with MetaController.RequestPriority.
    /// </summary>
    Low,
    Normal,
    High,
    Critical,
    Emergency
}

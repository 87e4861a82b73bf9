using System.Text.Json.Serialization;

namespace SyleRen.Core.Models;

/// <summary>
/// Target location of a deployment
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum DeploymentLocation
{
    /// <summary>Windows</summary>
    Windows,
    /// <summary>Pi</summary>
    Pi,
    /// <summary>Auto</summary>
    Auto
}

using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace SyleRen.Core.Models.MetaController;

/// <summary>
/// Priority levels for MetaController requests
/// </summary>
[Serializable]
public enum RequestPriority
{
    /// <summary>Batch queries, background analysis</summary>
    Normal,

    /// <summary>Real-time operator queries</summary>
    High,

    /// <summary>Emergency procedures, safety queries</summary>
    Emergency
}

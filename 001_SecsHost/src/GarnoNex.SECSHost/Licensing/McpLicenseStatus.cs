namespace GarnoNex.SECSHost.Licensing;

/// <summary>
/// High-level MCP access mode derived from a signed license or local trial.
/// </summary>
public enum McpLicenseMode
{
    /// <summary>
    /// Temporary automation access before an MCP license is installed.
    /// </summary>
    Trial,

    /// <summary>
    /// Full MCP automation access via installed license.
    /// </summary>
    Licensed,

    /// <summary>
    /// MCP automation access is blocked until a valid license is installed.
    /// </summary>
    Expired
}

/// <summary>
/// Current MCP license presentation used by toolbar chrome and logs.
/// </summary>
public sealed class McpLicenseStatus
{
    public McpLicenseMode Mode { get; init; }

    /// <summary>
    /// Null when licensed, 0 when expired, 1 to 30 during the trial.
    /// </summary>
    public int? DaysRemaining { get; init; }

    public string EditionLabel { get; init; } = string.Empty;

    public string Message { get; init; } = string.Empty;

    /// <summary>
    /// McpLicenseService sets this only in Licensed mode.
    /// </summary>
    public string? LicenseFilePath { get; init; }

    public string? LicensedSecurityId { get; init; }

    /// <summary>
    /// Null when licensed or when trial data could not be read.
    /// </summary>
    public DateTime? FirstRunUtc { get; init; }

    public int? DaysSinceFirstRun { get; init; }
}

namespace GarnoNex.SECSHost.Licensing;

/// <summary>Shared constants for MCP license and trial handling.</summary>
public static class McpLicenseConstants
{
    public const string ProductCode = "KGSHMCP1";
    public const string ProductDisplayName = "GarnoNex SecsHost MCP";

    /// <summary>Length of the MCP trial window in days.</summary>
    public const int TrialDays = 30;

    public const string LicenseFileName = "mcp-license.clic";
    public const string TrialFileName = "mcp-trial.json";

    /// <summary>
    /// Spells out ProductCode's value literally, so it does not follow a ProductCode change.
    /// </summary>
    internal const string TrialIntegritySuffix = "KGSHMCP1-TRIAL";
}

namespace GarnoNex.SECSHost.Licensing;

/// <summary>Runtime MCP license mode.</summary>
public enum McpLicenseMode
{
    /// <summary>
    /// Ordinals are Licensed 0, Trial 1, Expired 2; reordering changes their numeric values.
    /// </summary>
    Licensed,
    Trial,
    Expired
}

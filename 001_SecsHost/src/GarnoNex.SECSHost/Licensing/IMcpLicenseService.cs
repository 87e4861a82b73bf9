namespace GarnoNex.SECSHost.Licensing;

/// <summary>Gates MINI / MCP (F11 HSMS Link) terminal features on SecsHost.</summary>
public interface IMcpLicenseService
{
    McpLicenseStatus GetStatus();
    /// <summary>
    /// Refresh returns nothing; read GetStatus afterwards for the new state.
    /// </summary>
    void Refresh();

    /// <summary>
    /// Install a signed MCP license (.clic) at <see cref="McpLicenseConstants.LicenseFileName"/>.
    /// </summary>
    McpLicenseStatus InstallFromFile(string path);
}

/*
 * Exposes two MCP tools for licensing: one reports the current MCP and Scripts license state, and
 * one installs an MCP license file. Both tools build anonymous objects from the license services'
 * status records and serialize them with one shared set of JSON options. Neither tool checks the
 * license gate, so both answer even while licensed tools are refused.
 */
using System.ComponentModel;
using System.Text.Json;
using System.Text.Json.Serialization;
using GarnoNex.SECSHost.Licensing;
using ModelContextProtocol.Server;
using SecsHost.Mcp.Licensing;

namespace SecsHost.Mcp.Tools;

/// <summary>
/// Free MCP tools that expose SecsHost license state. Always available
/// regardless of trial state so agents can report why licensed tools are denied.
/// </summary>
[McpServerToolType]
public sealed class LicenseTools
{
    /// <summary>
    /// Output is indented and camelCase, enums are written as strings, and null properties are left
    /// out. For example, a status with no license file path produces no licenseFilePath key at all.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        Converters = { new JsonStringEnumConverter() },
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    private readonly IMcpLicenseService _mcpLicense;
    private readonly IScriptsLicenseService _scriptsLicense;

    /// <summary>
    /// Both services are required, and a null argument throws at construction time rather than at
    /// the first tool call.
    /// </summary>
    public LicenseTools(IMcpLicenseService mcpLicense, IScriptsLicenseService scriptsLicense)
    {
        _mcpLicense = mcpLicense ?? throw new ArgumentNullException(nameof(mcpLicense));
        _scriptsLicense = scriptsLicense ?? throw new ArgumentNullException(nameof(scriptsLicense));
    }

    [McpServerTool(Name = "get_license_status"),
     Description("Return the SecsHost MCP license status (Licensed / Trial with days remaining / Expired) and a one-line human summary. Free tool — always available. Also reports Scripts license HasUnlimitedScripts so product isolation can be verified.")]
    public string GetLicenseStatus()
    {
        // Only the MCP license is refreshed before it is read. The Scripts status is read as it
        // stands.
        _mcpLicense.Refresh();
        McpLicenseStatus mcp = _mcpLicense.GetStatus();
        ScriptsLicenseStatus scripts = _scriptsLicense.GetStatus();

        // Success is always true in this response. Any exception thrown by the services is not
        // caught here, so it propagates to the caller.
        return JsonSerializer.Serialize(new
        {
            success = true,
            summary = McpLicenseGate.FormatSummary(mcp),
            mcp = new
            {
                mode = mcp.Mode.ToString(),
                daysRemaining = mcp.DaysRemaining,
                edition = mcp.EditionLabel,
                detail = mcp.Message,
                licenseFilePath = mcp.LicenseFilePath,
                licensedSecurityId = mcp.LicensedSecurityId,
                firstRunUtc = mcp.FirstRunUtc,
                daysSinceFirstRun = mcp.DaysSinceFirstRun
            },
            scripts = new
            {
                hasUnlimitedScripts = scripts.HasUnlimitedScripts,
                edition = scripts.EditionLabel,
                detail = scripts.Message
            }
        }, JsonOptions);
    }

    [McpServerTool(Name = "install_mcp_license"),
     Description("Install a SecsHost MCP (.clic) license from a local file path into %LOCALAPPDATA%\\GarnoNex\\SECSHost\\mcp-license.clic and refresh status. Free tool — use this to activate from within an AI session. Requires a KGSHMCP1 product key bound to this machine's Security ID.")]
    public string InstallMcpLicense(
        [Description("Absolute path to a .clic license file minted for product KGSHMCP1.")] string path)
    {
        try
        {
            // Installation and re-evaluation both happen inside InstallFromFile, and the status it
            // returns is what gets reported.
            McpLicenseStatus status = _mcpLicense.InstallFromFile(path);
            // A file that installs but leaves the mode at Trial or Expired still yields success
            // false. The detail field then carries the service's message.
            bool success = status.Mode == McpLicenseMode.Licensed;
            return JsonSerializer.Serialize(new
            {
                success,
                summary = McpLicenseGate.FormatSummary(status),
                mode = status.Mode.ToString(),
                daysRemaining = status.DaysRemaining,
                edition = status.EditionLabel,
                detail = status.Message,
                licenseFilePath = status.LicenseFilePath,
                licensedSecurityId = status.LicensedSecurityId
            }, JsonOptions);
        }
        catch (Exception ex)
        {
            // Any failure is returned as JSON with only an error message, and no status fields are
            // included.
            return JsonSerializer.Serialize(new { success = false, error = ex.Message }, JsonOptions);
        }
    }
}

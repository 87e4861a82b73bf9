/*
 * Decides whether a license-gated call may proceed. TryDeny refreshes the license service, reads
 * its status, and returns null for Licensed or Trial mode. For any other mode it returns an
 * indented, camel-cased JSON error object with the mode, day count, edition label and an
 * explanatory message. FormatSummary turns the same status into a short one-line label.
 */
using System.Text.Json;
using FactoryHostBackEnd.Interfaces;
using ModelContextProtocol.Server;
using SecsHost.ControlIpc;
using SecsHost.Mcp.Session;

namespace SecsHost.Mcp.Licensing;

/// <summary>
/// Validates the gate at the very top of each tool that must fail closed on
/// an Expired/Unknown status.
/// </summary>
public sealed class McpLicenseGate
{
    private readonly GarnoNex.SECSHost.Licensing.IMcpLicenseService _license;

    public McpLicenseGate(GarnoNex.SECSHost.Licensing.IMcpLicenseService license)
    {
        _license = license ?? throw new ArgumentNullException(nameof(license));
    }

    /// <summary>Null when allowed; JSON error envelope when denied.</summary>
    public string? TryDeny()
    {
        // Refresh is called before every status read, so the decision is made per call and never
        // cached in this class.
        _license.Refresh();
        var status = _license.GetStatus();

        // Only Licensed and Trial pass; Expired and any other mode value are denied, so an
        // unrecognised state fails closed.
        return status.Mode is GarnoNex.SECSHost.Licensing.McpLicenseMode.Licensed
            or GarnoNex.SECSHost.Licensing.McpLicenseMode.Trial
            ? null
            : JsonSerializer.Serialize(new
            {
                ok = false,
                licensed = false,
                mode = status.Mode.ToString(),
                message = BuildExpiredMessage(status),
                daysSinceFirstRun = status.DaysSinceFirstRun,
                editionLabel = status.EditionLabel,
                upgradeUrl = "https://vendor.example/secshost"
            }, JsonOptions);
    }

    internal static string BuildExpiredMessage(GarnoNex.SECSHost.Licensing.McpLicenseStatus status)
    {
        // For example, DaysSinceFirstRun of 37 yields "37 day(s) since first run"; a null count
        // falls back to the generic ended-trial phrase.
        var elapsed = status.DaysSinceFirstRun is { } d
            ? $"{d} day(s) since first run"
            : "the trial period has ended";

        return "This tool requires a SecsHost MCP license (trial ended — " + elapsed
            + "). Install a KGSHMCP1 .clic via install_mcp_license, or see https://vendor.example/secshost";
    }

    /// <summary>
    /// A Trial status with null DaysRemaining shows 0 days; modes other than Licensed, Trial and
    /// Expired show the edition label instead.
    /// </summary>
    public static string FormatSummary(GarnoNex.SECSHost.Licensing.McpLicenseStatus status) =>
        status.Mode switch
        {
            GarnoNex.SECSHost.Licensing.McpLicenseMode.Licensed => "Licensed",
            GarnoNex.SECSHost.Licensing.McpLicenseMode.Trial =>
                $"Trial — {(status.DaysRemaining ?? 0)} days remaining",
            GarnoNex.SECSHost.Licensing.McpLicenseMode.Expired => "Expired",
            _ => status.EditionLabel
        };

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };
}

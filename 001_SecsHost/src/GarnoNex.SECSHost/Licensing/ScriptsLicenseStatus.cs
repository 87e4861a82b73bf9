/*
 * Snapshot of the Scripts licence state; defaults give the Free label, no unlimited flag and an
 * empty adapter list, so a default instance reads as unlicensed.
 */
namespace GarnoNex.SECSHost.Licensing;

/// <summary>
/// Current Hosting.Scripts licence presentation and entitlement state.
/// </summary>
public sealed class ScriptsLicenseStatus
{
    /// <summary>
    /// True only when the licence file passed every check in ScriptsLicenseService.
    /// </summary>
    public bool HasUnlimitedScripts { get; init; }

    public string EditionLabel { get; init; } = "Free";

    public string Message { get; init; } = string.Empty;

    public string? LicenseFilePath { get; init; }

    public string? CompanyName { get; init; }

    public string? NamedUser { get; init; }

    public string? SalesOrder { get; init; }

    public string? LicensedSecurityId { get; init; }

    public IReadOnlyList<MachineIdentity.AdapterInfo> LocalAdapters { get; init; } =
        Array.Empty<MachineIdentity.AdapterInfo>();
}

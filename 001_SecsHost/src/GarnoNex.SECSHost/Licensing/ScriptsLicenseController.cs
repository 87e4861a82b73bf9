/*
 * Thin controller that forwards status reads, licence installation and refresh to the injected
 * scripts licence service without adding logic.
 */
namespace GarnoNex.SECSHost.Licensing;

/// <summary>
/// Small UI/controller surface for Hosting.Scripts licence status.
/// </summary>
public sealed class ScriptsLicenseController
{
    private readonly IScriptsLicenseService _licenseService;

    public ScriptsLicenseController(IScriptsLicenseService licenseService)
    {
        _licenseService = licenseService;
    }

    public ScriptsLicenseStatus GetStatus() => _licenseService.GetStatus();

    public ScriptsLicenseStatus InstallFromFile(string sourceFilePath) =>
        _licenseService.InstallFromFile(sourceFilePath);

    public void Refresh() => _licenseService.Refresh();
}

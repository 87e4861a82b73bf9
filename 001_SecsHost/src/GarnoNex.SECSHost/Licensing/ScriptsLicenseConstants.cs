namespace GarnoNex.SECSHost.Licensing;

/// <summary>Shared constants for Scripts license issue and verification.</summary>
public static class ScriptsLicenseConstants
{
    public const string ProductCode = "KGSHSCR1";
    public const string ProductDisplayName = "GarnoNex SECS Host Scripts";

    /// <summary>Free tier maximum (one script until licensed).</summary>
    public const int FreeScriptLimit = 1;

    /// <summary>File staged by user / SMS at <see cref="AppPaths.AppLicenseFile"/>.</summary>
    public const string LicenseFileName = "license.clic";
}

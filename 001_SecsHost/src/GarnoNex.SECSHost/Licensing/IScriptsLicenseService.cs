namespace GarnoNex.SECSHost.Licensing;

/// <summary>
/// Gates Scripts module features: unlimited scripts vs. one script on the Free tier.
/// </summary>
public interface IScriptsLicenseService
{
    /// <summary>True when a valid Scripts license is installed (unlimited scripts).</summary>
    bool HasUnlimitedScripts { get; }

    /// <summary>Re-evaluate license state from disk (call after user installs a file).</summary>
    void Refresh();

    /// <summary>Status for UI; free tier returns <see cref="ScriptsLicenseStatus.Free"/>.</summary>
    ScriptsLicenseStatus GetStatus();

    /// <summary>
    /// Install a signed license from a <c>.clic</c> file at the standard path.
    /// </summary>
    /// <exception cref="ScriptsLicenseInstallException">File missing or invalid signature.</exception>
    ScriptsLicenseStatus InstallFromFile(string sourceFilePath);

    /// <summary>
    /// Throws if the Free tier already has one script and the user is trying to create another.
    /// </summary>
    void EnsureCanCreateScript(int existingScriptCount);

    /// <summary>
    /// Throws if adding a nested script would exceed the Free tier nested-script rule.
    /// </summary>
    void EnsureCanAddNestedScriptItem();
}

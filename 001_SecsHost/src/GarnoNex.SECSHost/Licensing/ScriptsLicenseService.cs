/*
 * Decides whether the Scripts feature is licensed for unlimited use from a licence file at a fixed
 * per-user path. There is no trial; every failure produces a Free status whose message gives the
 * reason and which carries the local adapter list so the user can see this machine's Security IDs.
 * The status is cached under a lock and replaced by Refresh or InstallFromFile. The Ensure methods
 * read the cached flag and throw ScriptsLicenseException when the free edition's limits are
 * exceeded.
 */
using System.IO;
using Microsoft.Extensions.Logging;

namespace GarnoNex.SECSHost.Licensing;

/// <summary>
/// Loads, validates, and enforces Hosting.Scripts licence entitlements.
/// </summary>
public sealed class ScriptsLicenseService : IScriptsLicenseService
{
    private readonly ILogger<ScriptsLicenseService> _logger;
    private ScriptsLicenseStatus _status;
    private readonly object _sync = new();

    public ScriptsLicenseService(ILogger<ScriptsLicenseService> logger)
    {
        _logger = logger;
        // Gives _status a Free value before the first evaluation; without an adapter list
        // BuildFreeStatus enumerates adapters itself.
        _status = BuildFreeStatus("No license installed.");
        Refresh();
    }

    /// <summary>
    /// Reads under the lock because Refresh can replace _status on another thread.
    /// </summary>
    public bool HasUnlimitedScripts
    {
        get
        {
            lock (_sync)
            {
                return _status.HasUnlimitedScripts;
            }
        }
    }

    public void Refresh()
    {
        lock (_sync)
        {
            _status = LoadAndValidate();
        }
    }

    public ScriptsLicenseStatus GetStatus()
    {
        lock (_sync)
        {
            return CloneStatus(_status);
        }
    }

    /// <summary>
    /// The file is copied over any existing licence before validation, so an invalid licence is
    /// installed and reported as Free.
    /// </summary>
    public ScriptsLicenseStatus InstallFromFile(string sourceFilePath)
    {
        if (string.IsNullOrWhiteSpace(sourceFilePath) || !File.Exists(sourceFilePath))
            throw new FileNotFoundException("License file was not found.", sourceFilePath);

        var target = GetLicenseFilePath();
        var directory = Path.GetDirectoryName(target)!;
        Directory.CreateDirectory(directory);
        File.Copy(sourceFilePath, target, overwrite: true);

        _logger.LogInformation("Installed SECS Host Scripts license from {Source} to {Target}", sourceFilePath, target);

        lock (_sync)
        {
            _status = LoadAndValidate();
            return CloneStatus(_status);
        }
    }

    /// <summary>
    /// Free edition example: a count of 0 passes and a count of 1 or more throws.
    /// </summary>
    public void EnsureCanCreateScript(int existingScriptCount)
    {
        if (HasUnlimitedScripts)
            return;

        if (existingScriptCount >= 1)
        {
            throw new ScriptsLicenseException(
                "SECS Host Scripts license required. The free edition allows one script. " +
                "Open Scripts → License… to install a .clic file for unlimited scripts.");
        }
    }

    /// <summary>
    /// Unlicensed callers always get an exception here.
    /// </summary>
    public void EnsureCanAddNestedScriptItem()
    {
        if (HasUnlimitedScripts)
            return;

        throw new ScriptsLicenseException(
            "Nested script items require a SECS Host Scripts license. " +
            "Open Scripts → License… to install a .clic file.");
    }

    /// <summary>
    /// Unlike the MCP service there is no directory override; the file sits under
    /// LocalApplicationData next to, but named differently from, the MCP licence.
    /// </summary>
    public static string GetLicenseFilePath() =>
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "GarnoNex",
            "SECSHost",
            "license.clic");

    private ScriptsLicenseStatus LoadAndValidate()
    {
        // Adapters are enumerated once per evaluation and attached to every resulting status,
        // licensed or not.
        var adapters = MachineIdentity.GetAdapters();
        var licensePath = GetLicenseFilePath();
        if (!File.Exists(licensePath))
            return BuildFreeStatus("No license installed.", adapters, licensePath);

        try
        {
            // Validation order matches the MCP licence: Security ID present, matching a local
            // adapter, product code KGSHSCR1 present, then signature; each failure returns Free
            // with its own message.
            var document = ClicLicenseParser.Parse(File.ReadAllText(licensePath));
            if (string.IsNullOrWhiteSpace(document.SecurityId))
                return BuildFreeStatus("License file is missing a Security ID.", adapters, licensePath);

            if (!MachineIdentity.MatchesLocalMachine(document.SecurityId))
            {
                return BuildFreeStatus(
                    $"License Security ID {document.SecurityId} does not match this machine.",
                    adapters,
                    licensePath);
            }

            if (!document.LicenseKeys.TryGetValue("KGSHSCR1", out var key))
            {
                return BuildFreeStatus(
                    "License file does not include product code KGSHSCR1.",
                    adapters,
                    licensePath);
            }

            if (!ScriptsLicenseValidator.Verify(document.SecurityId, "KGSHSCR1", key))
                return BuildFreeStatus("License signature is invalid.", adapters, licensePath);

            return new ScriptsLicenseStatus
            {
                HasUnlimitedScripts = true,
                EditionLabel = "Licensed",
                LicenseFilePath = licensePath,
                CompanyName = document.CompanyName,
                NamedUser = document.NamedUser,
                SalesOrder = document.SalesOrder,
                LicensedSecurityId = document.SecurityId,
                Message = "Valid SECS Host Scripts license installed.",
                LocalAdapters = adapters
            };
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to validate SECS Host Scripts license at {Path}", licensePath);
            // The exception message is shown to the user in the status message.
            return BuildFreeStatus("License file could not be read: " + ex.Message, adapters, licensePath);
        }
    }

    private static ScriptsLicenseStatus BuildFreeStatus(
        string message,
        IReadOnlyList<MachineIdentity.AdapterInfo>? adapters = null,
        string? licensePath = null) =>
        new()
        {
            HasUnlimitedScripts = false,
            EditionLabel = "Free",
            LicenseFilePath = licensePath,
            Message = message,
            LocalAdapters = adapters ?? MachineIdentity.GetAdapters()
        };

    /// <summary>
    /// Copies the adapter list into a new list as well as all other properties; new status
    /// properties must be added here too.
    /// </summary>
    private static ScriptsLicenseStatus CloneStatus(ScriptsLicenseStatus status) =>
        new()
        {
            HasUnlimitedScripts = status.HasUnlimitedScripts,
            EditionLabel = status.EditionLabel,
            LicenseFilePath = status.LicenseFilePath,
            CompanyName = status.CompanyName,
            NamedUser = status.NamedUser,
            SalesOrder = status.SalesOrder,
            LicensedSecurityId = status.LicensedSecurityId,
            Message = status.Message,
            LocalAdapters = status.LocalAdapters.ToList()
        };
}

/*
 * Decides whether the MCP server may be used on this machine. A signed licence file in the
 * app-data directory is tried first; if it is missing, unreadable, bound to another machine or
 * wrongly signed, a per-machine trial file is read instead, or created on the first evaluation.
 * The trial is checked for a matching Security ID, an intact integrity hash and a clock that has
 * not moved backwards, and then grants 30 days from first run. The result is cached in one status
 * field guarded by a lock, recomputed by Refresh and InstallFromFile, and handed out only as
 * copies.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace GarnoNex.SECSHost.Licensing;

/// <summary>
/// Loads, validates, and (on first use) creates local trial state for
/// SECS Host MCP server access.
/// </summary>
public sealed class McpLicenseService : IMcpLicenseService
{
    /// <summary>
    /// How far the clock may sit before the last recorded check before the trial is treated as
    /// tampered with; this absorbs small clock corrections.
    /// </summary>
    private static readonly TimeSpan ClockRollbackTolerance = TimeSpan.FromMinutes(5);
    /// <summary>
    /// The camelCase names fix the trial file's JSON keys; changing them would make existing files
    /// lose their fields and fail to load, which reports Expired.
    /// </summary>
    private static readonly JsonSerializerOptions TrialJsonOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = true
    };

    private readonly ILogger<McpLicenseService> _logger;
    /// <summary>
    /// When non-null, this replaces the default per-user folder for both the licence file and the
    /// trial file.
    /// </summary>
    private readonly string? _appDataDirectoryOverride;
    /// <summary>
    /// Guards _status so readers never see a half-written status while Refresh or InstallFromFile
    /// replaces it.
    /// </summary>
    private readonly object _sync = new();
    private McpLicenseStatus _status;

    public McpLicenseService(ILogger<McpLicenseService> logger, string? appDataDirectory = null)
    {
        _logger = logger;
        _appDataDirectoryOverride = appDataDirectory;
        // Gives _status a non-null Expired value before the first evaluation runs.
        _status = BuildExpiredStatus("MCP license not yet evaluated.", null, null);
        // Evaluates synchronously during construction, so creating the service reads files,
        // enumerates adapters and may write a new trial file.
        Refresh();
    }

    public McpLicenseStatus GetStatus()
    {
        lock (_sync)
        {
            return CloneStatus(_status);
        }
    }

    public void Refresh()
    {
        lock (_sync)
        {
            _status = LoadAndValidate();
        }
    }

    /// <summary>
    /// Throws FileNotFoundException for a blank or missing path. Any existing licence is
    /// overwritten before it is validated, so an invalid file is still installed and the returned
    /// status then shows the trial or expired result.
    /// </summary>
    public McpLicenseStatus InstallFromFile(string path)
    {
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            throw new FileNotFoundException("License file was not found.", path);

        var target = GetLicenseFilePath();
        var directory = Path.GetDirectoryName(target)!;
        Directory.CreateDirectory(directory);
        // The copy runs outside the lock; only the re-evaluation below is serialised.
        File.Copy(path, target, overwrite: true);

        _logger.LogInformation("Installed SecsHost MCP license from {Source} to {Target}", path, target);

        lock (_sync)
        {
            _status = LoadAndValidate();
            return CloneStatus(_status);
        }
    }

    public string GetAppDataDirectory() =>
        _appDataDirectoryOverride
            ?? Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "GarnoNex",
                "SECSHost");

    public string GetLicenseFilePath() =>
        Path.Combine(GetAppDataDirectory(), "mcp-license.clic");

    public string GetTrialFilePath() =>
        Path.Combine(GetAppDataDirectory(), "mcp-trial.json");

    /// <summary>
    /// A null licence result means any failure at all, so a bad licence falls back to the trial
    /// instead of reporting Expired directly.
    /// </summary>
    private McpLicenseStatus LoadAndValidate()
    {
        var licensePath = GetLicenseFilePath();
        var licensed = TryLoadLicensedStatus(licensePath);
        if (licensed is not null)
            return licensed;

        return LoadTrialStatus();
    }

    /// <summary>
    /// Checks run in order: Security ID present, matching a local adapter, product code KGSHMCP1
    /// present in the key table, and a signature valid for that ID and code. Each failure logs a
    /// warning and returns null.
    /// </summary>
    private McpLicenseStatus? TryLoadLicensedStatus(string licensePath)
    {
        if (!File.Exists(licensePath))
            return null;

        try
        {
            var document = ClicLicenseParser.Parse(File.ReadAllText(licensePath));
            if (string.IsNullOrWhiteSpace(document.SecurityId))
            {
                _logger.LogWarning(
                    "MCP license file is missing a Security ID at {Path}",
                    licensePath);
                return null;
            }

            if (!MachineIdentity.MatchesLocalMachine(document.SecurityId))
            {
                _logger.LogWarning(
                    "MCP license Security ID {SecurityId} does not match this machine",
                    document.SecurityId);
                return null;
            }

            if (!document.LicenseKeys.TryGetValue("KGSHMCP1", out var key))
            {
                _logger.LogWarning(
                    "MCP license file does not include product code {ProductCode}",
                    "KGSHMCP1");
                return null;
            }

            if (!ScriptsLicenseValidator.Verify(
                    document.SecurityId,
                    "KGSHMCP1",
                    key))
            {
                _logger.LogWarning(
                    "MCP license signature is invalid at {Path}",
                    licensePath);
                return null;
            }

            return new McpLicenseStatus
            {
                Mode = McpLicenseMode.Licensed,
                DaysRemaining = null,
                EditionLabel = "Licensed",
                Message = "Valid SecsHost MCP license installed.",
                LicenseFilePath = licensePath,
                LicensedSecurityId = document.SecurityId
            };
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to validate SecsHost MCP license at {Path}", licensePath);
            return null;
        }
    }

    private McpLicenseStatus LoadTrialStatus()
    {
        // The trial is bound to the preferred adapter only, so it reports Expired if a different
        // adapter becomes preferred, for example when the Ethernet adapter goes down.
        var securityId = MachineIdentity.GetPreferredSecurityId();
        if (string.IsNullOrWhiteSpace(securityId))
        {
            // Without a usable adapter no trial file is read or written.
            return BuildExpiredStatus(
                "No usable network adapter Security ID found for MCP trial.",
                null,
                null);
        }

        var trialPath = GetTrialFilePath();
        var now = DateTime.UtcNow;

        try
        {
            Directory.CreateDirectory(GetAppDataDirectory());

            TrialRecord record;
            if (File.Exists(trialPath))
            {
                record = LoadTrialRecord(trialPath);
            }
            else
            {
                // A new trial starts with first run and last seen both set to now and is saved
                // immediately.
                record = new TrialRecord
                {
                    SecurityId = securityId,
                    FirstRunUtc = now,
                    LastSeenUtc = now,
                    Integrity = ComputeTrialIntegrity(securityId, now, now)
                };
                SaveTrialRecord(trialPath, record);
            }

            // Catches a trial file copied from another machine or recorded under a different
            // preferred adapter.
            if (!string.Equals(record.SecurityId, securityId, StringComparison.OrdinalIgnoreCase))
            {
                return BuildExpiredStatus(
                    "MCP trial Security ID does not match this machine.",
                    securityId,
                    record.FirstRunUtc);
            }

            // The hash covers the Security ID and both timestamps, so a hand-edited date or ID
            // fails here.
            if (!VerifyTrialIntegrity(record))
            {
                return BuildExpiredStatus(
                    "MCP trial data failed integrity check.",
                    securityId,
                    record.FirstRunUtc);
            }

            // Example: with last seen at 10:00, a clock reading of 09:56 passes and 09:54 reports
            // Expired.
            if (now < record.LastSeenUtc - ClockRollbackTolerance)
            {
                return BuildExpiredStatus(
                    "System clock appears earlier than the last MCP trial check.",
                    securityId,
                    record.FirstRunUtc);
            }

            // The record is rewritten only when time moves forward, so last seen never moves back
            // even inside the tolerance window.
            if (now > record.LastSeenUtc)
            {
                record = record with
                {
                    LastSeenUtc = now,
                    Integrity = ComputeTrialIntegrity(securityId, record.FirstRunUtc, now)
                };
                SaveTrialRecord(trialPath, record);
            }

            var daysSinceFirstRun = GetDaysSinceFirstRun(record.FirstRunUtc, now);
            // Example: first run at 10:00 and now 29 days 23 hours later floors to 29 days,
            // leaving 1 day; at exactly 30 days the trial is expired.
            if (daysSinceFirstRun >= 30)
            {
                return BuildExpiredStatus(
                    $"MCP trial period ended after {30} days.",
                    securityId,
                    record.FirstRunUtc,
                    daysSinceFirstRun);
            }

            // DaysRemaining ranges from 30 on the first day down to 1.
            var daysRemaining = 30 - daysSinceFirstRun;
            return new McpLicenseStatus
            {
                Mode = McpLicenseMode.Trial,
                DaysRemaining = daysRemaining,
                EditionLabel = "Trial",
                Message = $"SecsHost MCP trial — {daysRemaining} day(s) remaining.",
                LicensedSecurityId = securityId,
                FirstRunUtc = record.FirstRunUtc,
                DaysSinceFirstRun = daysSinceFirstRun
            };
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to load MCP trial state at {Path}", trialPath);
            return BuildExpiredStatus(
                "MCP trial data could not be read: " + ex.Message,
                securityId,
                null);
        }
    }

    private static TrialRecord LoadTrialRecord(string trialPath)
    {
        var json = File.ReadAllText(trialPath);
        // Deserialize returns null for a JSON literal null, which is turned into a FormatException
        // here.
        var record = JsonSerializer.Deserialize<TrialRecord>(json, TrialJsonOptions)
            ?? throw new FormatException("MCP trial file is empty.");

        // A default DateTime means the property was absent from the JSON.
        if (string.IsNullOrWhiteSpace(record.SecurityId) ||
            record.FirstRunUtc == default ||
            record.LastSeenUtc == default ||
            string.IsNullOrWhiteSpace(record.Integrity))
        {
            throw new FormatException("MCP trial file is missing required fields.");
        }

        return record;
    }

    private static void SaveTrialRecord(string trialPath, TrialRecord record)
    {
        var json = JsonSerializer.Serialize(record, TrialJsonOptions);
        File.WriteAllText(trialPath, json);
    }

    /// <summary>
    /// Deterministic MCP trial integrity hash.
    /// </summary>
    public static string ComputeTrialIntegrity(string securityId, DateTime firstRunUtc, DateTime lastSeenUtc)
    {
        // Normalising first makes IDs that differ only in separators or case produce the same
        // hash.
        var normalized = MachineIdentity.ToSecurityId(securityId);
        // The payload joins the ID, both timestamps in round-trip "O" format and a fixed constant;
        // changing any of these, or the timestamp format, invalidates every existing trial file.
        var payload = $"{normalized}|{firstRunUtc:O}|{lastSeenUtc:O}|{"TRIAL-SALT-PLACEHOLDER"}";
        using var sha = SHA256.Create();
        var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(payload));
        // 32 hash bytes become 64 upper-case hex characters; the check in VerifyTrialIntegrity
        // ignores case.
        return BitConverter.ToString(hash).Replace("-", string.Empty);
    }

    private static bool VerifyTrialIntegrity(TrialRecord record)
    {
        var expected = ComputeTrialIntegrity(record.SecurityId, record.FirstRunUtc, record.LastSeenUtc);
        return string.Equals(record.Integrity, expected, StringComparison.OrdinalIgnoreCase);
    }

    private static int GetDaysSinceFirstRun(DateTime firstRunUtc, DateTime nowUtc)
    {
        // Clamping to zero makes a first-run time in the future, for example half a day ahead,
        // count as day 0 instead of -1.
        var days = (int)Math.Floor((nowUtc - firstRunUtc).TotalDays);
        return Math.Max(0, days);
    }

    /// <summary>
    /// DaysRemaining is always 0; DaysSinceFirstRun is worked out from firstRunUtc when the caller
    /// does not supply it.
    /// </summary>
    private static McpLicenseStatus BuildExpiredStatus(
        string message,
        string? licensedSecurityId,
        DateTime? firstRunUtc,
        int? daysSinceFirstRun = null) =>
        new()
        {
            Mode = McpLicenseMode.Expired,
            DaysRemaining = 0,
            EditionLabel = "Expired",
            Message = message,
            LicensedSecurityId = licensedSecurityId,
            FirstRunUtc = firstRunUtc,
            DaysSinceFirstRun = daysSinceFirstRun ?? (firstRunUtc is not null
                ? GetDaysSinceFirstRun(firstRunUtc.Value, DateTime.UtcNow)
                : null)
        };

    /// <summary>
    /// Copies all eight properties; a new McpLicenseStatus property must be added here or GetStatus
    /// will drop it.
    /// </summary>
    private static McpLicenseStatus CloneStatus(McpLicenseStatus status) =>
        new()
        {
            Mode = status.Mode,
            DaysRemaining = status.DaysRemaining,
            EditionLabel = status.EditionLabel,
            Message = status.Message,
            LicenseFilePath = status.LicenseFilePath,
            LicensedSecurityId = status.LicensedSecurityId,
            FirstRunUtc = status.FirstRunUtc,
            DaysSinceFirstRun = status.DaysSinceFirstRun
        };

    /// <summary>
    /// Shape of the persisted trial JSON; being a record allows the non-destructive with update
    /// used when last seen advances.
    /// </summary>
    private sealed record TrialRecord
    {
        public string SecurityId { get; init; } = string.Empty;

        public DateTime FirstRunUtc { get; init; }

        public DateTime LastSeenUtc { get; init; }

        public string Integrity { get; init; } = string.Empty;
    }
}

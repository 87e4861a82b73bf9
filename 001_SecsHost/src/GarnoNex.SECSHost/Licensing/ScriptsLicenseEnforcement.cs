/*
 * Gives script-hosting code static entry points that forward to the licence service. The
 * nested-script check applies only to items of type Script; every other item type passes without
 * consulting the licence.
 */
using FactoryHostBackEnd.Models;

namespace GarnoNex.SECSHost.Licensing;

/// <summary>
/// Small facade for Hosting.Scripts to avoid depending on full SECS Host settings.
/// </summary>
public static class ScriptsLicenseEnforcement
{
    public static void EnsureCanCreateScript(
        IScriptsLicenseService licenseService,
        int existingScriptCount) =>
        licenseService.EnsureCanCreateScript(existingScriptCount);

    public static void EnsureCanUseNestedScript(
        IScriptsLicenseService licenseService,
        ScriptItemType itemType)
    {
        // Non-Script item types return without calling the service.
        if (itemType == ScriptItemType.Script)
            licenseService.EnsureCanAddNestedScriptItem();
    }
}

/// <summary>
/// Derives from InvalidOperationException, so existing handlers for that type also catch licence
/// refusals.
/// </summary>
public sealed class ScriptsLicenseException : InvalidOperationException
{
    public ScriptsLicenseException(string message)
        : base(message)
    {
    }

    public ScriptsLicenseException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}

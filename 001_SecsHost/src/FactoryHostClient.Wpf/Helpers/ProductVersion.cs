/*
 * Derives the version string shown in the UI. It prefers the assembly's informational version,
 * falls back to its numeric version, and prefixes the result for the window title.
 */
using System.Reflection;

namespace FactoryHostClient.Wpf.Helpers;

/// <summary>Display version taken from the assembly's informational version.</summary>
public static class ProductVersion
{
    public static string Display
    {
        get
        {
            var asm = Assembly.GetExecutingAssembly();
            var informational = asm.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
            if (!string.IsNullOrWhiteSpace(informational))
            {
                // Build metadata after '+' is cut off, so "1.4.2+build7" becomes "1.4.2". Without
                // a '+', the whole value is trimmed.
                var plus = informational.IndexOf('+');
                return plus >= 0 ? informational[..plus] : informational.Trim();
            }

            var assemblyVersion = asm.GetName().Version;
            // Only major.minor.build is shown and the revision is dropped. "0.0.0" is returned
            // when the assembly has no version.
            return assemblyVersion != null
                ? $"{assemblyVersion.Major}.{assemblyVersion.Minor}.{assemblyVersion.Build}"
                : "0.0.0";
        }
    }

    public static string WindowTitle => "GarnoNex SECS Host " + Display;
}

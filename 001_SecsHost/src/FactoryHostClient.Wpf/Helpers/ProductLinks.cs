/*
 * Holds the fixed web addresses and contact text the desktop host displays, and passes a chosen
 * address to the operating-system shell so the registered handler opens it.
 */
using System.Diagnostics;

namespace FactoryHostClient.Wpf.Helpers;

/// <summary>Public product-page URLs for the desktop host.</summary>
public static class ProductLinks
{
    public const string SiteRoot = "https://garnonex.example/";
    public const string GettingStartedTutorial = "https://garnonex.example/learning/tutorials/establishing-equipment-connection";
    public const string LearningCenter = "https://garnonex.example/learning";
    public const string LearningSecsHostMcp = "https://garnonex.example/learning/secshost-mcp";
    public const string ProductPage = "https://garnonex.example/secshost";
    public const string ProductDownloads = "https://garnonex.example/secshost#download";
    public const string AboutPage = "https://garnonex.example/about";
    public const string ContactPage = "https://garnonex.example/contact";
    public const string ContactEmail = "contact@garnonex.example";

    /// <summary>
    /// Built on each read from the constants above. The site root has its trailing slash trimmed,
    /// so the Website line shows the bare address.
    /// </summary>
    public static string OfflineAboutBlurb =>
        "GarnoNex, Inc.\n\n"
        + "GarnoNex — an AI-powered, air-gapped companion for your Windows tool controller.\n\n"
        + "Built by a Tool Control Engineer. For Tool Control Engineers.\n"
        + $"AI-Powered · Windows · Air-Gapped\n\n"
        + $"Website: {SiteRoot.TrimEnd('/')}\nContact: {ContactEmail}";

    public static void OpenInBrowser(string? url)
    {
        // Null or blank input returns without starting anything, so callers can pass an unset link
        // directly.
        if (string.IsNullOrWhiteSpace(url))
        {
            return;
        }

        // With UseShellExecute true, the shell resolves the URL to its registered handler. With
        // false, Process.Start would try to run the string as an executable.
        Process.Start(new ProcessStartInfo
        {
            FileName = url,
            UseShellExecute = true
        });
    }
}

using System.Text.Json;
using GarnoNex.SECSHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace FactoryHostClient.Wpf.Services;

/// <summary>
/// Keeps the HSMS link owner hint (<see cref="McpLinkOwnerHint"/>) in mcp-link-owner.json in the
/// back end's data directory.
/// </summary>
public static class McpLinkOwnerHintStore
{
    public const string FileName = "mcp-link-owner.json";

    /// <summary>
    /// Indentation only; Load reads with default options because the keys are set explicitly.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true };

    public static string FilePath => Path.Combine(DataDirectory(), FileName);

    /// <summary>The saved hint, or an Idle hint when none is saved.</summary>
    public static McpLinkOwnerHint Load()
    {
        // A missing file or a literal JSON null gives a fresh Idle hint; malformed JSON throws.
        var path = FilePath;
        return File.Exists(path)
            ? JsonSerializer.Deserialize<McpLinkOwnerHint>(File.ReadAllText(path)) ?? new McpLinkOwnerHint()
            : new McpLinkOwnerHint();
    }

    public static void Save(McpLinkOwnerHint hint)
    {
        // The caller's own object is stamped, so its UpdatedUtc changes too.
        hint.UpdatedUtc = DateTime.UtcNow;
        File.WriteAllText(FilePath, JsonSerializer.Serialize(hint, Json));
    }

    /// <summary>
    /// Resolved on each call from configuration, so the path follows the current DataDirectory
    /// setting.
    /// </summary>
    private static string DataDirectory() =>
        Bootstrap.ResolveDataDirectory(AppServices.Current.GetRequiredService<IConfiguration>()["DataDirectory"]);
}

using System.Text.Json;
using Microsoft.Extensions.Configuration;

namespace FactoryHostClient.Wpf.Services;

/// <summary>
/// Keeps the HSMS link owner hint (<see cref="McpLinkOwnerHint"/>) in mcp-link-owner.json in the
/// back end's data directory, where the desktop host and the MCP server both read it.
/// </summary>
public static class McpLinkOwnerHintStore
{
    public const string FileName = "mcp-link-owner.json";

    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true };

    public static string FilePath => Path.Combine(DataDirectory(), FileName);

    /// <summary>The saved hint, or an Idle hint when none is saved.</summary>
    public static McpLinkOwnerHint Load()
    {
        var path = FilePath;
        return File.Exists(path)
            ? JsonSerializer.Deserialize<McpLinkOwnerHint>(File.ReadAllText(path)) ?? new McpLinkOwnerHint()
            : new McpLinkOwnerHint();
    }

    public static void Save(McpLinkOwnerHint hint)
    {
        hint.UpdatedUtc = DateTime.UtcNow;
        File.WriteAllText(FilePath, JsonSerializer.Serialize(hint, Json));
    }

    // The data directory as Bootstrap resolves it: DataDirectory (absolute) in
    // SECSHost.appsettings.json beside the binary, else LocalApplicationData/GarnoNex/SECSHost/data.
    private static string DataDirectory()
    {
        var configured = new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("SECSHost.appsettings.json", optional: true)
            .Build()["DataDirectory"];
        var directory = !string.IsNullOrWhiteSpace(configured) && Path.IsPathRooted(configured)
            ? configured
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GarnoNex", "SECSHost", "data");
        Directory.CreateDirectory(directory);
        return directory;
    }
}

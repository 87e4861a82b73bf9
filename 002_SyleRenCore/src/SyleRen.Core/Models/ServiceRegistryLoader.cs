using System.Text.Json;
using SyleRen.Core.Models;

namespace SyleRen.Core.Models;

/// <summary>
/// Loads the service registry configuration used to locate deployment paths,
/// service definitions, and agent bindings.
/// </summary>
public static class ServiceRegistryLoader
{
    /// <summary>
    /// Loads the service registry from the resolved publish Config directory.
    /// Returns an empty registry if the file is not found or cannot be parsed.
    /// </summary>
    /// <param name="baseDirectory">Optional base directory override.</param>
    /// <returns>The loaded service registry, or an empty registry on failure.</returns>
    public static ServiceRegistry Load(string baseDirectory = null)
    {
        // Every failure, including the DirectoryNotFoundException from PublishPath, unreadable
        // files and malformed JSON, returns an empty registry. Callers cannot tell a missing
        // registry from a broken one.
        try
        {
            var publishRoot = PublishPath(baseDirectory);
            var configPath = Path.Combine(publishRoot, "Config", "ServiceRegistry.json");

            if (!File.Exists(configPath))
                return new ServiceRegistry();

            var json = File.ReadAllText(configPath);
            // Deserialize returns null when the file holds the JSON literal null, so the fallback
            // keeps the result non-null.
            return JsonSerializer.Deserialize<ServiceRegistry>(json) ?? new ServiceRegistry();
        }
        catch
        {
            return new ServiceRegistry();
        }
    }

    /// <summary>
    /// Resolves the publish root directory by searching upward from the base directory.
    /// </summary>
    /// <param name="baseDirectory">
    /// Optional starting directory. Defaults to <see cref="AppContext.BaseDirectory"/>.
    /// </param>
    /// <returns>The absolute path to the publish root directory.</returns>
    /// <exception cref="DirectoryNotFoundException">
    /// Thrown when the publish root cannot be found within 10 parent directories.
    /// </exception>
    public static string PublishPath(string baseDirectory = null)
    {
        baseDirectory ??= AppContext.BaseDirectory;

        var current = new DirectoryInfo(baseDirectory);
        var depth = 0;

        // If we're inside a "Bin" directory, check the parent first
        if (current.Name.Equals("Bin", StringComparison.OrdinalIgnoreCase) &&
            current.Parent != null && IsDeployRoot(current.Parent.FullName))
            return current.Parent.FullName;
        

        // Check if the parent is already the deploy root
        if (current.Parent != null && IsDeployRoot(current.Parent.FullName))
            return current.Parent.FullName;

        // Each level first tests a "Publish" child and then the directory itself, so a deploy root
        // nested under "Publish" wins over its parent. At most ten directories are examined: the
        // start and its first nine ancestors.
        while (current != null && depth < 10)
        {
            var asPublish = Path.Combine(current.FullName, "Publish");
            if (IsDeployRoot(asPublish))
                return asPublish;

            if (IsDeployRoot(current.FullName))
                return current.FullName;

            current = current.Parent;
            depth++;
        }

        // depth is the number of levels walked. It is below 10 only when the filesystem root was
        // reached first.
        throw new DirectoryNotFoundException(
            $"Publish directory not found starting from {baseDirectory} (checked {depth} levels)");
    }

    /// <summary>
    /// Checks whether the specified path is a valid deployment root.
    /// A valid deployment root contains a "Bin" folder and at least one of the
    /// "Config" or "Data" folders.
    /// </summary>
    /// <param name="path">The absolute path to validate.</param>
    /// <returns>
    /// True if the path exists and contains the expected deployment structure;
    /// otherwise, false.
    /// </returns>
    private static bool IsDeployRoot(string path)
    {
        if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path))
            return false;

        if (!Directory.Exists(Path.Combine(path, "Bin")))
            return false;

        // A deploy root needs "Bin" plus either "Config" or "Data". Only folder existence is
        // checked and no files are inspected.
        return Directory.Exists(Path.Combine(path, "Config")) ||
               Directory.Exists(Path.Combine(path, "Data"));
    }

    /// <summary>
    /// Resolves the data directory from the publish root.
    /// </summary>
    /// <param name="baseDirectory">Optional base directory override.</param>
    /// <returns>The absolute path to the data directory.</returns>
    public static string DataPath(string baseDirectory = null) =>
        Path.Combine(PublishPath(baseDirectory), "Data");

    /// <summary>
    /// Resolves the config directory from the publish root.
    /// </summary>
    /// <param name="baseDirectory">Optional base directory override.</param>
    /// <returns>The absolute path to the config directory.</returns>
    public static string ConfigPath(string baseDirectory = null) =>
        Path.Combine(PublishPath(baseDirectory), "Config");

    /// <summary>
    /// Resolves the bin (binary) directory from the publish root.
    /// </summary>
    /// <param name="baseDirectory">Optional base directory override.</param>
    /// <returns>The absolute path to the bin directory.</returns>
    public static string BinPath(string baseDirectory = null) =>
        Path.Combine(PublishPath(baseDirectory), "Bin");

    /// <summary>
    /// Resolves a database file path, always placing it in the data directory.
    /// </summary>
    /// <param name="dbFileName">Database file name.</param>
    /// <param name="baseDirectory">Optional base directory override.</param>
    /// <returns>The absolute path to the database file.</returns>
    public static string ResolveDatabasePath(string dbFileName, string baseDirectory = null)
    {
        // Only the file name is kept, so "db/sub/app.db" and "app.db" both resolve to Data/app.db.
        var fileName = Path.GetFileName(dbFileName);
        if (string.IsNullOrWhiteSpace(fileName))
            throw new ArgumentException("Database filename cannot be empty", nameof(dbFileName));
        return Path.Combine(DataPath(baseDirectory), fileName);
    }

    /// <summary>
    /// Resolves a data file path for an arbitrary file within the data directory.
    /// </summary>
    /// <param name="relativePath">Relative path from the data directory.</param>
    /// <param name="baseDirectory">Optional base directory override.</param>
    /// <returns>The absolute path within the data directory.</returns>
    public static string ResolveDataPath(string relativePath, string baseDirectory = null)
    {
        if (string.IsNullOrWhiteSpace(relativePath))
            throw new ArgumentException("Relative path cannot be empty", nameof(relativePath));
        return Path.Combine(DataPath(baseDirectory), relativePath);
    }

    /// <summary>
    /// Resolves relative database references in SQLite connection strings to absolute paths.
    /// </summary>
    /// <param name="connectionString">SQLite connection string.</param>
    /// <param name="baseDirectory">Optional base directory override.</param>
    /// <returns>The connection string with resolved paths.</returns>
    public static string ResolveConnectionString(string connectionString, string baseDirectory = null)
    {
        if (string.IsNullOrWhiteSpace(connectionString))
            return connectionString;

        // Only strings that begin with "Data Source=" are considered. Rooted paths and ":memory:"
        // are returned unchanged. A relative path is reduced to its file name, e.g. "Data
        // Source=db/app.db" becomes "Data Source=<publish root>/Data/app.db".
        if (connectionString.StartsWith("Data Source=", StringComparison.OrdinalIgnoreCase))
        {
            var dataSource = connectionString.Substring("Data Source=".Length).Trim();
            if (!Path.IsPathRooted(dataSource) &&
                !dataSource.StartsWith(":memory:", StringComparison.OrdinalIgnoreCase))
            {
                var fileName = Path.GetFileName(dataSource);
                // A value ending in a separator, such as "db/", has no file name, so "database.db"
                // is used.
                if (string.IsNullOrWhiteSpace(fileName)) fileName = "database.db";
                // Unlike Load, this does not catch the DirectoryNotFoundException thrown when no
                // publish root is found.
                var resolvedPath = ResolveDatabasePath(fileName, baseDirectory);
                return $"Data Source={resolvedPath}";
            }
        }

        return connectionString;
    }

    /// <summary>
    /// Finds an agent definition by its unique identifier.
    /// </summary>
    /// <param name="agentId">Unique agent identifier.</param>
    /// <param name="baseDirectory">Optional base directory override.</param>
    /// <returns>The agent definition, or null when no match is found.</returns>
    public static AgentDefinition FindAgent(string agentId, string baseDirectory = null)
    {
        var registry = Load(baseDirectory);
        // The registry file is read and parsed again on every call. The match ignores case.
        return registry.Agents.FirstOrDefault(a => a.AgentId.Equals(agentId, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Finds a service definition by name.
    /// </summary>
    /// <param name="serviceName">The service name to seach for.</param>
    /// <param name="baseDirectory">Optional base directory override.</param>
    /// <returns>The service definition, or null when no match is found.</returns>
    public static ServiceDefinition FindService(string serviceName, string baseDirectory = null)
    {
        var registry = Load(baseDirectory);
        // The registry file is read and parsed again on every call. The match ignores case.
        return registry.Services.FirstOrDefault(s => s.Name.Equals(serviceName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Gets the equipment identifier from the global configuration.
    /// </summary>
    /// <param name="baseDirectory">Optional base directory override.</param>
    /// <param name="fallback">Fallback value when the ID cannot be loaded.</param>
    /// <returns>The equipment identifier string.</returns>
    public static string GetEquipmentId(string baseDirectory = null, string fallback = "TOOL-001")
    {
        var registry = Load(baseDirectory);
        // The fallback is used when the registry is empty (missing or unreadable file) or when
        // GlobalConfiguration or EquipmentId is null. An empty EquipmentId string is returned as
        // is.
        return registry.GlobalConfiguration?.EquipmentId ?? fallback;
    }
}

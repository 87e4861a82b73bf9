/*
 * Loads one process-wide configuration object from XML on first access and caches it. It tries, in
 * turn, a writable runtime file under ProgramDataRoot, the newest readable timestamped backup of
 * that file, a read-only template copied from the program-files folder, and finally built-in
 * defaults that are written back to disk. Loading, reloading and backup creation share the cached
 * fields under one lock, and the Config property is the entry point that triggers the first load.
 * Each Parse method queries the whole document by XPath for one section, accepting several element
 * layouts and falling back field by field to that section object's defaults. Backups are pruned to
 * a fixed count, and progress is written to a daily log file and the console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using SyleRen.Core.Constants;

namespace SyleRen.Core.Configuration
{
    /// <summary>
    /// Production-grade configuration reader with:
    /// - CommonApplicationData runtime persistence
    /// - Backup creation of the runtime configuration
    /// - Corruption resilience with automatic recovery
    /// - Template-based first-run initialization
    /// </summary>
    public static class ConfigReader
    {
        /// <summary>
        /// Guards loading, reloading and backup creation. A C# lock is reentrant, so when
        /// LoadConfiguration calls CreateBackup while already holding it on the same thread, the
        /// call does not block.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Cached result. It is null until the first load, and ReloadConfiguration sets it back to
        /// null before loading again.
        /// </summary>
        private static SdkConfiguration? _config;
        /// <summary>
        /// Holds either the runtime file path or the marker "(embedded defaults)" when the built-in
        /// configuration was used.
        /// </summary>
        private static string _loadedConfigPath = string.Empty;
        /// <summary>
        /// Local time of the last successful load. It stays DateTime.MinValue until a load
        /// completes.
        /// </summary>
        private static DateTime _lastLoaded = DateTime.MinValue;

        // Template config location (read-only, ships with app)
        private static readonly string TemplateConfigPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
            "GARNONEX",
            "SyleRen",
            "SyleRen.Config.template.xml"
        );

        // Root of the writable runtime config, backups and logs (tests point it at a temporary folder)
        internal static string ProgramDataRoot { get; set; } =
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        // Runtime config location (writable, persists across updates)
        private static string RuntimeConfigPath => Path.Combine(
            ProgramDataRoot,
            "GARNONEX",
            "SyleRen",
            "Config",
            "SyleRen_Config.xml"
        );

        // Backup directory for config versions
        private static string BackupDirectory => Path.Combine(
            ProgramDataRoot,
            "GARNONEX",
            "SyleRen",
            "Config",
            "Backups"
        );

        // Logs directory
        private static string LogsDirectory => Path.Combine(
            ProgramDataRoot,
            "GARNONEX",
            "SyleRen",
            "Logs"
        );

        /// <summary>
        /// Number of newest backup files CleanupOldBackups keeps. With 13 backups on disk, the 3
        /// oldest are deleted along with their .meta files.
        /// </summary>
        private const int MaxBackups = 10;

        /// <summary>
        /// Gets configuration with lazy loading and caching
        /// </summary>
        public static SdkConfiguration Config
        {
            // Double-checked lazy load: the unlocked test skips the lock once a configuration
            // exists, and only the first callers pay for taking it.
            get
            {
                // The field is copied to a local so the null test and the returned value refer to
                // the same object, even if a reload replaces the field in between.
                var config = _config;
                if (config == null)
                {
                    lock (_lock)
                    {
                        // Rechecked inside the lock because another thread may have finished
                        // loading while this one was waiting.
                        if (_config == null)
                        {
                            LoadConfiguration();
                        }
                        // Re-read under the lock so the caller gets the object that this thread,
                        // or the thread that held the lock before it, has just loaded.
                        config = _config;
                    }
                }
                // LoadConfiguration either leaves _config non-null or throws, so the
                // null-forgiving operator holds whenever this line is reached.
                return config!;
            }
        }

        /// <summary>
        /// Gets the path of the currently loaded configuration file
        /// </summary>
        public static string LoadedConfigPath => _loadedConfigPath;

        /// <summary>
        /// Gets when the configuration was last loaded
        /// </summary>
        public static DateTime LastLoaded => _lastLoaded;

        /// <summary>
        /// Forces a reload of configuration from disk
        /// </summary>
        public static void ReloadConfiguration()
        {
            // Clearing and loading under the same lock means Config callers that reach the lock
            // wait for the new object instead of starting a second load.
            lock (_lock)
            {
                _config = null;
                LoadConfiguration();
            }
        }

        /// <summary>
        /// Tries the sources in a fixed order and stops at the first one that parses: runtime file,
        /// newest readable backup, template copied over the runtime file, built-in defaults. It
        /// writes _config, _loadedConfigPath and _lastLoaded directly, and both of its callers hold
        /// _lock while it runs.
        /// </summary>
        private static void LoadConfiguration()
        {
            // Any exception that escapes the inner handlers is logged and rethrown wrapped in
            // InvalidOperationException, so Config and ReloadConfiguration surface a single
            // exception type for a failed load.
            try
            {
                // These lines are logged before EnsureDirectoriesExist runs. That works on a first
                // run because Log creates the logs folder itself.
                LogMessage("════════════════════════════════════════════════════════════");
                LogMessage("ConfigReader: Loading configuration...");
                LogMessage("════════════════════════════════════════════════════════════");

                // Ensure directories exist
                EnsureDirectoriesExist();

                // Priority 1: Load from CommonApplicationData (persisted runtime config)
                if (File.Exists(RuntimeConfigPath))
                {
                    LogMessage($"✓ Found runtime config: {RuntimeConfigPath}");
                    // The static field is passed as the out argument, so a failed parse leaves
                    // _config null before the next source is tried.
                    if (TryLoadFromPath(RuntimeConfigPath, out _config))
                    {
                        _loadedConfigPath = RuntimeConfigPath;
                        _lastLoaded = DateTime.Now;
                        LogMessage($"✅ SUCCESS: Loaded {_config!.Services.Count} services from runtime config");
                        // Only the first five service names are listed, and the trailing ellipsis
                        // is printed even when there are fewer than five.
                        LogMessage($"   Services loaded: {string.Join(", ", _config.Services.Take(5).Select(s => s.Name))}...");
                        return;
                    }
                    else
                    {
                        // A runtime file fails here only if it is not well-formed XML, has no root
                        // element, or makes a section parser throw. Missing sections alone do not
                        // cause a failure, because each parser falls back to its defaults.
                        LogWarning("⚠️ Runtime config exists but is corrupt - attempting recovery...");
                        // Try to recover from backup
                        if (TryRecoverFromBackup(out _config))
                        {
                            // By this point the recovered backup has already been copied over the
                            // runtime file, so the runtime path is the one reported.
                            _loadedConfigPath = RuntimeConfigPath;
                            _lastLoaded = DateTime.Now;
                            LogMessage("✅ Successfully recovered from backup");
                            return;
                        }
                        // Preserve the unreadable runtime config before it is replaced
                        CreateBackup("Unreadable runtime config preserved before replacement");
                    }
                }
                else
                {
                    // When there is no runtime file, recovery is skipped and control goes straight
                    // to the template.
                    LogMessage($"ℹ️ No runtime config found at: {RuntimeConfigPath}");
                }

                // Priority 2: Load from template and copy to runtime
                if (File.Exists(TemplateConfigPath))
                {
                    // The template is read from the program-files folder, not from under
                    // ProgramDataRoot. Redirecting ProgramDataRoot therefore changes where the
                    // template is copied to, but not where it is read from.
                    LogMessage($"✓ Found template config: {TemplateConfigPath}");
                    LogMessage("📋 First-run detected - copying template to ProgramData...");

                    try
                    {
                        // overwrite: true replaces any runtime file still present, including an
                        // unreadable one whose copy was just saved as a backup.
                        File.Copy(TemplateConfigPath, RuntimeConfigPath, overwrite: true);
                        LogMessage("✅ Template copied successfully");

                        // Now load the copied config
                        if (TryLoadFromPath(RuntimeConfigPath, out _config))
                        {
                            _loadedConfigPath = RuntimeConfigPath;
                            _lastLoaded = DateTime.Now;
                            LogMessage($"✅ SUCCESS: Loaded {_config!.Services.Count} services from template");
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed copy is only logged, and loading continues with the built-in
                        // defaults.
                        LogError($"Failed to copy template: {ex.Message}");
                    }
                }
                else
                {
                    // With neither a usable runtime file nor a template, the defaults below are
                    // the only remaining source.
                    LogWarning($"⚠️ No template found at: {TemplateConfigPath}");
                }

                // Priority 3: Create minimal defaults in memory only
                LogWarning("⚠️ Using embedded defaults - no configuration file available");
                // CreateDefaultConfiguration supplies two services and default-constructed objects
                // for every other section it sets.
                _config = CreateDefaultConfiguration();
                // The marker, not a file path, is reported even if the save below succeeds, so
                // LoadedConfigPath shows that this load did not come from a file.
                _loadedConfigPath = "(embedded defaults)";
                _lastLoaded = DateTime.Now;

                // Save these defaults to disk for future use
                try
                {
                    // Writing the defaults makes the next load take the runtime-file branch. They
                    // are written in the ServiceRegistry layout, which ParseServices reads through
                    // its second XPath.
                    SaveConfigurationToXml(_config, RuntimeConfigPath);
                    LogMessage("✅ Saved default configuration for future use");
                }
                catch (Exception ex)
                {
                    // A failed save does not fail the load; the in-memory defaults are still
                    // returned.
                    LogWarning($"Could not save defaults: {ex.Message}");
                }
            }
            catch (Exception ex)
            {
                // Only failures outside the per-source handlers reach this point, for example from
                // building the defaults.
                LogError($"❌ Fatal error loading configuration: {ex.Message}");
                throw new InvalidOperationException("Failed to load configuration", ex);
            }
        }

        /// <summary>
        /// Parses one file into a new configuration and returns true. It returns false with config
        /// null for a missing file, malformed XML, a document without a root element, or an
        /// exception from any section parser. Any well-formed document with a root succeeds, even
        /// one with none of the expected sections. It is used for the runtime file, the template
        /// copy and each backup candidate.
        /// </summary>
        private static bool TryLoadFromPath(string path, out SdkConfiguration? config)
        {
            config = null;
            try
            {
                if (!File.Exists(path))
                    return false;

                var doc = new XmlDocument();
                doc.Load(path);

                // A document with no root element is treated as unreadable, the same as a parse
                // error.
                if (doc.DocumentElement == null)
                {
                    LogWarning($"Invalid XML structure in: {path}");
                    return false;
                }

                // Each parser searches with // paths, so a section is found at any depth, and for
                // single-node sections the first match in document order wins. config is assigned
                // only after every parser has returned, so a throwing parser leaves it null.
                config = new SdkConfiguration
                {
                    Installation = ParseInstallation(doc),
                    Orchestrator = ParseOrchestrator(doc),
                    Services = ParseServices(doc),
                    Agents = ParseAgents(doc),
                    Ollama = ParseOllama(doc),
                    Databases = ParseDatabases(doc),
                    Logging = ParseLogging(doc),
                    Models = ParseModels(doc),
                    Timeouts = ParseTimeouts(doc),
                    Security = ParseSecurity(doc),
                    TaskRecommendations = ParseTaskRecommendations(doc)
                };

                return true;
            }
            catch (XmlException xmlEx)
            {
                // XmlException messages carry the line and position of the syntax error, which
                // makes a corrupt file easier to locate from the log.
                LogError($"XML parsing error in {path}: {xmlEx.Message}");
                return false;
            }
            catch (Exception ex)
            {
                LogError($"Error loading {path}: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Creates a timestamped backup of the current runtime configuration
        /// </summary>
        public static bool CreateBackup(string? reason = null)
        {
            // Takes _lock so a backup does not interleave with a load or reload.
            lock (_lock)
            {
                try
                {
                    // Writes nothing and returns false when there is no runtime file to copy.
                    if (!File.Exists(RuntimeConfigPath))
                    {
                        LogWarning("Cannot create backup - no runtime configuration exists");
                        return false;
                    }

                    // The backup folder may not exist yet if this is called before any load.
                    EnsureDirectoriesExist();

                    // Create backup filename with timestamp
                    var timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                    // The stamp is fixed width with the year first, so sorting these names as
                    // strings sorts them by time, which TryRecoverFromBackup and CleanupOldBackups
                    // depend on. Two backups made in the same second share a name, and the later
                    // one overwrites the earlier.
                    var backupFileName = $"SyleRen_Config_Backup_{timestamp}.xml";
                    var backupPath = Path.Combine(BackupDirectory, backupFileName);

                    // Copy current config to backup
                    File.Copy(RuntimeConfigPath, backupPath, overwrite: true);

                    // Add metadata comment to backup
                    var metadataPath = Path.ChangeExtension(backupPath, ".meta");
                    // The .meta sidecar has the same base name as the backup, so cleanup can find
                    // it with Path.ChangeExtension. A null reason is recorded as "Manual backup".
                    File.WriteAllText(metadataPath,
                        $"Backup Created: {DateTime.Now:yyyy-MM-dd HH:mm:ss}\n" +
                        $"Reason: {reason ?? "Manual backup"}\n" +
                        $"Original Path: {RuntimeConfigPath}\n");

                    LogMessage($"✅ Backup created: {backupFileName}");

                    // Cleanup old backups
                    CleanupOldBackups();

                    // Pruning problems are logged inside CleanupOldBackups and never turn this
                    // result to false.
                    return true;
                }
                catch (Exception ex)
                {
                    // Copy or write failures return false instead of throwing, so
                    // LoadConfiguration carries on after a failed preservation backup.
                    LogError($"Failed to create backup: {ex.Message}");
                    return false;
                }
            }
        }

        /// <summary>
        /// Attempts to recover configuration from the most recent valid backup
        /// </summary>
        private static bool TryRecoverFromBackup(out SdkConfiguration? config)
        {
            // Starting from null means a false result with no candidates leaves the caller's field
            // null.
            config = null;
            try
            {
                // No backup folder means nothing to recover from.
                if (!Directory.Exists(BackupDirectory))
                {
                    return false;
                }

                // Get all backups sorted by date (newest first)
                var backups = Directory.GetFiles(BackupDirectory, "SyleRen_Config_Backup_*.xml")
                    .OrderByDescending(f => f)
                    .ToList();

                // Checked separately so the log distinguishes an empty backup folder from one that
                // holds only unreadable files.
                if (!backups.Any())
                {
                    LogWarning("No backups available for recovery");
                    return false;
                }

                // Try each backup until we find a valid one
                foreach (var backup in backups)
                {
                    LogMessage($"Attempting recovery from: {Path.GetFileName(backup)}");
                    // Candidates are fully parsed newest first. The first one that parses is
                    // copied over the runtime file so the next load reads it directly. Candidates
                    // that fail are skipped, not deleted.
                    if (TryLoadFromPath(backup, out config))
                    {
                        // Restore the valid backup
                        File.Copy(backup, RuntimeConfigPath, overwrite: true);
                        LogMessage($"✅ Recovered from backup: {Path.GetFileName(backup)}");
                        return true;
                    }
                }

                // Every candidate was tried and none parsed, so the caller moves on to the
                // template.
                LogError("All backup files are corrupt");
                return false;
            }
            catch (Exception ex)
            {
                // An exception here, for example from the restoring copy, returns false and lets
                // the caller move on to the template.
                LogError($"Error during recovery: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Removes old backups keeping only the most recent ones
        /// </summary>
        private static void CleanupOldBackups()
        {
            // Only files matching the backup name pattern are counted, so .meta files and anything
            // else in the folder do not affect the limit.
            try
            {
                if (!Directory.Exists(BackupDirectory))
                    return;

                // Newest first, relying on the timestamped names sorting chronologically.
                var backups = Directory.GetFiles(BackupDirectory, "SyleRen_Config_Backup_*.xml")
                    .OrderByDescending(f => f)
                    .ToList();

                // Keep only MaxBackups
                var toDelete = backups.Skip(MaxBackups).ToList();

                // Each deletion is independent: a failure on one file is ignored, and the
                // remaining old backups are still attempted.
                foreach (var file in toDelete)
                {
                    try
                    {
                        File.Delete(file);
                        // Also delete metadata file if exists
                        var metaFile = Path.ChangeExtension(file, ".meta");
                        // The sidecar is deleted only if present, so backups without metadata are
                        // pruned too.
                        if (File.Exists(metaFile))
                            File.Delete(metaFile);

                        LogMessage($"Removed old backup: {Path.GetFileName(file)}");
                    }
                    catch { /* Ignore cleanup errors */ }
                }
            }
            catch (Exception ex)
            {
                // Listing failures are logged as warnings and never reach CreateBackup's result.
                LogWarning($"Error during backup cleanup: {ex.Message}");
            }
        }

        /// <summary>
        /// Creates the runtime config, backup and logs folders under ProgramDataRoot. Failures are
        /// logged, not thrown, so a later write into a missing folder fails in that write's own
        /// handler instead.
        /// </summary>
        private static void EnsureDirectoriesExist()
        {
            try
            {
                var dirs = new[]
                {
                    Path.GetDirectoryName(RuntimeConfigPath),
                    BackupDirectory,
                    LogsDirectory
                };

                // Path.GetDirectoryName can return null; the filter drops such entries before
                // CreateDirectory, which also creates any missing parent folders.
                foreach (var dir in dirs.Where(d => !string.IsNullOrEmpty(d)))
                {
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir!);
                    }
                }
            }
            catch (Exception ex)
            {
                LogError($"Failed to create directories: {ex.Message}");
            }
        }

        /// <summary>
        /// Each element that exists replaces the default, even with an empty string, while absent
        /// elements keep the InstallationConfig defaults. ParseServices, ParseDatabases and
        /// ParseLogging call this again to get the values for placeholder expansion.
        /// </summary>
        private static InstallationConfig ParseInstallation(XmlDocument doc)
        {
            var config = new InstallationConfig();
            var node = doc.SelectSingleNode("//Installation");
            if (node != null)
            {
                config.RootPath = GetNodeValue(node, "RootPath", config.RootPath);
                config.BuildConfiguration = GetNodeValue(node, "BuildConfiguration", config.BuildConfiguration);
                config.TargetFramework = GetNodeValue(node, "TargetFramework", config.TargetFramework);
                config.DataPath = GetNodeValue(node, "DataPath", config.DataPath);
                config.LogPath = GetNodeValue(node, "LogPath", config.LogPath);
            }
            return config;
        }

        /// <summary>
        /// Integer and boolean settings keep their defaults when the element is missing or its text
        /// does not parse. For example, &lt;Port&gt;abc&lt;/Port&gt; leaves the default port.
        /// </summary>
        private static OrchestratorConfig ParseOrchestrator(XmlDocument doc)
        {
            var config = new OrchestratorConfig();
            var node = doc.SelectSingleNode("//Orchestrator");
            if (node != null)
            {
                config.Port = GetIntValue(node, "Port", config.Port);
                config.HealthCheckIntervalSeconds = GetIntValue(node, "HealthCheckIntervalSeconds", config.HealthCheckIntervalSeconds);
                config.ServiceStartupTimeoutSeconds = GetIntValue(node, "ServiceStartupTimeoutSeconds", config.ServiceStartupTimeoutSeconds);
                config.MaxConcurrentStartups = GetIntValue(node, "MaxConcurrentStartups", config.MaxConcurrentStartups);
                // Booleans accept only "true" or "false" in any letter case; "1" or "yes" leaves
                // the default.
                config.AutoStartServices = GetBoolValue(node, "AutoStartServices", config.AutoStartServices);
                config.AutoRestartOnFailure = GetBoolValue(node, "AutoRestartOnFailure", config.AutoRestartOnFailure);
                config.MaxRestartAttempts = GetIntValue(node, "MaxRestartAttempts", config.MaxRestartAttempts);
                config.RestartDelaySeconds = GetIntValue(node, "RestartDelaySeconds", config.RestartDelaySeconds);
            }
            return config;
        }

        /// <summary>
        /// Builds the service list from one of two layouts: //Services/Service first, and
        /// //ServiceRegistry/Service only when the first has no matches. The two are never merged.
        /// Several fields accept either an element or an attribute form, and a bad service node is
        /// logged and skipped without stopping the rest.
        /// </summary>
        private static List<ServiceConfig> ParseServices(XmlDocument doc)
        {
            var services = new List<ServiceConfig>();
            // Supplies the values used to expand placeholders in each ExecutablePath.
            var installation = ParseInstallation(doc);

            // Try multiple XML structures to support different template formats
            // Format 1: <Services><Service> (NEW - matches actual template file structure)
            var serviceNodes = doc.SelectNodes("//Services/Service");
            
            // The second layout is consulted only when the first yields nothing.
            if (serviceNodes == null || serviceNodes.Count == 0)
            {
                // Format 2: <ServiceRegistry><Service> (OLD - direct child of root)
                serviceNodes = doc.SelectNodes("//ServiceRegistry/Service");
                if (serviceNodes != null && serviceNodes.Count > 0)
                {
                    LogMessage($"ℹ️ Found {serviceNodes.Count} services in //ServiceRegistry/Service (old format)");
                }
            }
            else
            {
                LogMessage($"✅ Found {serviceNodes.Count} services in //Services/Service (NEW template format)");
            }

            // An empty list rather than null is returned, so the service count logged by
            // LoadConfiguration still works when the XML has no services.
            if (serviceNodes == null || serviceNodes.Count == 0)
            {
                LogWarning("⚠️ No services found in XML. Checked both //Services/Service and //ServiceRegistry/Service");
                return services;
            }

            foreach (XmlNode serviceNode in serviceNodes)
            {
                try
                {
                    // A null default makes a missing Name element return null, which sends the
                    // lookup to the name attribute. The element wins when both exist.
                    var name = GetNodeValue(serviceNode, "Name", null);
                    if (string.IsNullOrEmpty(name))
                    {
                        // Try attribute format
                        name = GetAttributeValue(serviceNode, "name", "");
                    }

                    // A service with no name in either form, or an empty one, is dropped.
                    if (string.IsNullOrEmpty(name))
                    {
                        LogWarning("Skipping service with no name");
                        continue;
                    }

                    // Inner defaults are evaluated first, so priority comes from the
                    // StartupPriority element, then the priority attribute, then 3. For example,
                    // priority="2" together with <StartupPriority>1</StartupPriority> gives 1, and
                    // neither gives 3. AutoStart prefers the Enabled element over AutoStart and
                    // defaults to true. The health path prefers HealthCheckEndpoint over
                    // HealthEndpoint and defaults to "/health". Critical is read only from the
                    // attribute.
                    var service = new ServiceConfig
                    {
                        Name = name,
                        // Support both <StartupPriority> element and 'priority' attribute
                        Priority = GetIntValue(serviceNode, "StartupPriority", 
                                              GetIntAttribute(serviceNode, "priority", 3)),
                        Critical = GetBoolAttribute(serviceNode, "critical", false),
                        Port = GetIntValue(serviceNode, "Port", 0),
                        ExecutablePath = ReplacePlaceholders(GetNodeValue(serviceNode, "ExecutablePath", ""), installation),
                        HealthEndpoint = GetNodeValue(serviceNode, "HealthCheckEndpoint", 
                                                     GetNodeValue(serviceNode, "HealthEndpoint", "/health")),
                        AutoStart = GetBoolValue(serviceNode, "Enabled", 
                                                GetBoolValue(serviceNode, "AutoStart", true)),
                        Description = GetNodeValue(serviceNode, "Description", "")
                    };

                    // Parse dependencies from each service
                    var dependencyNodes = serviceNode.SelectNodes("Dependencies/Dependency");
                    // Dependency elements take precedence; the DependsOn list is read only when
                    // there are none.
                    if (dependencyNodes != null && dependencyNodes.Count > 0)
                    {
                        foreach (XmlNode depNode in dependencyNodes)
                        {
                            var depName = depNode.InnerText.Trim();
                            // Blank Dependency elements are ignored.
                            if (!string.IsNullOrEmpty(depName))
                            {
                                service.Dependencies.Add(depName);
                            }
                        }
                    }
                    else
                    {
                        // Support legacy DependsOn attribute or element
                        var dependsOn = GetNodeValue(serviceNode, "DependsOn", "");
                        if (!string.IsNullOrEmpty(dependsOn))
                        {
                            // "A, B," yields A and B: RemoveEmptyEntries drops the trailing empty
                            // piece, and Trim strips the spaces.
                            foreach (var dep in dependsOn.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                service.Dependencies.Add(dep.Trim());
                            }
                        }
                    }

                    // Services with the same name are kept as separate entries; nothing here
                    // checks uniqueness.
                    services.Add(service);
                    LogMessage($"   ✓ Loaded service: {service.Name} (Port {service.Port}, Priority {service.Priority})");
                }
                catch (Exception ex)
                {
                    // Only this node is lost; parsing continues with the next service.
                    LogWarning($"Error parsing service node: {ex.Message}");
                }
            }

            // Nodes were found, but every one was skipped or failed.
            if (services.Count == 0)
            {
                LogWarning("⚠️ No valid services were parsed from XML");
            }

            return services;
        }

        /// <summary>
        /// Reads agents only from //Agents/Agent, and each agent needs a Name element; there is no
        /// attribute fallback as there is for services. Unlike services, Enabled defaults to false
        /// and DisplayName defaults to the name, while AIPatterns and RequiredServices are kept as
        /// raw trimmed text.
        /// </summary>
        private static List<AgentConfig> ParseAgents(XmlDocument doc)
        {
            var agents = new List<AgentConfig>();
            
            // Agents are read only from the //Agents/Agent section
            var agentNodes = doc.SelectNodes("//Agents/Agent");
            
            if (agentNodes == null || agentNodes.Count == 0)
            {
                LogWarning("⚠️ No agents found in XML at //Agents/Agent");
                return agents;
            }

            LogMessage($"✅ Found {agentNodes.Count} agents in //Agents/Agent");

            foreach (XmlNode agentNode in agentNodes)
            {
                try
                {
                    // A null default makes a missing Name element return null, which the check
                    // below treats as no name.
                    var name = GetNodeValue(agentNode, "Name", null);
                    if (string.IsNullOrEmpty(name))
                    {
                        LogWarning("Skipping agent with no name");
                        continue;
                    }

                    var agent = new AgentConfig
                    {
                        Name = name,
                        DisplayName = GetNodeValue(agentNode, "DisplayName", name),
                        Description = GetNodeValue(agentNode, "Description", ""),
                        AssemblyPath = GetNodeValue(agentNode, "AssemblyPath", ""),
                        Enabled = GetBoolValue(agentNode, "Enabled", false),
                        AIPatterns = GetNodeValue(agentNode, "AIPatterns", ""),
                        RequiredServices = GetNodeValue(agentNode, "RequiredServices", ""),
                        Configuration = new Dictionary<string, string>()
                    };

                    // Parse Configuration section if it exists
                    var configNode = agentNode.SelectSingleNode("Configuration");
                    if (configNode != null)
                    {
                        // Only element children become entries, keyed by element name with trimmed
                        // text. Comments and text nodes are skipped, and a repeated element name
                        // overwrites the earlier value.
                        foreach (XmlNode childNode in configNode.ChildNodes)
                        {
                            if (childNode.NodeType == XmlNodeType.Element)
                            {
                                agent.Configuration[childNode.Name] = childNode.InnerText.Trim();
                            }
                        }
                    }

                    agents.Add(agent);
                    LogMessage($"   ✓ Loaded agent: {agent.Name} (Enabled: {agent.Enabled})");
                }
                catch (Exception ex)
                {
                    // Only this agent is lost; the loop goes on to the next node.
                    LogWarning($"Error parsing agent node: {ex.Message}");
                }
            }

            if (agents.Count == 0)
            {
                LogWarning("⚠️ No valid agents were parsed from XML");
            }
            else
            {
                // The second count comes from counting the enabled agents in the parsed list.
                LogMessage($"✅ Successfully parsed {agents.Count} agents ({agents.Count(a => a.Enabled)} enabled)");
            }

            return agents;
        }

        /// <summary>
        /// Reads the settings from the first of three layouts that exists and returns at once, so a
        /// later layout is ignored even if it holds fields the first lacks. Fields absent from the
        /// chosen layout keep the defaults.
        /// </summary>
        private static OllamaConfig ParseOllama(XmlDocument doc)
        {
            var config = new OllamaConfig();
            
            // Try NEW template format first: <SDKSettings><OllamaSettings>
            var sdkSettingsNode = doc.SelectSingleNode("//SDKSettings/OllamaSettings");
            if (sdkSettingsNode != null)
            {
                LogMessage("✅ Found Ollama config in //SDKSettings/OllamaSettings (NEW template format)");
                config.BaseUrl = GetNodeValue(sdkSettingsNode, "BaseUrl", config.BaseUrl);
                config.DefaultModel = GetNodeValue(sdkSettingsNode, "DefaultModel", config.DefaultModel);
                config.TimeoutSeconds = GetIntValue(sdkSettingsNode, "TimeoutSeconds", config.TimeoutSeconds);
                config.MaxRetries = GetIntValue(sdkSettingsNode, "MaxRetries", config.MaxRetries);
                return config;
            }
            
            // Try OLD format: <Models><OllamaServer>
            var modelsNode = doc.SelectSingleNode("//Models/OllamaServer");
            if (modelsNode != null)
            {
                LogMessage("ℹ️ Found Ollama config in //Models/OllamaServer (old format)");
                // In this layout the address element is named Endpoint rather than BaseUrl, and
                // the timeout is the seconds attribute of a Timeout child.
                config.BaseUrl = GetNodeValue(modelsNode, "Endpoint", config.BaseUrl);
                // GetIntAttribute accepts a null node, so a missing Timeout element keeps the
                // default instead of throwing.
                config.TimeoutSeconds = GetIntAttribute(modelsNode.SelectSingleNode("Timeout"), "seconds", config.TimeoutSeconds);
                config.DefaultModel = GetNodeValue(modelsNode, "DefaultModel", config.DefaultModel);
                config.MaxRetries = GetIntValue(modelsNode, "MaxRetries", config.MaxRetries);
                return config;
            }
            
            // Fallback to legacy <Ollama> section
            var legacyNode = doc.SelectSingleNode("//Ollama");
            if (legacyNode != null)
            {
                LogMessage("ℹ️ Found Ollama config in //Ollama (legacy format)");
                config.BaseUrl = GetNodeValue(legacyNode, "BaseUrl", config.BaseUrl);
                config.DefaultModel = GetNodeValue(legacyNode, "DefaultModel", config.DefaultModel);
                config.TimeoutSeconds = GetIntValue(legacyNode, "TimeoutSeconds", config.TimeoutSeconds);
                config.MaxRetries = GetIntValue(legacyNode, "MaxRetries", config.MaxRetries);
                return config;
            }
            
            // No layout matched, so the untouched defaults are returned.
            LogWarning("⚠️ No Ollama configuration found. Checked //SDKSettings/OllamaSettings, //Models/OllamaServer, and //Ollama");
            return config;
        }

        /// <summary>
        /// Each database value is passed through ReplacePlaceholders with the Installation values.
        /// For example, "{DataPath}\a.db" with DataPath ".\Data" becomes ".\Data\a.db". Defaults
        /// are expanded the same way when the Databases section exists but lacks an element; when
        /// the section is missing, they are returned unexpanded.
        /// </summary>
        private static DatabaseConfig ParseDatabases(XmlDocument doc)
        {
            var config = new DatabaseConfig();
            var installation = ParseInstallation(doc);
            var node = doc.SelectSingleNode("//Databases");
            
            if (node != null)
            {
                config.SecurityDatabase = ReplacePlaceholders(GetNodeValue(node, "SecurityDatabase", config.SecurityDatabase), installation);
                config.ModelDatabase = ReplacePlaceholders(GetNodeValue(node, "ModelDatabase", config.ModelDatabase), installation);
                config.KnowledgeDatabase = ReplacePlaceholders(GetNodeValue(node, "KnowledgeDatabase", config.KnowledgeDatabase), installation);
                config.TrainingDatabase = ReplacePlaceholders(GetNodeValue(node, "TrainingDatabase", config.TrainingDatabase), installation);
                config.AnalyticsDatabase = ReplacePlaceholders(GetNodeValue(node, "AnalyticsDatabase", config.AnalyticsDatabase), installation);
            }
            
            return config;
        }

        /// <summary>
        /// The level comes from the default attribute on LogLevel, otherwise from the LogLevel
        /// text. Only when there is no LogLevel element at all is the Level attribute of the
        /// LogLevels/Level entry whose Component is Services used. Paths, sizes and retention each
        /// try two element names before the default.
        /// </summary>
        private static LoggingConfig ParseLogging(XmlDocument doc)
        {
            var config = new LoggingConfig();
            var installation = ParseInstallation(doc);
            var node = doc.SelectSingleNode("//Logging");
            
            if (node != null)
            {
                // Support both <LogLevel>Debug</LogLevel> and <LogLevel default="Debug" /> formats
                var logLevelNode = node.SelectSingleNode("LogLevel");
                if (logLevelNode != null)
                {
                    // A null default makes a missing attribute return null, which falls through to
                    // the element text.
                    var levelAttr = GetAttributeValue(logLevelNode, "default", null);
                    if (!string.IsNullOrEmpty(levelAttr))
                    {
                        config.LogLevel = levelAttr;
                        LogMessage($"✅ Found LogLevel in attribute: {config.LogLevel}");
                    }
                    else
                        config.LogLevel = GetNodeValue(node, "LogLevel", config.LogLevel);
                }
                else
                {
                    // NEW format: <LogLevels><Level Component="Services" Level="Debug"/></LogLevels>
                    var servicesLogLevel = node.SelectSingleNode("LogLevels/Level[@Component='Services']");
                    // If this entry is also absent, the LoggingConfig default level stays.
                    if (servicesLogLevel != null)
                    {
                        config.LogLevel = GetAttributeValue(servicesLogLevel, "Level", config.LogLevel);
                        LogMessage($"✅ Found LogLevel in new format: {config.LogLevel}");
                    }
                }
                
                // Support both old and new path element names
                config.LogPath = ReplacePlaceholders(GetNodeValue(node, "LogPath", 
                                                    GetNodeValue(node, "LogDirectory", config.LogPath)), installation);
                // The first name wins when both are present, then the second, then the default.
                // For example, only <MaxLogSizeMB>50</MaxLogSizeMB> gives 50.
                config.MaxLogFileSizeMB = GetIntValue(node, "MaxLogFileSizeMB", 
                                                      GetIntValue(node, "MaxLogSizeMB", config.MaxLogFileSizeMB));
                config.RetainLogDays = GetIntValue(node, "RetainLogDays", 
                                                   GetIntValue(node, "RetentionDays", config.RetainLogDays));
                // These element values may be overridden by the Targets entries read next.
                config.EnableConsoleLogging = GetBoolValue(node, "EnableConsoleLogging", config.EnableConsoleLogging);
                config.EnableFileLogging = GetBoolValue(node, "EnableFileLogging", config.EnableFileLogging);
                
                // NEW template format: <Targets><Console enabled="true"/><File enabled="true"/></Targets>
                var consoleNode = node.SelectSingleNode("Targets/Console");
                // Targets are applied after the elements, so <Console enabled="false"/> wins over
                // <EnableConsoleLogging>true</EnableConsoleLogging>. A Targets entry without a
                // valid enabled attribute keeps the element value.
                if (consoleNode != null)
                {
                    config.EnableConsoleLogging = GetBoolAttribute(consoleNode, "enabled", config.EnableConsoleLogging);
                }
                
                var fileNode = node.SelectSingleNode("Targets/File");
                if (fileNode != null)
                {
                    config.EnableFileLogging = GetBoolAttribute(fileNode, "enabled", config.EnableFileLogging);
                }
            }
            
            return config;
        }

        /// <summary>
        /// The fast and detailed models are looked up independently, each preferring DualModel and
        /// falling back to the legacy location, so each model can come from a different layout. All
        /// values are attributes: name, averageResponseTime and maxTokens.
        /// </summary>
        private static ModelConfig ParseModels(XmlDocument doc)
        {
            var config = new ModelConfig();
            
            // Check //Models/DualModel/FastModel first
            var fastModelNode = doc.SelectSingleNode("//Models/DualModel/FastModel");
            if (fastModelNode != null)
            {
                LogMessage("✅ Found model config in //Models/DualModel (correct location)");
                config.FastModel = GetAttributeValue(fastModelNode, "name", config.FastModel);
                config.FastResponseTime = GetDoubleAttribute(fastModelNode, "averageResponseTime", config.FastResponseTime);
                config.FastMaxTokens = GetIntAttribute(fastModelNode, "maxTokens", config.FastMaxTokens);
            }
            else
            {
                // FALLBACK: Check legacy location //Models/FastModel
                fastModelNode = doc.SelectSingleNode("//Models/FastModel");
                if (fastModelNode != null)
                {
                    LogMessage("ℹ️ Found model config in //Models/FastModel (legacy format)");
                    config.FastModel = GetAttributeValue(fastModelNode, "name", config.FastModel);
                    config.FastResponseTime = GetDoubleAttribute(fastModelNode, "averageResponseTime", config.FastResponseTime);
                    config.FastMaxTokens = GetIntAttribute(fastModelNode, "maxTokens", config.FastMaxTokens);
                }
            }
            
            // Check //Models/DualModel/DetailedModel FIRST
            var detailedModelNode = doc.SelectSingleNode("//Models/DualModel/DetailedModel");
            if (detailedModelNode != null)
            {
                config.DetailedModel = GetAttributeValue(detailedModelNode, "name", config.DetailedModel);
                config.DetailedResponseTime = GetDoubleAttribute(detailedModelNode, "averageResponseTime", config.DetailedResponseTime);
                config.DetailedMaxTokens = GetIntAttribute(detailedModelNode, "maxTokens", config.DetailedMaxTokens);
            }
            else
            {
                // FALLBACK: Check legacy location //Models/DetailedModel
                detailedModelNode = doc.SelectSingleNode("//Models/DetailedModel");
                if (detailedModelNode != null)
                {
                    config.DetailedModel = GetAttributeValue(detailedModelNode, "name", config.DetailedModel);
                    config.DetailedResponseTime = GetDoubleAttribute(detailedModelNode, "averageResponseTime", config.DetailedResponseTime);
                    config.DetailedMaxTokens = GetIntAttribute(detailedModelNode, "maxTokens", config.DetailedMaxTokens);
                }
            }
            
            // Both variables hold the fallback lookup's result when the preferred location missed,
            // so this warns only when neither model was found in either place.
            if (fastModelNode == null && detailedModelNode == null)
            {
                LogWarning("⚠️ No model configuration found. Using defaults.");
            }
            
            return config;
        }

        /// <summary>
        /// Each timeout is the seconds attribute of a named child; for example, &lt;Request
        /// seconds="30"/&gt; gives 30. A missing child or attribute keeps the default, because
        /// GetIntAttribute accepts a null node.
        /// </summary>
        private static TimeoutConfig ParseTimeouts(XmlDocument doc)
        {
            var config = new TimeoutConfig();
            var node = doc.SelectSingleNode("//Timeouts");
            if (node != null)
            {
                config.Connection = GetIntAttribute(node.SelectSingleNode("Connection"), "seconds", config.Connection);
                config.Request = GetIntAttribute(node.SelectSingleNode("Request"), "seconds", config.Request);
                config.HealthCheck = GetIntAttribute(node.SelectSingleNode("HealthCheck"), "seconds", config.HealthCheck);
                config.ServiceStartup = GetIntAttribute(node.SelectSingleNode("ServiceStartup"), "seconds", config.ServiceStartup);
            }
            return config;
        }

        /// <summary>
        /// Element values replace defaults by the same rules as the other sections: an empty string
        /// element sets "", and an unparsable number keeps the default.
        /// </summary>
        private static SecurityConfig ParseSecurity(XmlDocument doc)
        {
            var config = new SecurityConfig();
            var node = doc.SelectSingleNode("//Security");
            if (node != null)
            {
                config.JwtSecretKey = GetNodeValue(node, "JwtSecretKey", config.JwtSecretKey);
                config.JwtExpiryHours = GetIntValue(node, "JwtExpiryHours", config.JwtExpiryHours);
                config.RefreshTokenExpiryDays = GetIntValue(node, "RefreshTokenExpiryDays", config.RefreshTokenExpiryDays);
                config.MaxFailedLoginAttempts = GetIntValue(node, "MaxFailedLoginAttempts", config.MaxFailedLoginAttempts);
                config.AccountLockoutMinutes = GetIntValue(node, "AccountLockoutMinutes", config.AccountLockoutMinutes);
            }
            return config;
        }

        /// <summary>
        /// Maps each Task's name attribute to its model attribute. Entries missing either attribute
        /// are skipped, and a repeated name keeps the last model.
        /// </summary>
        private static Dictionary<string, string> ParseTaskRecommendations(XmlDocument doc)
        {
            var recommendations = new Dictionary<string, string>();
            var taskNodes = doc.SelectNodes("//TaskRecommendations/Task");
            
            if (taskNodes != null)
            {
                foreach (XmlNode taskNode in taskNodes)
                {
                    var name = GetAttributeValue(taskNode, "name", null);
                    var model = GetAttributeValue(taskNode, "model", null);
                    if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(model))
                    {
                        recommendations[name] = model;
                    }
                }
            }
            
            return recommendations;
        }

        // Helper methods for XML parsing

        private static string GetNodeValue(XmlNode parent, string xpath, string? defaultValue)
        {
            var node = parent.SelectSingleNode(xpath);
            // Returns the trimmed text of the first match. An element that exists but is empty
            // gives "", not the default. With a null default, a missing node returns null despite
            // the return type, which callers use to detect absence.
            return node?.InnerText?.Trim() ?? defaultValue ?? null!;
        }

        private static int GetIntValue(XmlNode parent, string xpath, int defaultValue)
        {
            var value = GetNodeValue(parent, xpath, null);
            // int.TryParse fails on null, empty or non-numeric text such as "8080x", and the
            // default is returned in those cases.
            return int.TryParse(value, out int result) ? result : defaultValue;
        }

        private static bool GetBoolValue(XmlNode parent, string xpath, bool defaultValue)
        {
            var value = GetNodeValue(parent, xpath, null);
            // bool.TryParse accepts "true" or "false" in any letter case, with surrounding white
            // space; anything else gives the default.
            return bool.TryParse(value, out bool result) ? result : defaultValue;
        }

        private static string GetAttributeValue(XmlNode? node, string attributeName, string? defaultValue)
        {
            // A null node, a node without attributes, or a missing attribute all yield the
            // default. Unlike GetNodeValue, the value is not trimmed.
            return node?.Attributes?[attributeName]?.Value ?? defaultValue ?? null!;
        }

        private static int GetIntAttribute(XmlNode? node, string attributeName, int defaultValue)
        {
            var value = GetAttributeValue(node, attributeName, null);
            // Attribute text is parsed the same way as element text in GetIntValue.
            return int.TryParse(value, out int result) ? result : defaultValue;
        }

        private static bool GetBoolAttribute(XmlNode? node, string attributeName, bool defaultValue)
        {
            var value = GetAttributeValue(node, attributeName, null);
            return bool.TryParse(value, out bool result) ? result : defaultValue;
        }

        private static double GetDoubleAttribute(XmlNode? node, string attributeName, double defaultValue)
        {
            var value = GetAttributeValue(node, attributeName, null);
            // double.TryParse uses the current culture's number format, so the decimal separator
            // accepted depends on the machine's settings.
            return double.TryParse(value, out double result) ? result : defaultValue;
        }

        private static string ReplacePlaceholders(string path, InstallationConfig installation)
        {
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(path))
                return path;

            // Replacement is literal, case-sensitive and done in the order shown. For example,
            // "{RootPath}\bin\{BuildConfiguration}" with RootPath "C:\App" and BuildConfiguration
            // "Release" becomes "C:\App\bin\Release". Unknown tokens are left as they are.
            return path
                .Replace("{RootPath}", installation.RootPath)
                .Replace("{BuildConfiguration}", installation.BuildConfiguration)
                .Replace("{TargetFramework}", installation.TargetFramework)
                .Replace("{DataPath}", installation.DataPath)
                .Replace("{LogPath}", installation.LogPath);
        }

        private static string GetExecutingDirectory()
        {
            // Uses the entry assembly's folder, then this assembly's folder when the entry
            // assembly is null or yields no directory, then the current directory.
            return Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location)
                ?? Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)
                ?? Environment.CurrentDirectory;
        }

        private static string GetSdkDirectory()
        {
            var location = Assembly.GetExecutingAssembly().Location;
            // Folder of the assembly containing this class, or the current directory when none can
            // be derived.
            return Path.GetDirectoryName(location) ?? Environment.CurrentDirectory;
        }

        /// <summary>
        /// Walks upward from the executing directory until a folder containing SyleRen.sln is
        /// found. Started from X\src\App\bin\Debug with the solution in X, it returns X.
        /// </summary>
        private static string GetSolutionRoot()
        {
            var currentDir = GetExecutingDirectory();
            
            while (currentDir != null)
            {
                if (File.Exists(Path.Combine(currentDir, "SyleRen.sln")))
                {
                    return currentDir;
                }
                
                var parent = Directory.GetParent(currentDir);
                // GetParent returns null at the root of the drive, which ends the loop.
                currentDir = parent?.FullName;
            }
            
            // No solution file was found above the executable, so its own folder is used.
            return GetExecutingDirectory();
        }

        /// <summary>
        /// RootPath comes from the solution search, while the data and log paths are relative, so
        /// they resolve against the current directory. Service ports come from the ServicePorts
        /// constants, and Agents is not assigned here.
        /// </summary>
        private static SdkConfiguration CreateDefaultConfiguration()
        {
            return new SdkConfiguration
            {
                Installation = new InstallationConfig
                {
                    RootPath = GetSolutionRoot(),
                    BuildConfiguration = "Debug",
                    TargetFramework = "net8.0",
                    DataPath = ".\\Data",
                    LogPath = ".\\Logs"
                },
                Orchestrator = new OrchestratorConfig(),
                Services = new List<ServiceConfig>
                {
                    new ServiceConfig { Name = "SecurityService", Port = ServicePorts.SecurityService, Priority = 1, Critical = true, HealthEndpoint = "/health", AutoStart = true, Description = "Authentication and authorization service" },
                    new ServiceConfig { Name = "ModelService", Port = ServicePorts.ModelService, Priority = 4, Critical = true, HealthEndpoint = "/health", AutoStart = true, Description = "AI model management and inference" }
                },
                Ollama = new OllamaConfig(),
                Databases = new DatabaseConfig(),
                Logging = new LoggingConfig(),
                Models = new ModelConfig(),
                Timeouts = new TimeoutConfig(),
                Security = new SecurityConfig(),
                TaskRecommendations = new Dictionary<string, string>()
            };
        }

        /// <summary>
        /// Writes only a subset: the five installation paths, two orchestrator values, and the
        /// services in the ServiceRegistry layout. name, priority and critical are written as
        /// attributes and the rest as elements, which ParseServices reads back through its second
        /// XPath and attribute fallbacks. Dependencies and all other sections are not written, so a
        /// reload fills them from class defaults.
        /// </summary>
        private static void SaveConfigurationToXml(SdkConfiguration config, string path)
        {
            var doc = new XmlDocument();
            var root = doc.CreateElement("SyleRenConfig");
            doc.AppendChild(root);

            // Add installation section
            var installationNode = doc.CreateElement("Installation");
            AddElement(doc, installationNode, "RootPath", config.Installation.RootPath);
            AddElement(doc, installationNode, "BuildConfiguration", config.Installation.BuildConfiguration);
            AddElement(doc, installationNode, "TargetFramework", config.Installation.TargetFramework);
            AddElement(doc, installationNode, "DataPath", config.Installation.DataPath);
            AddElement(doc, installationNode, "LogPath", config.Installation.LogPath);
            root.AppendChild(installationNode);

            // Add orchestrator section
            var orchestratorNode = doc.CreateElement("Orchestrator");
            AddElement(doc, orchestratorNode, "Port", config.Orchestrator.Port.ToString());
            AddElement(doc, orchestratorNode, "HealthCheckIntervalSeconds", config.Orchestrator.HealthCheckIntervalSeconds.ToString());
            root.AppendChild(orchestratorNode);

            // Add services section
            var registryNode = doc.CreateElement("ServiceRegistry");
            foreach (var service in config.Services)
            {
                var serviceNode = doc.CreateElement("Service");
                serviceNode.SetAttribute("name", service.Name);
                serviceNode.SetAttribute("priority", service.Priority.ToString());
                // Booleans are written as "true" or "false", which bool.TryParse reads back.
                serviceNode.SetAttribute("critical", service.Critical.ToString().ToLower());
                AddElement(doc, serviceNode, "Port", service.Port.ToString());
                AddElement(doc, serviceNode, "ExecutablePath", service.ExecutablePath);
                AddElement(doc, serviceNode, "HealthEndpoint", service.HealthEndpoint);
                AddElement(doc, serviceNode, "AutoStart", service.AutoStart.ToString().ToLower());
                AddElement(doc, serviceNode, "Description", service.Description);
                registryNode.AppendChild(serviceNode);
            }
            root.AppendChild(registryNode);

            // Ensure directory exists and save
            EnsureDirectoriesExist();
            // XmlDocument.Save overwrites an existing file. Exceptions propagate to the caller,
            // which LoadConfiguration logs as a warning.
            doc.Save(path);
        }

        private static void AddElement(XmlDocument doc, XmlElement parent, string name, string value)
        {
            // Setting InnerText below escapes XML special characters, so a value containing & or <
            // is stored as text.
            var element = doc.CreateElement(name);
            element.InnerText = value;
            parent.AppendChild(element);
        }

        private static void LogMessage(string message)
        {
            Log("INFO", message);
        }

        private static void LogWarning(string message)
        {
            Log("WARN", message);
        }

        private static void LogError(string message)
        {
            Log("ERROR", message);
        }

        /// <summary>
        /// Appends one line to a log file named by the local date, then echoes it to the console.
        /// The folder is created here because logging starts before EnsureDirectoriesExist runs.
        /// </summary>
        private static void Log(string level, string message)
        {
            try
            {
                if (!Directory.Exists(LogsDirectory))
                    Directory.CreateDirectory(LogsDirectory);

                // The date in the name changes at local midnight, giving one file per day.
                var logFile = Path.Combine(LogsDirectory, $"ConfigReader_{DateTime.Now:yyyyMMdd}.log");
                var logEntry = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{level}] {message}\n";
                
                // A failure here or in the console write is swallowed by the catch below, so
                // logging never interrupts loading or backups.
                File.AppendAllText(logFile, logEntry);
                Console.WriteLine($"[ConfigReader] {logEntry.TrimEnd()}");
            }
            catch
            {
                // Silently fail if logging fails
            }
        }
    }
}

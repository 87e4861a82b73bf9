/*
 * Reads equipment profiles from JSON files named after the profile ID and caches each result in
 * memory under one lock. LoadProfile first checks the cache, then reads and deserializes the file.
 * If the file is missing, fails to parse or deserializes to null, it builds a fixed generic
 * profile and caches that under the requested ID. ReloadProfile evicts one entry so the next
 * LoadProfile goes back to disk. GetAvailableProfiles lists the file names on disk and never
 * touches the cache.
 */
namespace SyleRen.Core.Services
{
    using System.Text.Json;
    using Microsoft.Extensions.Logging;
    using SyleRen.Core.Models.Equipment;

    /// <summary>
    /// Loads and manages equipment profiles from JSON files.
    /// Supports caching for performance and hot reloading for development.
    /// </summary>
    public class EquipmentProfileLoader
    {
        private readonly ILogger<EquipmentProfileLoader> _logger;
        private readonly string _profileDirectory;
        /// <summary>
        /// Guards every read and write of _cachedProfiles, because Dictionary is not safe for
        /// concurrent use.
        /// </summary>
        private readonly object _cacheLock = new();
        private readonly Dictionary<string, EquipmentProfile> _cachedProfiles = new();

        public EquipmentProfileLoader(ILogger<EquipmentProfileLoader> logger, string? profileDirectory = null)
        {
            _logger = logger;
            // The default is resolved relative to the application's base directory and then goes
            // up one level from it.
            _profileDirectory = profileDirectory ?? Path.Combine(AppContext.BaseDirectory, "../Data/Equipment/Profiles");
            _logger.LogInformation("📋 EquipmentProfileLoader initialized: {Directory}", _profileDirectory);
        }

        /// <summary>
        /// Load an equipment profile by ID, with fallback to generic profile.
        /// </summary>
        public EquipmentProfile LoadProfile(string profileId)
        {
            // The whole load runs under the lock, file I/O included, so concurrent loads are
            // serialized. A second caller for the same ID finds the entry the first one cached.
            lock (_cacheLock)
            {
                // Uses the default ordinal, case-sensitive comparer, so "EFEM" and "efem" are
                // cached as separate entries.
                if (_cachedProfiles.TryGetValue(profileId, out var cached))
                {
                    _logger.LogDebug("📋 Loaded profile from cache: {ProfileId}", profileId);
                    return cached;
                }

                // The ID becomes the file name directly: "efem" maps to <directory>/efem.json.
                var filePath = Path.Combine(_profileDirectory, $"{profileId}.json");
                
                if (File.Exists(filePath))
                {
                    try
                    {
                        var json = File.ReadAllText(filePath);
                        var loadedProfile = JsonSerializer.Deserialize<EquipmentProfile>(json, new JsonSerializerOptions
                        {
                            PropertyNameCaseInsensitive = true,
                            ReadCommentHandling = JsonCommentHandling.Skip
                        });
                        
                        // A file containing only the JSON literal null deserializes to null and
                        // falls through to the generic profile.
                        if (loadedProfile != null)
                        {
                            _cachedProfiles[profileId] = loadedProfile;
                            _logger.LogInformation("✅ Loaded equipment profile: {ProfileId} ({DisplayName})", profileId, loadedProfile.DisplayName);
                            return loadedProfile;
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged and swallowed, and control falls through to the
                        // generic fallback below.
                        _logger.LogError(ex, "❌ Failed to load profile {ProfileId}, using generic", profileId);
                    }
                }
                else
                {
                    _logger.LogWarning("⚠️ Profile file not found: {ProfilePath}, using generic", filePath);
                }

                // Fallback to generic profile
                var genericProfile = GetGenericProfile();
                // The fallback is cached under the requested ID, so later calls return generic
                // without checking disk again until ReloadProfile evicts it.
                _cachedProfiles[profileId] = genericProfile;
                return genericProfile;
            }
        }

        /// <summary>
        /// Reload a profile (for hot reload support).
        /// </summary>
        public void ReloadProfile(string profileId)
        {
            lock (_cacheLock)
            {
                // Removing an ID that is not cached does nothing. Only the cache is cleared here;
                // the file is read again on the next LoadProfile.
                _cachedProfiles.Remove(profileId);
                _logger.LogInformation("🔄 Cleared cache for profile: {ProfileId}", profileId);
            }
        }

        /// <summary>
        /// Get all available profile IDs.
        /// </summary>
        public List<string> GetAvailableProfiles()
        {
            // "generic" is returned only when the directory is missing. An existing but empty
            // directory yields an empty list.
            if (!Directory.Exists(_profileDirectory))
            {
                _logger.LogWarning("⚠️ Profile directory not found: {Directory}", _profileDirectory);
                return new List<string> { "generic" };
            }

            // Searches only the top level. Names without the extension line up with the IDs that
            // LoadProfile expects.
            var profiles = Directory.GetFiles(_profileDirectory, "*.json")
                .Select(f => Path.GetFileNameWithoutExtension(f))
                .ToList();

            _logger.LogInformation("📋 Found {Count} equipment profiles", profiles.Count);
            return profiles;
        }

        /// <summary>
        /// Get generic profile as fallback.
        /// </summary>
        private EquipmentProfile GetGenericProfile()
        {
            // Builds a new instance on each call, so every ID that falls back gets its own object,
            // and changing one does not affect another.
            return new EquipmentProfile
            {
                ProfileId = "generic",
                DisplayName = "Generic Equipment Profile",
                Domain = "Generic",
                Description = "Generic profile that works for any semiconductor equipment",
                EquipmentTypes = new List<string> { "Generic" },
                Safety = new SafetyComponents
                {
                    MaterialHandlerTerm = "material handler",
                    MaterialHandlerWarning = "⚠️ SAFETY: Maintain safe distance from equipment during operation. Always verify E-Stop is accessible.",
                    MaterialHandlerKeywords = new List<string> { "handler", "transfer", "move", "pick", "place", "transport", "convey" },
                    DangerousCommandKeywords = new List<string> { "copy", "save", "delete", "erase", "overwrite", "flash", "firmware", "backup", "restore", "format" },
                    HardwareKeywords = new List<string> { "disassemble", "reassemble", "replace", "install", "remove", "adjustment", "calibration", "alignment" },
                    TeachingTips = new List<string> { "Verify system is in safe mode before making changes", "Document original values" },
                    ParameterChangeTips = new List<string> { "Document original values before changes", "Test in non-production mode first" }
                },
                Components = new ComponentTerminology
                {
                    MaterialHandling = new List<string> { "handler", "transfer system", "transport system" },
                    MaterialContainers = new List<string> { "carrier", "container", "loadport", "port" },
                    ControlSystems = new List<string> { "controller", "control system", "terminal", "HMI", "interface" }
                },
                Process = new ProcessTerminology
                {
                    MaterialTerm = "material",
                    RecipeTerms = new List<string> { "recipe", "program", "process", "routine", "procedure" },
                    MaintenanceTerms = new List<string> { "maintenance", "service", "PM", "preventive maintenance", "calibration", "inspection" }
                },
                TopicRelationships = new Dictionary<string, List<string>>
                {
                    ["system commands"] = new List<string> { "parameters", "configuration", "settings", "operation" },
                    ["maintenance"] = new List<string> { "calibration", "inspection", "service", "troubleshooting" },
                    ["operation"] = new List<string> { "startup", "shutdown", "process control", "monitoring" }
                },
                ImportantTerms = new List<string>
                {
                    "parameter", "configuration", "setting", "calibration", "alignment",
                    "maintenance", "service", "inspection", "troubleshooting", "process",
                    "recipe", "program", "routine", "E-Stop", "emergency stop", "interlock",
                    "safety", "firmware", "software", "update", "backup", "restore"
                },
                Abbreviations = new Dictionary<string, string>
                {
                    ["PM"] = "Preventive Maintenance",
                    ["HMI"] = "Human Machine Interface",
                    ["PLC"] = "Programmable Logic Controller",
                    ["I/O"] = "Input/Output"
                }
            };
        }
    }
}

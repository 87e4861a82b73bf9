/*
 * Keeps an in-memory table of SECS-II message descriptions, keyed by (stream, function), that is
 * loaded once from a JSON file in a data directory. On first Initialize the live file is created
 * from a seed document, or has missing seed entries merged into it, unless readOnly is set. The
 * seed comes from a file beside the application or from an embedded resource. Every read and write
 * of the shared state happens under one lock, and after the first successful Initialize later
 * calls do nothing.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace FactoryHostBackEnd.Helpers
{
    /// <summary>
    /// Local SECS-II message descriptions stored as message-descriptions.json in the data directory.
    /// Initial content is imported from an offline seed file (or the embedded seed) on first use.
    /// </summary>
    public static class MessageDescriptionCatalog
    {
        /// <summary>
        /// Name of the live file, which is edited in place and created inside the data directory.
        /// </summary>
        private const string DataFileName = "message-descriptions.json";
        private const string SeedFileName = "message-descriptions.seed.json";
        /// <summary>
        /// Shared by load and save. Property names are read case-insensitively, and null properties
        /// are left out of written files.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            WriteIndented = true,
            PropertyNameCaseInsensitive = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };

        /// <summary>
        /// Guards Descriptions, _initialized and _dataFilePath.
        /// </summary>
        private static readonly object Gate = new();
        /// <summary>
        /// Holds trimmed, non-blank descriptions. When the file has duplicate keys, the later entry
        /// overwrites the earlier one.
        /// </summary>
        private static readonly Dictionary<(int Stream, int Function), string> Descriptions = new();
        /// <summary>
        /// Set only at the end of a successful Initialize, so a call that throws partway leaves it
        /// false and a later call retries.
        /// </summary>
        private static bool _initialized;
        private static string? _dataFilePath;

        public static string? DataFilePath
        {
            get { lock (Gate) return _dataFilePath; }
        }

        /// <summary>
        /// The first successful call decides the directory. Later calls return at once, even if
        /// they pass a different directory.
        /// </summary>
        public static void Initialize(string dataDirectory, bool readOnly = false)
        {
            if (string.IsNullOrWhiteSpace(dataDirectory))
                throw new ArgumentException("Data directory is required.", nameof(dataDirectory));

            lock (Gate)
            {
                if (_initialized) return;

                Directory.CreateDirectory(dataDirectory);
                _dataFilePath = Path.Combine(dataDirectory, DataFileName);

                // When no seed is found, or it can't be parsed, the seed is an empty document.
                var seedPath = ResolveSeedPath();
                var seed = LoadDocument(seedPath) ?? CreateEmptyDocument();

                // A live file that exists but fails to parse is not overwritten: the seed is used
                // in memory only. The seed is written to disk only when no live file exists and
                // readOnly is false.
                var liveExists = File.Exists(_dataFilePath);
                var live = liveExists ? LoadDocument(_dataFilePath) : null;
                if (live is null)
                {
                    if (!readOnly && !liveExists)
                        SaveDocument(_dataFilePath, seed);
                    live = seed;
                }
                else if (!readOnly && MergeMissingFromSeed(live, seed))
                {
                    // Merging only adds keys the live file lacks, so local edits to existing
                    // descriptions are kept.
                    SaveDocument(_dataFilePath, live);
                }

                Descriptions.Clear();
                foreach (var entry in live.Entries ?? new List<MessageDescriptionEntry>())
                {
                    if (string.IsNullOrWhiteSpace(entry.Description)) continue;
                    Descriptions[(entry.Stream, entry.Function)] = entry.Description.Trim();
                }

                _initialized = true;
            }
        }

        /// <summary>
        /// Returns null for unknown pairs, and before any Initialize because the table is still
        /// empty.
        /// </summary>
        public static string? TryGet(int stream, int function)
        {
            lock (Gate)
            {
                return Descriptions.TryGetValue((stream, function), out var description)
                    ? description
                    : null;
            }
        }

        /// <summary>
        /// Checks the flag under the lock, then releases it. Initialize checks again, so concurrent
        /// callers simply return.
        /// </summary>
        internal static void EnsureInitializedForLookup()
        {
            lock (Gate)
            {
                if (_initialized) return;
            }

            // Used only when no data directory has been given: this falls back to a per-user
            // folder under LocalApplicationData.
            var fallback = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GarnoNex", "SECSHost", "data");
            Initialize(fallback);
        }

        /// <summary>
        /// Returns true only when at least one seed entry was added. Only then is the list
        /// re-sorted by stream and then function.
        /// </summary>
        private static bool MergeMissingFromSeed(MessageDescriptionDocument live, MessageDescriptionDocument seed)
        {
            live.Entries ??= new List<MessageDescriptionEntry>();
            seed.Entries ??= new List<MessageDescriptionEntry>();

            var existing = new HashSet<(int, int)>(live.Entries.Select(e => (e.Stream, e.Function)));
            var changed = false;
            foreach (var entry in seed.Entries)
            {
                var key = (entry.Stream, entry.Function);
                if (existing.Contains(key)) continue;
                live.Entries.Add(entry);
                changed = true;
            }

            if (changed)
            {
                live.Entries = live.Entries
                    .OrderBy(e => e.Stream)
                    .ThenBy(e => e.Function)
                    .ToList();
            }

            return changed;
        }

        /// <summary>
        /// Looks for the seed first in a Data subfolder, then in the application base folder, then
        /// in the embedded resources.
        /// </summary>
        private static string? ResolveSeedPath()
        {
            var basePath = Path.Combine(AppContext.BaseDirectory, "Data", SeedFileName);
            if (File.Exists(basePath))
                return basePath;

            var inApp = Path.Combine(AppContext.BaseDirectory, SeedFileName);
            if (File.Exists(inApp))
                return inApp;

            return ExtractEmbeddedSeed();
        }

        /// <summary>
        /// The first manifest resource whose name ends with the seed file name is copied to a fixed
        /// temp path, replacing any earlier copy. If the resource stream can't be opened, the
        /// result is null.
        /// </summary>
        private static string? ExtractEmbeddedSeed()
        {
            var assembly = typeof(MessageDescriptionCatalog).Assembly;
            foreach (var resourceName in assembly.GetManifestResourceNames())
            {
                if (!resourceName.EndsWith(SeedFileName, StringComparison.OrdinalIgnoreCase)) continue;

                var tempPath = Path.Combine(Path.GetTempPath(), "GarnoNex.SECSHost." + SeedFileName);
                using var stream = assembly.GetManifestResourceStream(resourceName);
                if (stream is null) return null;
                using var fs = File.Create(tempPath);
                stream.CopyTo(fs);
                return tempPath;
            }

            return null;
        }

        /// <summary>
        /// A missing path, a read error or invalid JSON all return null, so callers treat them the
        /// same as having no file.
        /// </summary>
        private static MessageDescriptionDocument? LoadDocument(string? path)
        {
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                return null;

            try
            {
                var json = File.ReadAllText(path);
                return JsonSerializer.Deserialize<MessageDescriptionDocument>(json, JsonOptions);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The full JSON is written to a ".tmp" file first. It is copied over an existing target,
        /// or moved into place when the target doesn't exist yet.
        /// </summary>
        private static void SaveDocument(string path, MessageDescriptionDocument document)
        {
            var tempPath = path + ".tmp";
            var json = JsonSerializer.Serialize(document, JsonOptions);
            File.WriteAllText(tempPath, json);

            if (File.Exists(path))
            {
                using var source = new FileStream(tempPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                using var destination = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read);
                source.CopyTo(destination);
            }
            else
            {
                File.Move(tempPath, path);
            }

            // Deleting the leftover temp file is best effort: failures are ignored because the
            // target already holds the data.
            try
            {
                if (File.Exists(tempPath))
                    File.Delete(tempPath);
            }
            catch
            {
            }
        }

        private static MessageDescriptionDocument CreateEmptyDocument() => new()
        {
            Version = 1,
            Source = "Built-in offline SECS-II message catalog. Edit locally — no network access required.",
            Entries = new List<MessageDescriptionEntry>()
        };

        public sealed class MessageDescriptionDocument
        {
            public int Version { get; set; } = 1;
            public string Source { get; set; } = string.Empty;
            public List<MessageDescriptionEntry> Entries { get; set; } = new();
        }

        public sealed class MessageDescriptionEntry
        {
            public int Stream { get; set; }
            public int Function { get; set; }
            public string Description { get; set; } = string.Empty;
        }
    }
}

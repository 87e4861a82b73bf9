/*
 * Keeps four lists (connections, messages, message templates, scripts) in memory and mirrors each
 * one to its own indented JSON file in a single directory. The constructor loads every file once,
 * and later reads come from the in-memory lists under one shared monitor `_gate`. Each write
 * re-serialises the whole affected list and replaces the file on disk. Disk access is serialised
 * across processes by a named mutex, and replacement goes through a temp file with retries.
 * Connections and messages are returned as copies, while templates and scripts are exposed as live
 * lists for code that takes `_gate` itself.
 */
using System.Text.Json;
using FactoryHostBackEnd.Models;

namespace FactoryHostBackEnd.Database
{
    /// <summary>
    /// JSON-file drop-in replacement for the EF Core AppDbContext.
    ///
    /// * Table → file mapping (one JSON array per file):
    ///       SECSConnections            → connections.json
    ///       SECSMessages                → messages.json
    ///       SECSMessageTemplates         → templates.json
    ///       Scripts                      → scripts.json
    /// * Every mutating method re-serialises the full list under a cross-process lock.
    /// * All dates are kept as UTC (DateTime.UtcNow / the value the model already carries).
    /// </summary>
    public sealed class JsonDataStore
    {
        private readonly string _dir;
        /// <summary>
        /// When true, Save returns without touching disk, but in-memory changes still apply for the
        /// lifetime of this instance.
        /// </summary>
        private readonly bool _readOnly;
        private readonly List<SECSConnection> _connections;
        private readonly List<SECSMessage> _messages;
        private readonly List<SECSMessageTemplate> _templates;
        private readonly List<FactoryHostBackEnd.Models.Script> _scripts;

        private const string ConnectionsFile = "connections.json";
        private const string MessagesFile    = "messages.json";
        private const string TemplatesFile   = "templates.json";
        private const string ScriptsFile     = "scripts.json";
        private const string CrossProcessMutexName = @"Local\GarnoNex.SECSHost.JsonDataStore.v1";

        /// <summary>
        /// Case-insensitive names let files written with different property casing still bind on
        /// load.
        /// </summary>
        private static readonly JsonSerializerOptions Json = new()
        {
            WriteIndented = true,
            PropertyNameCaseInsensitive = true
        };

        public bool IsReadOnly => _readOnly;

        private readonly object _gate = new object();

        // ------------------------ storage --------------------------------

        public JsonDataStore(string dataDirectory, bool readOnly = false)
        {
            // The directory is created before loading so that missing files simply yield empty
            // lists.
            _dir = dataDirectory ?? throw new ArgumentNullException(nameof(dataDirectory));
            _readOnly = readOnly;
            Directory.CreateDirectory(_dir);

            _connections = Load<SECSConnection>(ConnectionsFile);
            _messages = Load<SECSMessage>(MessagesFile);
            _templates = Load<SECSMessageTemplate>(TemplatesFile);
            _scripts = Load<Script>(ScriptsFile);
            PurgeRetiredSeedConnections();
        }

        /// <summary>
        /// One-shot migration: drops the retired <c>NXQ Equipment (direct)</c> seed connection row.
        /// </summary>
        private void PurgeRetiredSeedConnections()
        {
            lock (_gate)
            {
                // RemoveAll runs before the read-only check, so the row is dropped from memory in
                // either mode and is only persisted when writable.
                if (_connections.RemoveAll(static c =>
                        string.Equals(c.ConnectionName, "NXQ Equipment (direct)", StringComparison.OrdinalIgnoreCase)) > 0
                    && !_readOnly)
                {
                    Save(ConnectionsFile, _connections);
                }
            }
        }

        private List<T> Load<T>(string file)
        {
            var path = Path.Combine(_dir, file);
            // A missing file means an empty table; a file containing JSON null also becomes an
            // empty list, while malformed JSON throws out of the constructor.
            if (!File.Exists(path)) return new List<T>();
            return WithCrossProcessFileLock(() =>
            {
                var json = ReadAllTextShared(path);
                return JsonSerializer.Deserialize<List<T>>(json, Json) ?? new List<T>();
            });
        }

        /// <summary>
        /// Reads a file while allowing other processes to read, write or delete it concurrently.
        /// </summary>
        private static string ReadAllTextShared(string path)
        {
            using FileStream fs = new(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete);
            using StreamReader rd = new(fs);
            return rd.ReadToEnd();
        }

        private void Save<T>(string file, List<T> list)
        {
            // Read-only stores silently skip persistence.
            if (_readOnly) return;
            var path = Path.Combine(_dir, file);
            var tmp = path + ".tmp";
            // Serialising happens before taking the cross-process mutex, so the mutex is held only
            // for the disk I/O.
            var payload = JsonSerializer.Serialize(list, Json);

            WithCrossProcessFileLock(() =>
            {
                PersistAtomically(path, tmp, payload);
            });
        }

        /// <summary>
        /// The mutex is opened per call and disposed afterwards. If the 10 second wait times out,
        /// the action still runs without ownership and the release is skipped, since releasing an
        /// unowned mutex throws. An AbandonedMutexException means a previous holder exited without
        /// releasing, yet ownership still passes to this thread.
        /// </summary>
        private static T WithCrossProcessFileLock<T>(Func<T> action)
        {
            using Mutex mutex = new(initiallyOwned: false, name: CrossProcessMutexName);
            bool owned = false;
            try
            {
                try { owned = mutex.WaitOne(TimeSpan.FromSeconds(10)); }
                catch (AbandonedMutexException) { owned = true; }
                return action();
            }
            finally
            {
                if (owned)
                {
                    try { mutex.ReleaseMutex(); } catch { }
                }
            }
        }

        private static void WithCrossProcessFileLock(Action action) =>
            WithCrossProcessFileLock<int>(() =>
            {
                action();
                return 0;
            });

        private static void PersistAtomically(string path, string tmp, string payload)
        {
            const int maxAttempts = 8;
            // A failed attempt deletes the temp file and sleeps 40 ms times the attempt number,
            // i.e. 40, 80 … 280 ms (1120 ms total), before trying again. The eighth failure breaks
            // out without sleeping.
            for (int attempt = 1; attempt <= maxAttempts; attempt++)
            {
                try
                {
                    File.WriteAllText(tmp, payload);
                    CommitTempFile(path, tmp);
                    return;
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    try { if (File.Exists(tmp)) File.Delete(tmp); } catch { }
                    if (attempt >= maxAttempts) break;
                    System.Threading.Thread.Sleep(40 * attempt);
                }
            }

            // All attempts failed: write the target file directly.
            File.WriteAllText(path, payload);
            // Any exception from the direct write above propagates to the caller.
            try { if (File.Exists(tmp)) File.Delete(tmp); } catch { }
        }

        private static void CommitTempFile(string path, string tmp)
        {
            // A first-time save can rename the temp file into place.
            if (!File.Exists(path))
            {
                File.Move(tmp, path);
                return;
            }

            // An existing target is overwritten by copying; FileMode.Create truncates it first,
            // and FileShare.Read still lets concurrent readers open it. Exceptions here are caught
            // by PersistAtomically's retry loop.
            using (var src = new FileStream(tmp, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var dst = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read))
                src.CopyTo(dst);

            try { File.Delete(tmp); } catch { }
        }

        // ------------------------ connections ----------------------------

        public List<SECSConnection> GetConnectionsOrdered()
        {
            // The sort is case-insensitive, and clones keep callers from mutating cached rows.
            lock (_gate)
                return _connections.OrderBy(c => c.ConnectionName, StringComparer.OrdinalIgnoreCase).Select(Clone).ToList();
        }

        public SECSConnection? GetConnection(string connectionName)
        {
            lock (_gate)
            {
                // Name lookup here is an exact, case-sensitive match, unlike the ordering above
                // and the purge.
                var c = _connections.FirstOrDefault(c => c.ConnectionName == connectionName);
                return c is null ? null : Clone(c);
            }
        }

        public SECSConnection AddOrUpdateConnection(SECSConnectionParameter parameter, bool isActive)
        {
            lock (_gate)
            {
                // Rows are keyed by ConnectionName; an update keeps CreatedAt and only the fields
                // below change.
                var row = _connections.FirstOrDefault(c => c.ConnectionName == parameter.ConnectionName);
                if (row is not null)
                {
                    row.IPAddress = parameter.IPAddress;
                    row.Port = parameter.Port;
                    row.DeviceId = parameter.DeviceId;
                    row.IsActive = isActive;
                    // Going inactive leaves the previous LastConnectedAt in place.
                    if (isActive) row.LastConnectedAt = DateTime.UtcNow;
                    Save(ConnectionsFile, _connections);
                    return Clone(row);
                }

                var fresh = new SECSConnection
                {
                    ConnectionName = parameter.ConnectionName,
                    IPAddress = parameter.IPAddress,
                    Port = parameter.Port,
                    DeviceId = parameter.DeviceId,
                    IsActive = isActive,
                    CreatedAt = DateTime.UtcNow,
                    LastConnectedAt = isActive ? DateTime.UtcNow : null
                };
                _connections.Add(fresh);
                Save(ConnectionsFile, _connections);
                return Clone(fresh);
            }
        }

        public void DeleteConnection(string connectionName)
        {
            lock (_gate)
            {
                if (_connections.RemoveAll(c => c.ConnectionName == connectionName) > 0)
                    Save(ConnectionsFile, _connections);
            }
        }

        public void UpdateConnectionStatus(string connectionName, bool isActive)
        {
            lock (_gate)
            {
                var row = _connections.FirstOrDefault(c => c.ConnectionName == connectionName);
                // Unknown names are ignored without error or write.
                if (row is null) return;
                row.IsActive = isActive;
                if (isActive) row.LastConnectedAt = DateTime.UtcNow;
                Save(ConnectionsFile, _connections);
            }
        }
        private static SECSConnection Clone(SECSConnection c) => new()
        {
            ConnectionName = c.ConnectionName,
            IPAddress = c.IPAddress,
            Port = c.Port,
            DeviceId = c.DeviceId,
            IsActive = c.IsActive,
            CreatedAt = c.CreatedAt,
            LastConnectedAt = c.LastConnectedAt
        };

        // ------------------------ messages -------------------------------

        public List<SECSMessage> GetMessagesShallow()
        {
            // Value is left null so the list carries no body trees; use GetMessageById for the
            // full message.
            lock (_gate)
                return _messages.Select(m => new SECSMessage
                {
                    Id = m.Id,
                    Name = m.Name,
                    StreamNumber = m.StreamNumber,
                    FunctionNumber = m.FunctionNumber,
                    ExpectsReply = m.ExpectsReply,
                    Value = null
                }).ToList();
        }

        public SECSMessage? GetMessageById(int id)
        {
            lock (_gate)
            {
                var m = _messages.FirstOrDefault(m => m.Id == id);
                return m is null ? null : DeepCopy(m);
            }
        }

        public SECSMessage AddMessage(SECSMessage message)
        {
            lock (_gate)
            {
                // The next id is the current maximum plus one, e.g. ids 3 and 7 give 8, and an
                // empty list gives 1. Deleting the highest id lets that id be reused. The id is
                // also written back onto the caller's object.
                message.Id = (_messages.Count == 0 ? 0 : _messages.Max(m => m.Id)) + 1;
                // Storing a copy means later edits to the caller's object do not leak into the
                // cache.
                _messages.Add(DeepCopy(message));
                Save(MessagesFile, _messages);
                return DeepCopy(message);
            }
        }

        public void UpdateMessage(SECSMessage message)
        {
            lock (_gate)
            {
                var i = _messages.FindIndex(m => m.Id == message.Id);
                // Missing ids throw rather than inserting a new message.
                if (i < 0) throw new ArgumentException($"Message with ID {message.Id} not found");
                _messages[i] = DeepCopy(message);
                Save(MessagesFile, _messages);
            }
        }

        public void DeleteMessage(int id)
        {
            lock (_gate)
            {
                var i = _messages.FindIndex(m => m.Id == id);
                if (i < 0) throw new ArgumentException($"Message with ID {id} not found");
                _messages.RemoveAt(i);
                Save(MessagesFile, _messages);
            }
        }

        public int DeleteAllMessages()
        {
            lock (_gate)
            {
                var n = _messages.Count;
                _messages.Clear();
                // Saves even when the list was already empty; returns how many messages were
                // removed.
                Save(MessagesFile, _messages);
                return n;
            }
        }

        public bool MessageExists(int id)
        {
            lock (_gate)
                return _messages.Any(m => m.Id == id);
        }

        private static SECSMessage DeepCopy(SECSMessage m) => new()
        {
            Id = m.Id,
            Name = m.Name,
            StreamNumber = m.StreamNumber,
            FunctionNumber = m.FunctionNumber,
            ExpectsReply = m.ExpectsReply,
            Value = m.Value?.Select(DeepCopy).ToList()
        };

        /// <summary>
        /// Recurses through ListValue so nested bodies are copied at every depth; BinaryValue is
        /// copied via ToArray so no buffer is shared.
        /// </summary>
        private static SECSMessageBody DeepCopy(SECSMessageBody b) => new()
        {
            Id = b.Id,
            Label = b.Label,
            ParentId = b.ParentId,
            SECSMessageId = b.SECSMessageId,
            OrderPosition = b.OrderPosition,
            DataType = b.DataType,
            IntValue = b.IntValue,
            Int64Value = b.Int64Value,
            UInt64Value = b.UInt64Value,
            DoubleValue = b.DoubleValue,
            BinaryValue = b.BinaryValue is null ? null : b.BinaryValue.ToArray(),
            StringValue = b.StringValue,
            ListValue = b.ListValue?.Select(DeepCopy).ToList()
        };

        // ------------------------ templates ------------------------------

        public List<string> GetTemplateNamesOrdered()
        {
            lock (_gate)
                return _templates.OrderBy(t => t.StreamNumber).ThenBy(t => t.FunctionNumber)
                    .Select(t => t.Name).ToList();
        }

        public SECSMessageTemplate? GetTemplateByName(string name)
        {
            lock (_gate)
                return _templates.FirstOrDefault(t => t.Name == name);
        }

        public bool TemplateExists(string name)
        {
            lock (_gate)
                return _templates.Any(t => t.Name == name);
        }

        public List<byte> GetTemplateStreams()
        {
            lock (_gate)
                return _templates.Select(t => t.StreamNumber).Distinct().ToList();
        }

        public int TemplateCount { get { lock (_gate) return _templates.Count; } }

        /// <summary>
        /// Callers using the live list must hold TemplateLock, which is the same `_gate` used by
        /// every other member here.
        /// </summary>
        internal List<SECSMessageTemplate> TemplatesLive => _templates;
        internal object TemplateLock => _gate;

        public void SaveTemplates()
        {
            // `_gate` is a Monitor, so callers already holding TemplateLock can call this again
            // without deadlocking.
            lock (_gate) Save(TemplatesFile, _templates);
        }

        // ------------------------ scripts --------------------------------

        public List<FactoryHostBackEnd.Models.Script> ScriptsLive => _scripts;
        /// <summary>
        /// Same monitor as TemplateLock; code editing ScriptsLive is expected to lock it and then
        /// call SaveScripts.
        /// </summary>
        public object ScriptLock => _gate;

        public void SaveScripts()
        {
            lock (_gate) Save(ScriptsFile, _scripts);
        }

        public int NextScriptId()
        {
            // Only computes max plus one and reserves nothing, so two calls without an insert in
            // between return the same id.
            lock (_gate) return (_scripts.Count == 0 ? 0 : _scripts.Max(s => s.Id)) + 1;
        }

        public int NextScriptItemId()
        {
            // Item ids are numbered across all scripts, and scripts with null Items count as
            // empty. DefaultIfEmpty yields 0 when there are no items, so the first id is 1.
            lock (_gate)
                return _scripts.SelectMany(s => s.Items ?? new List<ScriptItem>())
                    .Select(i => i.Id).DefaultIfEmpty().Max() + 1;
        }
    }
}

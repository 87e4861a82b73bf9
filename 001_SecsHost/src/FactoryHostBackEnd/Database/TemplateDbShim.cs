/*
 * Presents the JSON store's template list through collection objects shaped like database sets, so
 * callers can add, remove, enumerate and save templates. TemplateSet reads and changes the store's
 * live list while holding the store's lock. SaveChangesAsync writes the list through the store.
 * The body set is always empty, and the extension methods turn Include and ToListAsync into plain
 * in-memory operations.
 */
using System.Collections;
using FactoryHostBackEnd.Models;

namespace FactoryHostBackEnd.Database
{
    /// <summary>
    /// Database-style access to <c>SECSMessageTemplate</c> data kept in <see cref="JsonDataStore"/>.
    /// The file store only carries top-level templates; template bodies are an empty set.
    /// </summary>
    public sealed class TemplateDbShim
    {
        private readonly JsonDataStore _store;

        public TemplateDbShim(JsonDataStore store)
        {
            _store = store ?? throw new ArgumentNullException(nameof(store));
            SECSMessageTemplates = new TemplateSet(store);
            SECSMessageTemplateBodies = new TemplateBodySet();
        }

        public TemplateSet SECSMessageTemplates { get; }
        public TemplateBodySet SECSMessageTemplateBodies { get; }

        /// <summary>Writes the templates to their JSON file.</summary>
        public Task SaveChangesAsync()
        {
            // The write is synchronous; the returned task is already completed.
            _store.SaveTemplates();
            return Task.CompletedTask;
        }
    }

    public sealed class TemplateSet : IEnumerable<SECSMessageTemplate>
    {
        private readonly JsonDataStore _store;

        internal TemplateSet(JsonDataStore store) => _store = store;

        public void Add(SECSMessageTemplate template)
        {
            // Only changes memory; nothing reaches disk until SaveChangesAsync or another saving
            // call.
            lock (_store.TemplateLock) _store.TemplatesLive.Add(template);
        }

        public Task AddAsync(SECSMessageTemplate template)
        {
            Add(template);
            return Task.CompletedTask;
        }

        public Task AddRangeAsync(IEnumerable<SECSMessageTemplate> templates)
        {
            // Unlike Add, this saves immediately, while still inside the reentrant store lock.
            lock (_store.TemplateLock)
            {
                _store.TemplatesLive.AddRange(templates);
                _store.SaveTemplates();
            }
            return Task.CompletedTask;
        }

        public void RemoveRange(IEnumerable<SECSMessageTemplate> templates)
        {
            lock (_store.TemplateLock)
            {
                // The argument is materialised first, so a lazy sequence is fully evaluated before
                // any item is removed. List.Remove drops the first equal element for each item and
                // skips items that are absent.
                foreach (var old in templates.ToList())
                    _store.TemplatesLive.Remove(old);
                _store.SaveTemplates();
            }
        }

        public IEnumerator<SECSMessageTemplate> GetEnumerator()
        {
            lock (_store.TemplateLock)
                return _store.TemplatesLive.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class TemplateBodySet : IEnumerable<SECSMessageTemplateBody>
    {
        internal TemplateBodySet() { }
        /// <summary>
        /// Does nothing, since the set never holds bodies.
        /// </summary>
        public void Remove(SECSMessageTemplateBody body) { }

        public IEnumerator<SECSMessageTemplateBody> GetEnumerator()
            => Enumerable.Empty<SECSMessageTemplateBody>().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>No-op EF Core Include() shim so .Include(x => x.Y) calls compile.</summary>
    public static class TemplateSeedShimExtensions
    {
        /// <summary>
        /// Returns the source unchanged; the selector is never invoked.
        /// </summary>
        public static IEnumerable<T> Include<T, TProperty>(this IEnumerable<T> source, System.Func<T, TProperty> _)
            => source;
        /// <summary>
        /// Completes synchronously with a materialised list.
        /// </summary>
        public static Task<List<T>> ToListAsync<T>(this IEnumerable<T> source)
            => Task.FromResult(source.ToList());
    }
}

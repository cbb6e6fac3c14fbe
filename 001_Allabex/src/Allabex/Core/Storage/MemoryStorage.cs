/*
 * Defines key-value storage over StringStorageKey, with a thread-safe in-process implementation
 * backed by a concurrent dictionary. The extra RemoveScope drops the entries of one scope without
 * touching other scopes.
 */
using System.Collections.Concurrent;
using Allabex.Core.Storage.Base;

namespace Allabex.Core.Storage
{
    /// <summary>
    /// Хранилище значений по ключу.
    /// </summary>
    public interface IStorage
    {
        object Get(StringStorageKey key);
        void Put(StringStorageKey key, object value);
        void Remove(StringStorageKey key);
        bool ContainsKey(StringStorageKey key);
    }

    /// <summary>
    /// Хранилище в памяти процесса.
    /// </summary>
    public class MemoryStorage : IStorage
    {
        private readonly ConcurrentDictionary<StringStorageKey, object> m_items = new ConcurrentDictionary<StringStorageKey, object>();

        public object Get(StringStorageKey key)
        {
            object value;
            // A missing key returns null, so a stored null and an absent key look the same;
            // ContainsKey tells them apart.
            return m_items.TryGetValue(key, out value) ? value : null;
        }

        public void Put(StringStorageKey key, object value)
        {
            // The indexer adds or overwrites, so Put on an existing key replaces its value.
            m_items[key] = value;
        }

        public void Remove(StringStorageKey key)
        {
            object value;
            m_items.TryRemove(key, out value);
        }

        public bool ContainsKey(StringStorageKey key)
        {
            return m_items.ContainsKey(key);
        }

        /// <summary>
        /// Удаляет все значения области (сессии).
        /// </summary>
        public void RemoveScope(string scope)
        {
            object value;
            // Keys on a concurrent dictionary returns a snapshot, so removing inside the loop is
            // allowed. Entries added to the scope after the snapshot survive, and a null scope
            // matches keys built with a null scope because both become empty.
            foreach (StringStorageKey key in m_items.Keys)
                if (key.Scope == (scope ?? string.Empty))
                    m_items.TryRemove(key, out value);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace Tools.General
{
    /// <summary>
    /// Thread-safe size-bounded cache. Each entry carries a size and a dirty mark; a new entry is
    /// dirty (not yet saved elsewhere). Clean entries are dropped when they were not used for the
    /// expiration time, or, least recently used first, while the total size exceeds the maximum.
    /// Dirty entries are never dropped.
    /// </summary>
    public class Cache<TKey, TValue>
    {
        private class Entry
        {
            public TValue Value;
            public long Size;
            public bool Dirty;
            public DateTime LastAccess;
        }

        private readonly object m_Lock = new object();
        private readonly Dictionary<TKey, Entry> m_Entries = new Dictionary<TKey, Entry>();
        private readonly long m_MaxSize;
        private readonly TimeSpan m_Expiration;
        private long m_TotalSize;

        public Cache(long maxSize, TimeSpan expiration)
        {
            m_MaxSize = maxSize;
            m_Expiration = expiration;
        }

        public bool Exists(TKey key)
        {
            lock (m_Lock)
                return m_Entries.ContainsKey(key);
        }

        /// <summary>The cached value; throws KeyNotFoundException if key is not cached.</summary>
        public TValue this[TKey key]
        {
            get
            {
                lock (m_Lock)
                {
                    var entry = m_Entries[key];
                    entry.LastAccess = DateTime.UtcNow;
                    return entry.Value;
                }
            }
        }

        /// <summary>Adds or replaces the entry of key as dirty, then drops what no longer fits.</summary>
        public void Add(TKey key, TValue value, long size)
        {
            lock (m_Lock)
            {
                if (m_Entries.TryGetValue(key, out var old))
                    m_TotalSize -= old.Size;
                m_Entries[key] = new Entry { Value = value, Size = size, Dirty = true, LastAccess = DateTime.UtcNow };
                m_TotalSize += size;
                Trim();
            }
        }

        /// <summary>Sets or clears the dirty mark of a cached entry; an unknown key is ignored.</summary>
        public void MarkDirty(TKey key, bool dirty)
        {
            lock (m_Lock)
            {
                if (!m_Entries.TryGetValue(key, out var entry))
                    return;
                entry.Dirty = dirty;
                if (!dirty)
                    Trim();
            }
        }

        private void Trim()
        {
            var now = DateTime.UtcNow;
            var clean = m_Entries.Where(e => !e.Value.Dirty).OrderBy(e => e.Value.LastAccess).ToList();
            foreach (var pair in clean)
            {
                if (m_TotalSize <= m_MaxSize && now - pair.Value.LastAccess < m_Expiration)
                    break;
                m_Entries.Remove(pair.Key);
                m_TotalSize -= pair.Value.Size;
            }
        }
    }
}

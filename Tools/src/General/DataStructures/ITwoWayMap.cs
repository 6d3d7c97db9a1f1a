using System;
using System.Collections.Generic;

namespace Tools.General.DataStructures
{
    /// <summary>A one-to-one map that can be read in both directions.</summary>
    public interface ITwoWayMap<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        TValue this[TKey key] { get; set; }

        int Count { get; }

        /// <summary>The same map seen from the values; changes show in both views.</summary>
        ITwoWayMap<TValue, TKey> Inverse { get; }

        void Add(TKey key, TValue value);

        bool ContainsKey(TKey key);

        bool ContainsValue(TValue value);

        bool ContainsKeyValuePair(TKey key, TValue value);

        IEnumerable<Tuple<TKey, TValue>> GetTuples();
    }
}

/*
 * Keeps a one-to-one map as two dictionaries, key to value and value to key, and updates both on
 * every write so a lookup in either direction is one hash lookup. The public constructor builds
 * both dictionaries plus an inverse view that reuses them with their roles swapped and points back
 * to this instance. Changes through either view therefore show in the other, and Inverse.Inverse
 * is the original map. Key equality follows the forward dictionary's comparer and value equality
 * the backward one's.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Tools.General.DataStructures
{
    /// <summary>
    /// One-to-one map backed by two dictionaries. Every key has one value and every value one key;
    /// adding a pair whose key or value is already mapped throws <see cref="ArgumentException"/>.
    /// </summary>
    public class TwoWayDictionary<TKey, TValue> : ITwoWayMap<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _forward;
        private readonly Dictionary<TValue, TKey> _backward;
        private readonly TwoWayDictionary<TValue, TKey> _inverse;

        public TwoWayDictionary()
            : this(EqualityComparer<TKey>.Default, EqualityComparer<TValue>.Default)
        {
        }

        public TwoWayDictionary(IEqualityComparer<TKey> keyComparer, IEqualityComparer<TValue> valueComparer)
        {
            _forward = new Dictionary<TKey, TValue>(keyComparer);
            _backward = new Dictionary<TValue, TKey>(valueComparer);
            // Uses the private constructor so the inverse shares these two dictionaries; the
            // public constructor would build another inverse in turn and never stop.
            _inverse = new TwoWayDictionary<TValue, TKey>(_backward, _forward, this);
        }

        private TwoWayDictionary(Dictionary<TKey, TValue> forward, Dictionary<TValue, TKey> backward, TwoWayDictionary<TValue, TKey> inverse)
        {
            _forward = forward;
            _backward = backward;
            _inverse = inverse;
        }

        /// <summary>
        /// Reading an unknown key throws <see cref="KeyNotFoundException"/>. Setting replaces the
        /// pair of that key; the value must not be mapped by another key.
        /// </summary>
        public TValue this[TKey key]
        {
            get { return _forward[key]; }
            set
            {
                TValue old;
                if (_forward.TryGetValue(key, out old))
                {
                    // Values are compared with the backward comparer, which decides value
                    // identity. Reassigning a key's own value returns here, so the check below
                    // cannot reject a key for its own value.
                    if (_backward.Comparer.Equals(old, value))
                        return;
                    // The check runs before anything changes, so a throw leaves the map as it was.
                    // For example, with {1→"a", 2→"b"}, setting [1]="b" throws and 1 still maps to
                    // "a".
                    if (_backward.ContainsKey(value))
                        throw new ArgumentException("The value is already mapped by another key");
                    // The old value's reverse entry is removed, or it would keep pointing at this
                    // key.
                    _backward.Remove(old);
                    _forward[key] = value;
                    _backward[value] = key;
                    return;
                }
                // For an unknown key, Add checks that the value is not already mapped.
                Add(key, value);
            }
        }

        public int Count
        {
            get { return _forward.Count; }
        }

        public ITwoWayMap<TValue, TKey> Inverse
        {
            get { return _inverse; }
        }

        public void Add(TKey key, TValue value)
        {
            // Both checks come before either insert, so a rejected pair never ends up in only one
            // dictionary.
            if (_forward.ContainsKey(key))
                throw new ArgumentException("The key is already mapped");
            if (_backward.ContainsKey(value))
                throw new ArgumentException("The value is already mapped");
            _forward.Add(key, value);
            _backward.Add(value, key);
        }

        public bool ContainsKey(TKey key)
        {
            return _forward.ContainsKey(key);
        }

        public bool ContainsValue(TValue value)
        {
            return _backward.ContainsKey(value);
        }

        public bool ContainsKeyValuePair(TKey key, TValue value)
        {
            TValue mapped;
            return _forward.TryGetValue(key, out mapped) && _backward.Comparer.Equals(mapped, value);
        }

        public IEnumerable<Tuple<TKey, TValue>> GetTuples()
        {
            // ToList copies the pairs at call time, so later changes to the map do not show in the
            // returned sequence.
            return _forward.Select(pair => Tuple.Create(pair.Key, pair.Value)).ToList();
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _forward.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

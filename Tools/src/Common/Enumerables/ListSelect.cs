/*
 * Presents an IList<TSource> as an IList<TResult> by running the selector on an item whenever it
 * is read, whether by index, search, copy or enumeration. Nothing is cached: each read calls the
 * selector again, and the source's current contents show through. Every mutating member throws
 * NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Tools.Common.Enumerables
{
    /// <summary>
    /// Read-only list view that projects each item of a source list with a selector. It is not a
    /// copy: changes of the source show through.
    /// </summary>
    public class ListSelect<TSource, TResult> : IList<TResult>
    {
        private readonly IList<TSource> _source;
        private readonly Func<TSource, TResult> _selector;

        public ListSelect(IList<TSource> source, Func<TSource, TResult> selector)
        {
            // A null source becomes an empty array, so the view then has Count 0 and enumerates
            // nothing.
            _source = source ?? new TSource[0];
            _selector = selector;
        }

        public TResult this[int index]
        {
            get { return _selector(_source[index]); }
            set { throw new NotSupportedException("ListSelect is read-only"); }
        }

        public int Count
        {
            get { return _source.Count; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public int IndexOf(TResult item)
        {
            EqualityComparer<TResult> comparer = EqualityComparer<TResult>.Default;
            for (int i = 0; i < _source.Count; i++)
            {
                // Projects each item in order and returns the first index whose result equals item
                // under the default comparer, or -1 if none does.
                if (comparer.Equals(this[i], item))
                    return i;
            }
            return -1;
        }

        public bool Contains(TResult item)
        {
            return IndexOf(item) >= 0;
        }

        public void CopyTo(TResult[] array, int arrayIndex)
        {
            // Fills array from arrayIndex with Count projected items. An array that is too short
            // throws from its indexer.
            for (int i = 0; i < _source.Count; i++)
                array[arrayIndex + i] = this[i];
        }

        public IEnumerator<TResult> GetEnumerator()
        {
            // Walks the source lazily, so the selector runs only as the caller advances.
            foreach (TSource item in _source)
                yield return _selector(item);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(TResult item)
        {
            throw new NotSupportedException("ListSelect is read-only");
        }

        public void Clear()
        {
            throw new NotSupportedException("ListSelect is read-only");
        }

        public void Insert(int index, TResult item)
        {
            throw new NotSupportedException("ListSelect is read-only");
        }

        public bool Remove(TResult item)
        {
            throw new NotSupportedException("ListSelect is read-only");
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException("ListSelect is read-only");
        }
    }
}

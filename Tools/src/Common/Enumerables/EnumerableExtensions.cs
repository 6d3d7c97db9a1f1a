using System;
using System.Collections.Generic;

namespace Tools.Common.Enumerables
{
    /// <summary>Sequence helpers.</summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Applies <paramref name="selector"/> to each pair of neighbours, e.g. the differences of
        /// 1, 3, 6 are 2, 3. A sequence of n items gives n - 1 results.
        /// </summary>
        public static IEnumerable<TResult> Pairwise<T, TResult>(this IEnumerable<T> source, Func<T, T, TResult> selector)
        {
            using (IEnumerator<T> e = source.GetEnumerator())
            {
                if (!e.MoveNext())
                    yield break;
                T previous = e.Current;
                while (e.MoveNext())
                {
                    T current = e.Current;
                    yield return selector(previous, current);
                    previous = current;
                }
            }
        }

        /// <summary>True if all items are equal to the first one; true for an empty sequence.</summary>
        public static bool AllAreEqual<T>(this IEnumerable<T> source)
        {
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            bool first = true;
            T firstItem = default(T);
            foreach (T item in source)
            {
                if (first)
                {
                    firstItem = item;
                    first = false;
                }
                else if (!comparer.Equals(firstItem, item))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>True if every item is greater than the one before it; true for fewer than two items.</summary>
        public static bool IsStrictlyIncreasing<T>(this IEnumerable<T> source) where T : IComparable<T>
        {
            bool first = true;
            T previous = default(T);
            foreach (T item in source)
            {
                if (!first && item.CompareTo(previous) <= 0)
                    return false;
                previous = item;
                first = false;
            }
            return true;
        }
    }
}

/*
 * Holds items through weak references, so being listed does not keep an item alive. Enumeration
 * skips entries whose object has been collected, while Count and the indices from IndexOf still
 * cover those dead slots, which keeps IndexOf and Remove's RemoveAt in step. The backing list is
 * created on the first Add.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELNENEX.Core.Modification;
using VELNENEX.Core.Serialization;
using VELNENEX.Core.Types;

namespace VELNENEX.Core
{
    public class WeakList<T> : IEnumerable<T> where T : class
    {
        private List<WeakReference<T>> m_Items;
        public WeakList()
        {
        }

        /// <summary>
        /// Lazy accessor used only when adding; readers check m_Items for null instead, so they
        /// never allocate.
        /// </summary>
        private List<WeakReference<T>> Items
        {
            get
            {
                if (m_Items == null)
                {
                    m_Items = new List<WeakReference<T>>(1);
                }
                return m_Items;
            }
        }

        /// <summary>
        /// Dead entries are skipped but not removed.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            if (m_Items != null)
            {
                int I = 0;
                while (I < m_Items.Count)
                {
                    T item;
                    if (m_Items[I].TryGetTarget(out item))
                    {
                        yield return item;
                    }
                    I++;
                }
            }
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Includes entries whose object has been collected, so it can exceed the number of items
        /// enumerated.
        /// </summary>
        public int Count
        {
            get
            {
                if (m_Items == null)
                {
                    return 0;
                }
                else
                {
                    return m_Items.Count;
                }
            }
        }

        public void Add(T item)
        {
            Items.Add(new WeakReference<T>(item));
        }

        /// <summary>
        /// Compares by reference, since T is constrained to class. Example: entries [collected, a,
        /// b] give IndexOf(b) = 2, and -1 for an item not held.
        /// </summary>
        public int IndexOf(T item)
        {
            int I = 0;
            bool found = false;

            if (m_Items != null)
            {
                while (!found && I < m_Items.Count)
                {
                    T temp;
                    if (m_Items[I].TryGetTarget(out temp))
                    {
                        if (item == temp)
                        {
                            found = true;
                        }
                        else
                            I++;
                    }
                    else
                        I++;
                }
            }

            if (found)
            {
                return I;
            }
            else
            {
                return -1;
            }
        }

        public bool Contains(T item)
        {
            return IndexOf(item) >= 0;
        }

        /// <summary>
        /// Removes only the first live entry holding the item, and returns false when there is
        /// none.
        /// </summary>
        public bool Remove(T item)
        {
            int index = IndexOf(item);
            if (index >= 0)
            {
                m_Items.RemoveAt(index);
            }
            return index >= 0;
        }
    }
}

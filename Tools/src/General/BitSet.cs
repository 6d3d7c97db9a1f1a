using System;

namespace Tools.General
{
    /// <summary>
    /// Growable set of bits indexed by a non-negative integer value (the enumeration number of an
    /// object). The default value is an empty set with Length 0; setting a bit beyond Length grows
    /// the set. Copies share their bits as long as neither grows.
    /// </summary>
    public struct BitSet<T>
    {
        private ulong[] m_Words;
        private int m_Length;

        /// <summary>An empty set that holds length bits, all cleared.</summary>
        public BitSet(int length)
        {
            if (length < 0)
                throw new ArgumentOutOfRangeException(nameof(length));
            m_Words = new ulong[(length + 63) / 64];
            m_Length = length;
        }

        /// <summary>Number of bits the set holds.</summary>
        public int Length
        {
            get { return m_Length; }
        }

        private static int ToIndex(T index)
        {
            int n = Convert.ToInt32(index);
            if (n < 0)
                throw new ArgumentOutOfRangeException(nameof(index), index, "negative bit index");
            return n;
        }

        /// <summary>Reads a bit (false beyond Length) or sets/clears it (growing the set).</summary>
        public bool this[T index]
        {
            get
            {
                int n = ToIndex(index);
                if (n >= m_Length)
                    return false;
                return (m_Words[n >> 6] & (1UL << (n & 63))) != 0;
            }
            set
            {
                int n = ToIndex(index);
                if (n >= m_Length)
                {
                    int words = (n >> 6) + 1;
                    if (m_Words == null)
                        m_Words = new ulong[words];
                    else if (m_Words.Length < words)
                        Array.Resize(ref m_Words, words);
                    m_Length = n + 1;
                }
                if (value)
                    m_Words[n >> 6] |= 1UL << (n & 63);
                else
                    m_Words[n >> 6] &= ~(1UL << (n & 63));
            }
        }

        /// <summary>True if no bit is set in both a and b.</summary>
        public static bool Disjunct(BitSet<T> a, BitSet<T> b)
        {
            if (a.m_Words == null || b.m_Words == null)
                return true;
            int words = System.Math.Min(a.m_Words.Length, b.m_Words.Length);
            for (int i = 0; i < words; i++)
            {
                if ((a.m_Words[i] & b.m_Words[i]) != 0)
                    return false;
            }
            return true;
        }
    }
}

using System;

namespace Tools.General
{
    /// <summary>
    /// Immutable set of up to 64 enumeration values held in one 64-bit mask (value n is bit n).
    /// Used as the follower and operator sets of the expression parser.
    /// </summary>
    public struct BitSet64<T> where T : struct, Enum
    {
        private readonly ulong m_Bits;

        private BitSet64(ulong bits)
        {
            m_Bits = bits;
        }

        public BitSet64(params T[] items)
        {
            ulong bits = 0;
            if (items != null)
            {
                foreach (T item in items)
                    bits |= Bit(item);
            }
            m_Bits = bits;
        }

        private static ulong Bit(T item)
        {
            long n = Convert.ToInt64(item);
            if (n < 0 || n > 63)
                throw new ArgumentOutOfRangeException(nameof(item), item, "BitSet64 holds only the values 0 to 63");
            return 1UL << (int)n;
        }

        /// <summary>True if item is in the set.</summary>
        public bool this[T item]
        {
            get { return (m_Bits & Bit(item)) != 0; }
        }

        /// <summary>The set with item added.</summary>
        public static BitSet64<T> operator +(BitSet64<T> set, T item)
        {
            return new BitSet64<T>(set.m_Bits | Bit(item));
        }

        /// <summary>The union of both sets.</summary>
        public static BitSet64<T> operator +(BitSet64<T> a, BitSet64<T> b)
        {
            return new BitSet64<T>(a.m_Bits | b.m_Bits);
        }
    }
}

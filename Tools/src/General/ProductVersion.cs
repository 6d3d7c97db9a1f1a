using System;
using System.Collections.Generic;
using System.Globalization;

namespace Tools.General
{
    /// <summary>
    /// Product version of the form "major.minor[.build[.revision]]" as found in assembly
    /// metadata. Parts are compared numerically, missing parts count as 0 ("2.1" == "2.1.0"), and
    /// text after the leading digits of a part (for example "0-beta") is ignored.
    /// </summary>
    public sealed class ProductVersion : IComparable<ProductVersion>
    {
        private readonly int[] m_Parts;

        private ProductVersion(int[] parts)
        {
            m_Parts = parts;
        }

        /// <summary>
        /// Parses a product version; throws FormatException if a part does not start with a digit.
        /// </summary>
        public static ProductVersion Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                throw new FormatException("empty product version");
            var parts = new List<int>();
            foreach (var part in text.Trim().Split('.'))
            {
                int digits = 0;
                while (digits < part.Length && char.IsDigit(part[digits]))
                    digits++;
                if (digits == 0)
                {
                    // a suffix such as "2.1 beta" ends the numeric parts
                    if (parts.Count > 0) break;
                    throw new FormatException($"'{text}' is not a product version");
                }
                parts.Add(int.Parse(part.Substring(0, digits), NumberStyles.None, CultureInfo.InvariantCulture));
                if (digits < part.Length) break;
            }
            return new ProductVersion(parts.ToArray());
        }

        public int CompareTo(ProductVersion other)
        {
            if (ReferenceEquals(other, null)) return 1;
            int n = System.Math.Max(m_Parts.Length, other.m_Parts.Length);
            for (int i = 0; i < n; i++)
            {
                int a = i < m_Parts.Length ? m_Parts[i] : 0;
                int b = i < other.m_Parts.Length ? other.m_Parts[i] : 0;
                if (a != b) return a.CompareTo(b);
            }
            return 0;
        }

        private static int Compare(ProductVersion a, ProductVersion b)
        {
            if (ReferenceEquals(a, null)) return ReferenceEquals(b, null) ? 0 : -1;
            return a.CompareTo(b);
        }

        public static bool operator >=(ProductVersion a, ProductVersion b) => Compare(a, b) >= 0;

        public static bool operator <=(ProductVersion a, ProductVersion b) => Compare(a, b) <= 0;

        public override string ToString()
        {
            return string.Join(".", m_Parts);
        }
    }
}

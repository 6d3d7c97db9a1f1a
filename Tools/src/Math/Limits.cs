using System;

namespace Tools.Math
{
    /// <summary>Limiting of values to a range.</summary>
    public static class Limits
    {
        /// <summary>
        /// Clamps a value to the range given by the two other arguments. The result is the middle
        /// one of the three values, so Clamp(value, min, max) and Clamp(min, max, value) give the
        /// same result as long as min &lt;= max.
        /// </summary>
        public static T Clamp<T>(T a, T b, T c) where T : IComparable<T>
        {
            if (a.CompareTo(b) > 0)
            {
                T t = a;
                a = b;
                b = t;
            }
            // now a <= b
            if (c.CompareTo(a) <= 0)
                return a;
            if (c.CompareTo(b) >= 0)
                return b;
            return c;
        }
    }
}

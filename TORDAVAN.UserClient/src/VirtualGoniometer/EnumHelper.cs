using TORDAVAN.General;
using static TORDAVAN.General.Result;

using System;

namespace TORDAVAN.UserClient.VirtualGoniometer
{
    /// <summary>
    /// Helper class for working with generic enumeration types.
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// Returns the lessor of the two values.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="a">Left operand.</param>
        /// <param name="b">Right operand.</param>
        /// <returns>The lessor of the values.</returns>
        public static T Min<T>(T a, T b) where T : IComparable

        {

            // On a tie a is returned.
            if (a.CompareTo(b) > 0)

                return b;

            else

                return a;

        }
        /// <summary>
        /// Returns the greater of the two values.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="a">Left operand.</param>
        /// <param name="b">Right operand.</param>
        /// <returns>The greater of the values.</returns>
        public static T Max<T>(T a, T b) where T : IComparable
        {
            // On a tie b is returned.
            if (a.CompareTo(b) <= 0)
                return b;
            else
                return a;

        }
    }
}

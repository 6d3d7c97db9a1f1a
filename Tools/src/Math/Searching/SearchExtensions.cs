using System.Collections.Generic;

namespace Tools.Math.Searching
{
    /// <summary>Searching in ascending sorted values.</summary>
    public static class SearchExtensions
    {
        /// <summary>
        /// The fractional index at which <paramref name="value"/> lies in the ascending list, found
        /// by linear interpolation between its neighbours, e.g. 1.5 in 1, 2, 3 gives 0.5; null if
        /// the value lies outside the first and last element.
        /// </summary>
        public static float? VirtualIndexOfValue(this IList<float> sortedValues, float value)
        {
            int count = sortedValues.Count;
            if (count == 0)
                return null;
            if (value < sortedValues[0] || value > sortedValues[count - 1])
                return null;
            if (count == 1)
                return 0;
            int left = BinarySearch.LeftIndex(sortedValues, value);
            if (left >= count - 1)
                return count - 1;
            return left + Interpolation.LinearInverse(sortedValues[left], sortedValues[left + 1], value);
        }
    }
}

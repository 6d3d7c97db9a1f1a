using System.Collections.Generic;

namespace Tools.Math.Searching
{
    /// <summary>Binary search on ascending sorted values.</summary>
    public static class BinarySearch
    {
        /// <summary>
        /// Index of the last element that is less than or equal to <paramref name="value"/> in the
        /// ascending list; 0 if the value lies before the first element.
        /// </summary>
        public static int LeftIndex(IList<float> sortedValues, float value)
        {
            int low = 0;
            int high = sortedValues.Count - 1;
            if (high < 0 || value < sortedValues[0])
                return 0;
            while (low < high)
            {
                int mid = (low + high + 1) / 2;
                if (sortedValues[mid] <= value)
                    low = mid;
                else
                    high = mid - 1;
            }
            return low;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace ELVIFEN.Tools.Linq
{
    /// <summary>
    /// Statistics over sequences.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Lower quartile, median and upper quartile (linear interpolation between order
        /// statistics, as Excel's QUARTILE.INC). An empty list gives NaN values.
        /// </summary>
        public static float[] Quartiles(this IEnumerable<float> values)
        {
            var sorted = values.OrderBy(v => v).ToArray();
            return new float[] { Quantile(sorted, 0.25), Quantile(sorted, 0.5), Quantile(sorted, 0.75) };
        }

        private static float Quantile(float[] sorted, double p)
        {
            if (sorted.Length == 0)
                return float.NaN;
            double pos = p * (sorted.Length - 1);
            int lo = (int)System.Math.Floor(pos);
            int hi = System.Math.Min(lo + 1, sorted.Length - 1);
            return (float)(sorted[lo] + (pos - lo) * (sorted[hi] - sorted[lo]));
        }
    }
}

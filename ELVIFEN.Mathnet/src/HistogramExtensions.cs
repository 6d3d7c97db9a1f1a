using System;
using System.Collections.Generic;
using System.Text;
using MathNet.Numerics.Statistics;

namespace ELVIFEN.Mathnet
{
    public static class HistogramExtensions
    {
        /// <summary>
        /// Returns the number of buckets with a non null count
        /// </summary>
        /// <param name="histogram"></param>
        /// <returns></returns>

        public static int GetNotNullCount(this Histogram histogram)
        {
            // The list assigned here is replaced by the out parameter, so only the returned count
            // reaches the caller.
            var convert = new List<double>();
            return GetNotNullCount(histogram, out convert);
        }


        /// <summary>
        /// Returns the number of buckets with a non null count
        /// </summary>
        /// <param name="histogram"></param>
        /// <param name="peakpositions">returns a list of all positions were the peak count is above 0</param> 
        /// <returns></returns>
        public static int GetNotNullCount(this Histogram histogram, out List<double> peakpositions)
        {
            // maxcount is tracked but never returned or exposed.
            var maxcount = 0;
            peakpositions = new List<double>();
            var collect= new List<double>();
            for (var i = 0; i < histogram.BucketCount; i++)
            {
                var bucket = histogram[i];
                if (bucket.Count > 0)
                {
                    // Each position is the bucket midpoint, for example bounds 2 and 4 give 3.
                    peakpositions.Add((bucket.UpperBound + bucket.LowerBound) / 2);
                    collect.Add(bucket.Count);
                }
                if (bucket.Count > maxcount)
                    maxcount = (int)bucket.Count;
            }

            // Equals the number of buckets whose count is above zero; an empty histogram gives 0.
            return collect.Count;
        }

        /// <summary>
        /// Outputs all Histogram points as a double array
        /// </summary>
        /// <param name="histogram"></param>
        /// <returns></returns>
        public static double[,] GetXYData(this Histogram histogram)
        {
            // Columns are midpoint, count, lower bound and upper bound, one row per bucket in
            // bucket order.
            var convert = new double[histogram.BucketCount, 4];
            for (var i = 0; i < histogram.BucketCount; i++)
            {
                convert[i, 2] = histogram[i].LowerBound;
                convert[i, 3] = histogram[i].UpperBound;
                // Filled after columns 2 and 3 because it is derived from them.
                convert[i, 0] = (convert[i, 2]+ convert[i, 3])/2;
                convert[i, 1] = histogram[i].Count;
            }
            return convert;
        }


        /// <summary>
        /// Returns the data as a string
        /// </summary>
        /// <param name="histogram"></param>
        /// <param name="delimiter"></param>
        /// <returns></returns>
        public static string GetString(Histogram histogram, string delimiter = "\t")
        {
            var sb = new StringBuilder();
            for (var i = 0; i < histogram.BucketCount; i++)
            {
                // One line per bucket, midpoint then count, formatted with the current culture.
                sb.AppendLine($"{(histogram[i].LowerBound+ histogram[i].UpperBound)/2}{delimiter}{histogram[i].Count}");
            }
            return sb.ToString();
        }
    }
}

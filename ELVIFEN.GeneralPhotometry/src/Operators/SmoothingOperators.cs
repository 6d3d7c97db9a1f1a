using System;

namespace ELVIFEN.GeneralPhotometry.Operators
{
    /// <summary>
    /// Smoothing of intensity distributions.
    /// </summary>
    public static class SmoothingOperators
    {
        /// <summary>
        /// Simulates the finite aperture of a photometer head: each value becomes the mean of the
        /// values within radius grid cells (a disc in index units, cut at the borders). A radius
        /// below 1 returns a copy.
        /// </summary>
        public static IntensityDistribution PhotometerSmoothing(IntensityDistribution distribution, int radius)
        {
            double[,] source = distribution.DIntensities;
            int na = source.GetLength(0), np = source.GetLength(1);
            var values = new double[na, np];
            for (int a = 0; a < na; a++)
            {
                for (int p = 0; p < np; p++)
                {
                    if (radius < 1)
                    {
                        values[a, p] = source[a, p];
                        continue;
                    }
                    double sum = 0;
                    int count = 0;
                    for (int da = -radius; da <= radius; da++)
                    {
                        int ia = a + da;
                        if (ia < 0 || ia >= na) continue;
                        for (int dp = -radius; dp <= radius; dp++)
                        {
                            int ip = p + dp;
                            if (ip < 0 || ip >= np || da * da + dp * dp > radius * radius) continue;
                            sum += source[ia, ip];
                            count++;
                        }
                    }
                    values[a, p] = sum / count;
                }
            }
            return new IntensityDistribution(distribution.CoordinateSystem, distribution.AzimuthAngles, distribution.PolarAngles, values);
        }
    }
}

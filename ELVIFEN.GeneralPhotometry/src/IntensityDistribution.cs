using System;
using OpenCvSharp;

namespace ELVIFEN.GeneralPhotometry
{
    /// <summary>
    /// Luminous intensity distribution in cd on a grid of (azimuth, polar) angles of a system of
    /// planes. DIntensities is indexed [polar index, azimuth index].
    /// </summary>
    public class IntensityDistribution
    {
        public IntensityDistribution(ISystemOfPlanes coordinateSystem, AngleList azimuthAngles, AngleList polarAngles, double[,] intensities)
        {
            if (intensities.GetLength(0) != polarAngles.Count || intensities.GetLength(1) != azimuthAngles.Count)
                throw new ArgumentException("intensities must be [polar count, azimuth count]");
            CoordinateSystem = coordinateSystem;
            AzimuthAngles = azimuthAngles;
            PolarAngles = polarAngles;
            DIntensities = intensities;
        }

        public ISystemOfPlanes CoordinateSystem { get; private set; }

        public AngleList AzimuthAngles { get; private set; }

        public AngleList PolarAngles { get; private set; }

        public double[,] DIntensities { get; private set; }

        /// <summary>
        /// True when (azimuth, polar) lies within the angle ranges.
        /// </summary>
        public bool ContainsValue(Tuple<double, double> azimuthpolar)
        {
            return azimuthpolar.Item1 >= AzimuthAngles.Min && azimuthpolar.Item1 <= AzimuthAngles.Max
                && azimuthpolar.Item2 >= PolarAngles.Min && azimuthpolar.Item2 <= PolarAngles.Max;
        }

        /// <summary>
        /// Bilinear interpolation at (azimuth, polar). Outside the ranges the result is 0, or with
        /// clamp the value at the nearest border.
        /// </summary>
        public double Interpolate(Tuple<double, double> azimuthpolar, bool clamp)
        {
            double az = azimuthpolar.Item1, po = azimuthpolar.Item2;
            if (clamp)
            {
                az = Math.Max(AzimuthAngles.Min, Math.Min(AzimuthAngles.Max, az));
                po = Math.Max(PolarAngles.Min, Math.Min(PolarAngles.Max, po));
            }
            if (!AzimuthAngles.TryLocate(az, out int ai, out double af) || !PolarAngles.TryLocate(po, out int pi, out double pf))
                return 0;
            int ai1 = Math.Min(ai + 1, AzimuthAngles.Count - 1);
            int pi1 = Math.Min(pi + 1, PolarAngles.Count - 1);
            double v0 = DIntensities[pi, ai] * (1 - pf) + DIntensities[pi1, ai] * pf;
            double v1 = DIntensities[pi, ai1] * (1 - pf) + DIntensities[pi1, ai1] * pf;
            return v0 * (1 - af) + v1 * af;
        }

        /// <summary>
        /// The intensities as a double image: one row per azimuth angle, one column per polar angle.
        /// </summary>
        public Mat GetMat()
        {
            var mat = new Mat(AzimuthAngles.Count, PolarAngles.Count, MatType.CV_64FC1);
            var indexer = new Mat<double>(mat).GetIndexer();
            for (int p = 0; p < PolarAngles.Count; p++)
                for (int a = 0; a < AzimuthAngles.Count; a++)
                    indexer[a, p] = DIntensities[p, a];
            return mat;
        }
    }
}

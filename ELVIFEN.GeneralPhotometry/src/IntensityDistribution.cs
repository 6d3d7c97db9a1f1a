using System;
using OpenCvSharp;

namespace ELVIFEN.GeneralPhotometry
{
    /// <summary>
    /// Luminous intensity distribution in cd on a grid of (azimuth, polar) angles of a system of
    /// planes. DIntensities is indexed [azimuth index, polar index] (rows: azimuth, columns: polar).
    /// </summary>
    public class IntensityDistribution
    {
        public IntensityDistribution(ISystemOfPlanes coordinateSystem, AngleList azimuthAngles, AngleList polarAngles, double[,] intensities)
            : this(coordinateSystem, azimuthAngles, polarAngles, intensities, false)
        {
        }

        /// <summary>
        /// With copyIntensities the distribution keeps its own copy of the values, so a
        /// distribution made from another one's DIntensities does not share them.
        /// </summary>
        public IntensityDistribution(ISystemOfPlanes coordinateSystem, AngleList azimuthAngles, AngleList polarAngles, double[,] intensities, bool copyIntensities)
        {
            if (intensities.GetLength(0) != azimuthAngles.Count || intensities.GetLength(1) != polarAngles.Count)
                throw new ArgumentException("intensities must be [azimuth count, polar count]");
            CoordinateSystem = coordinateSystem;
            AzimuthAngles = azimuthAngles;
            PolarAngles = polarAngles;
            DIntensities = copyIntensities ? (double[,])intensities.Clone() : intensities;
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
        /// The intensity at (azimuth, polar): a grid node (within 1e-6 degree) is read directly,
        /// other angles within the ranges are interpolated; angles outside throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public double this[double azimuth, double polar]
        {
            get
            {
                int a = IndexOf(AzimuthAngles, azimuth), p = IndexOf(PolarAngles, polar);
                if (a >= 0 && p >= 0)
                    return DIntensities[a, p];
                var angles = Tuple.Create(azimuth, polar);
                if (!ContainsValue(angles))
                    throw new ArgumentOutOfRangeException(nameof(azimuth), $"({azimuth}, {polar}) lies outside the distribution");
                return Interpolate(angles, false);
            }
        }

        private static int IndexOf(AngleList angles, double angle)
        {
            for (int i = 0; i < angles.Count; i++)
                if (Math.Abs(angles[i] - angle) <= 1e-6)
                    return i;
            return -1;
        }

        /// <summary>A copy with every intensity times factor.</summary>
        public static IntensityDistribution operator *(IntensityDistribution distribution, double factor)
        {
            var values = new double[distribution.AzimuthAngles.Count, distribution.PolarAngles.Count];
            for (int a = 0; a < values.GetLength(0); a++)
                for (int p = 0; p < values.GetLength(1); p++)
                    values[a, p] = distribution.DIntensities[a, p] * factor;
            return new IntensityDistribution(distribution.CoordinateSystem, distribution.AzimuthAngles, distribution.PolarAngles, values);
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
            double v0 = DIntensities[ai, pi] * (1 - pf) + DIntensities[ai, pi1] * pf;
            double v1 = DIntensities[ai1, pi] * (1 - pf) + DIntensities[ai1, pi1] * pf;
            return v0 * (1 - af) + v1 * af;
        }

        /// <summary>The largest intensity; NaN for an empty distribution.</summary>
        public double Maximum
        {
            get
            {
                FindMaximum(out double max, out _);
                return max;
            }
        }

        /// <summary>
        /// (azimuth, polar) of the largest intensity; the first one found on ties.
        /// </summary>
        public Tuple<double, double> MaxAngles
        {
            get
            {
                FindMaximum(out _, out Tuple<double, double> angles);
                return angles;
            }
        }

        /// <summary>The smallest intensity; NaN for an empty distribution.</summary>
        public double Minimum
        {
            get
            {
                FindExtreme(-1, out double min, out _);
                return min;
            }
        }

        /// <summary>
        /// (azimuth, polar) of the smallest intensity as float angles; the first one found on
        /// ties, null for an empty distribution.
        /// </summary>
        public Tuple<float, float> MinPosition
        {
            get
            {
                FindExtreme(-1, out _, out Tuple<double, double> angles);
                return angles == null ? null : Tuple.Create((float)angles.Item1, (float)angles.Item2);
            }
        }

        private void FindMaximum(out double max, out Tuple<double, double> angles)
        {
            FindExtreme(1, out max, out angles);
        }

        /// <summary>sign 1 finds the maximum, -1 the minimum.</summary>
        private void FindExtreme(int sign, out double extreme, out Tuple<double, double> angles)
        {
            extreme = double.NaN;
            angles = null;
            for (int a = 0; a < AzimuthAngles.Count; a++)
                for (int p = 0; p < PolarAngles.Count; p++)
                    if (double.IsNaN(extreme) || sign * DIntensities[a, p] > sign * extreme)
                    {
                        extreme = DIntensities[a, p];
                        angles = Tuple.Create(AzimuthAngles[a], PolarAngles[p]);
                    }
        }

        /// <summary>
        /// Total luminous flux in lm: each intensity times the solid angle of its cell. For the
        /// A-alpha and B-beta (V-H) systems a cell is dAzimuth * (sin polar2 - sin polar1), for
        /// C-gamma dC * (cos gamma1 - cos gamma2); the cell borders lie half way to the
        /// neighbouring angles.
        /// </summary>
        public double TotalFlux
        {
            get
            {
                bool cgamma = CoordinateSystem is CGammaSystem;
                double rad = Math.PI / 180.0;
                double flux = 0;
                for (int a = 0; a < AzimuthAngles.Count; a++)
                {
                    double da = (CellBorder(AzimuthAngles, a, 1) - CellBorder(AzimuthAngles, a, -1)) * rad;
                    for (int p = 0; p < PolarAngles.Count; p++)
                    {
                        double p1 = CellBorder(PolarAngles, p, -1), p2 = CellBorder(PolarAngles, p, 1);
                        double dp = cgamma
                            ? Math.Cos(Math.Max(0, p1) * rad) - Math.Cos(Math.Min(180, p2) * rad)
                            : Math.Sin(Math.Min(90, p2) * rad) - Math.Sin(Math.Max(-90, p1) * rad);
                        flux += DIntensities[a, p] * da * dp;
                    }
                }
                return flux;
            }
        }

        private static double CellBorder(AngleList angles, int index, int side)
        {
            int neighbour = index + side;
            if (neighbour < 0 || neighbour >= angles.Count)
                return angles[index];
            return (angles[index] + angles[neighbour]) / 2;
        }

        /// <summary>
        /// The distribution as a PF image: columns are the polar angles (left to right), lines
        /// the azimuth angles from the largest (top) to the smallest.
        /// </summary>
        public Spatial.IO.Formats.PF IntensityDistributionToPF()
        {
            int columns = PolarAngles.Count, lines = AzimuthAngles.Count;
            var values = new double[columns, lines, 1];
            for (int c = 0; c < columns; c++)
                for (int l = 0; l < lines; l++)
                    values[c, l, 0] = DIntensities[lines - 1 - l, c];
            var pf = new Spatial.IO.Formats.PF(new Spatial.LuminanceImage { Values = values }, null, false);
            pf.SetCoordinates(PolarAngles.Min, PolarAngles.Max, AzimuthAngles.Max, AzimuthAngles.Min);
            return pf;
        }

        /// <summary>
        /// The intensities as a double image: one row per azimuth angle, the largest at the top
        /// (row 0, as in the angle images of Mat2Distribution), one column per polar angle.
        /// </summary>
        public Mat GetMat()
        {
            var mat = new Mat(AzimuthAngles.Count, PolarAngles.Count, MatType.CV_64FC1);
            var indexer = new Mat<double>(mat).GetIndexer();
            for (int p = 0; p < PolarAngles.Count; p++)
                for (int a = 0; a < AzimuthAngles.Count; a++)
                    indexer[AzimuthAngles.Count - 1 - a, p] = DIntensities[a, p];
            return mat;
        }
    }
}

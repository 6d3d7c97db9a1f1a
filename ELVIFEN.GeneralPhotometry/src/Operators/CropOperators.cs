using System;
using System.Collections.Generic;
using System.Linq;

namespace ELVIFEN.GeneralPhotometry.Operators
{
    /// <summary>
    /// Cuts a part out of an intensity distribution.
    /// </summary>
    public static class CropOperators
    {
        private const double Tolerance = 1e-6;

        /// <summary>
        /// The part of the distribution with azimuth angles in [azimuthFrom, azimuthTo] and polar
        /// angles in [polarFrom, polarTo] (bounds in either order). With coverBounds, the nearest
        /// angles outside a bound that lies between two angles are kept too, so the result covers
        /// the whole range (for a later resampling onto it). Throws ArgumentException if no angle
        /// is left on an axis.
        /// </summary>
        public static IntensityDistribution CropAzimuthAndPolar(IntensityDistribution distribution,
            double azimuthFrom, double azimuthTo, double polarFrom, double polarTo, bool coverBounds = false)
        {
            int[] azimuths = Select(distribution.AzimuthAngles, azimuthFrom, azimuthTo, coverBounds);
            int[] polars = Select(distribution.PolarAngles, polarFrom, polarTo, coverBounds);
            if (azimuths.Length == 0 || polars.Length == 0)
                throw new ArgumentException("The crop range does not contain any angle of the distribution");
            var values = new double[azimuths.Length, polars.Length];
            for (int a = 0; a < azimuths.Length; a++)
                for (int p = 0; p < polars.Length; p++)
                    values[a, p] = distribution.DIntensities[azimuths[a], polars[p]];
            AngleList azimuthList = distribution.AzimuthAngles is CircularAngleList
                ? new CircularAngleList(azimuths.Select(i => distribution.AzimuthAngles[i]), true)
                : new AngleList(azimuths.Select(i => distribution.AzimuthAngles[i]));
            return new IntensityDistribution(distribution.CoordinateSystem, azimuthList,
                new AngleList(polars.Select(i => distribution.PolarAngles[i])), values);
        }

        private static int[] Select(AngleList angles, double from, double to, bool coverBounds)
        {
            double min = Math.Min(from, to), max = Math.Max(from, to);
            double eps = Tolerance * Math.Max(1, Math.Max(Math.Abs(min), Math.Abs(max)));
            var result = new List<int>();
            for (int i = 0; i < angles.Count; i++)
            {
                double angle = angles[i];
                bool inside = angle >= min - eps && angle <= max + eps;
                if (!inside && coverBounds)
                {
                    // the neighbour towards the range lies inside it (or beyond the other bound)
                    inside = (angle < min && i + 1 < angles.Count && angles[i + 1] > min + eps)
                          || (angle > max && i > 0 && angles[i - 1] < max - eps);
                }
                if (inside)
                    result.Add(i);
            }
            return result.ToArray();
        }
    }
}

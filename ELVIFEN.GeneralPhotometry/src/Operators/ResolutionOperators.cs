using System;
using System.Linq;

namespace ELVIFEN.GeneralPhotometry.Operators
{
    /// <summary>
    /// Puts an intensity distribution onto another angle step.
    /// </summary>
    public static class ResolutionOperators
    {
        private const double Tolerance = 1e-6;

        /// <summary>
        /// True if both new steps are whole multiples of the evenly spaced current steps, so the
        /// new grid is a subset of the current one and ChangeRawResolution needs no interpolation.
        /// </summary>
        public static bool CanChangeRawResolution(IntensityDistribution distribution, double azimuthStep, double polarStep)
        {
            return RawFactor(distribution.AzimuthAngles, azimuthStep) > 0 && RawFactor(distribution.PolarAngles, polarStep) > 0;
        }

        /// <summary>
        /// Every n-th angle from the first one on, without interpolation; throws
        /// ArgumentException where CanChangeRawResolution is false.
        /// </summary>
        public static IntensityDistribution ChangeRawResolution(IntensityDistribution distribution, double azimuthStep, double polarStep)
        {
            int fa = RawFactor(distribution.AzimuthAngles, azimuthStep);
            int fp = RawFactor(distribution.PolarAngles, polarStep);
            if (fa <= 0 || fp <= 0)
                throw new ArgumentException("The steps are no whole multiples of the distribution's steps");
            int na = (distribution.AzimuthAngles.Count - 1) / fa + 1;
            int np = (distribution.PolarAngles.Count - 1) / fp + 1;
            var values = new double[na, np];
            for (int a = 0; a < na; a++)
                for (int p = 0; p < np; p++)
                    values[a, p] = distribution.DIntensities[a * fa, p * fp];
            return new IntensityDistribution(distribution.CoordinateSystem,
                Like(distribution.AzimuthAngles, Enumerable.Range(0, na).Select(i => distribution.AzimuthAngles[i * fa]).ToArray()),
                new AngleList(Enumerable.Range(0, np).Select(i => distribution.PolarAngles[i * fp])),
                values);
        }

        /// <summary>
        /// The distribution bilinearly interpolated onto angles from the smallest angle of each
        /// axis in the new steps up to the largest one (the last angle no further than it).
        /// </summary>
        public static IntensityDistribution ChangeResolution(IntensityDistribution distribution, double azimuthStep, double polarStep)
        {
            double[] azimuths = Angles(distribution.AzimuthAngles, azimuthStep);
            double[] polars = Angles(distribution.PolarAngles, polarStep);
            var values = new double[azimuths.Length, polars.Length];
            for (int a = 0; a < azimuths.Length; a++)
                for (int p = 0; p < polars.Length; p++)
                    values[a, p] = distribution.Interpolate(Tuple.Create(azimuths[a], polars[p]), true);
            return new IntensityDistribution(distribution.CoordinateSystem,
                Like(distribution.AzimuthAngles, azimuths), new AngleList(polars), values);
        }

        private static AngleList Like(AngleList original, double[] angles)
        {
            return original is CircularAngleList ? new CircularAngleList(angles, true) : new AngleList(angles);
        }

        private static double[] Angles(AngleList angles, double step)
        {
            step = Math.Abs(step);
            if (angles.Count < 2 || step <= 0)
                return angles.ToArray();
            double span = angles.Max - angles.Min;
            int count = (int)Math.Floor(span / step + Tolerance) + 1;
            return Enumerable.Range(0, count).Select(i => Math.Round(angles.Min + i * step, 9)).ToArray();
        }

        /// <summary>new step / current step if the list is evenly spaced and it is whole; else 0.</summary>
        private static int RawFactor(AngleList angles, double step)
        {
            step = Math.Abs(step);
            if (angles.Count < 2)
                return 1;
            double current = angles.StepSize;
            if (current <= 0 || step <= 0)
                return 0;
            for (int i = 1; i < angles.Count; i++)
                if (Math.Abs(angles[i] - angles[i - 1] - current) > Tolerance * Math.Max(1, current) * 1000)
                    return 0;
            double ratio = step / current;
            int factor = (int)Math.Round(ratio);
            return factor >= 1 && Math.Abs(ratio - factor) < 1e-4 ? factor : 0;
        }
    }
}

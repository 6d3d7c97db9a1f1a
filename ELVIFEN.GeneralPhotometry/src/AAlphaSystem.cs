using System;
using MathNet.Numerics.LinearAlgebra;

namespace ELVIFEN.GeneralPhotometry
{
    /// <summary>
    /// A-alpha system: the planes A turn about the horizontal x axis (A = vertical tilt of the
    /// plane, positive up); alpha is the angle within the plane, positive to the right.
    /// Direction = (sin alpha, cos alpha sin A, cos alpha cos A).
    /// </summary>
    public class AAlphaSystem : BaseSystem
    {
        public LuminousFluxComputations FluxComputation { get; set; } = LuminousFluxComputations.UseCaliSystem;

        /// <summary>
        /// Total luminous flux in lm of intensities[azimuth index, polar index] in cd (see
        /// <see cref="IntensityDistribution.TotalFlux"/>).
        /// </summary>
        public double ComputeTotalFlux(AngleList azimuthAngles, AngleList polarAngles, double[,] intensities)
        {
            return new IntensityDistribution(this, azimuthAngles, polarAngles, intensities).TotalFlux;
        }

        public override Tuple<double, double> GetAngles(Vector<double> direction)
        {
            double x = direction[0], y = direction[1], z = direction[2];
            double length = Math.Sqrt(x * x + y * y + z * z);
            double a = Math.Atan2(y, z) * Deg;
            double alpha = Math.Asin(Clamp(x / length)) * Deg;
            return Tuple.Create(a, alpha);
        }

        public override Vector<double> GetVector(double azimuth, double polar)
        {
            double a = azimuth * Rad, alpha = polar * Rad;
            return Build(Math.Sin(alpha), Math.Cos(alpha) * Math.Sin(a), Math.Cos(alpha) * Math.Cos(a));
        }
    }
}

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
        /// Total luminous flux in lm of intensities[azimuth index, polar index] in cd: each value
        /// times the solid angle of its cell, dA * (sin alpha2 - sin alpha1), the cell borders
        /// half way to the neighbouring angles (the outer cells end at the outer angles; alpha
        /// limited to +-90 degrees).
        /// </summary>
        public double ComputeTotalFlux(AngleList azimuthAngles, AngleList polarAngles, double[,] intensities)
        {
            double flux = 0;
            for (int i = 0; i < azimuthAngles.Count; i++)
            {
                double da = (CellBorder(azimuthAngles, i, 1) - CellBorder(azimuthAngles, i, -1)) * Rad;
                for (int j = 0; j < polarAngles.Count; j++)
                {
                    double alpha1 = Math.Max(-90, CellBorder(polarAngles, j, -1)) * Rad;
                    double alpha2 = Math.Min(90, CellBorder(polarAngles, j, 1)) * Rad;
                    flux += intensities[i, j] * da * (Math.Sin(alpha2) - Math.Sin(alpha1));
                }
            }
            return flux;
        }

        private static double CellBorder(AngleList angles, int index, int side)
        {
            int neighbour = index + side;
            if (neighbour < 0 || neighbour >= angles.Count)
                return angles[index];
            return (angles[index] + angles[neighbour]) / 2;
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

using System;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

namespace ELVIFEN.GeneralPhotometry
{
    /// <summary>
    /// Common part of the systems of planes: vector length handling and conversions between the
    /// systems.
    /// </summary>
    public abstract class BaseSystem : ISystemOfPlanes
    {
        protected const double Deg = 180.0 / Math.PI;
        protected const double Rad = Math.PI / 180.0;

        public abstract Tuple<double, double> GetAngles(Vector<double> direction);

        public abstract Vector<double> GetVector(double azimuth, double polar);

        public Vector<double> GetVector(double azimuth, double polar, double distance, double scale)
        {
            return GetVector(azimuth, polar) * (distance * scale);
        }

        /// <summary>
        /// Converts (A, alpha) of the A-alpha system to (B, beta) of the B-beta system for the same
        /// direction.
        /// </summary>
        public static Tuple<double, double> AAlphaToBBeta(Tuple<double, double> aalpha)
        {
            var v = new AAlphaSystem().GetVector(aalpha.Item1, aalpha.Item2);
            return new BBetaSystem().GetAngles(v);
        }

        protected static Vector<double> Build(double x, double y, double z)
        {
            return new DenseVector(new[] { x, y, z });
        }

        protected static double Clamp(double v)
        {
            return Math.Max(-1.0, Math.Min(1.0, v));
        }
    }
}

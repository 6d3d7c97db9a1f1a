using System;
using MathNet.Numerics.LinearAlgebra;

namespace ELVIFEN.GeneralPhotometry
{
    /// <summary>
    /// B-beta system: the planes B turn about the vertical y axis (B = horizontal angle, positive
    /// to the right); beta is the angle within the plane, positive up.
    /// Direction = (cos beta sin B, sin beta, cos beta cos B).
    /// </summary>
    public class BBetaSystem : BaseSystem
    {
        public override Tuple<double, double> GetAngles(Vector<double> direction)
        {
            double x = direction[0], y = direction[1], z = direction[2];
            double length = Math.Sqrt(x * x + y * y + z * z);
            double b = Math.Atan2(x, z) * Deg;
            double beta = Math.Asin(Clamp(y / length)) * Deg;
            return Tuple.Create(b, beta);
        }

        public override Vector<double> GetVector(double azimuth, double polar)
        {
            double b = azimuth * Rad, beta = polar * Rad;
            return Build(Math.Cos(beta) * Math.Sin(b), Math.Sin(beta), Math.Cos(beta) * Math.Cos(b));
        }
    }
}

using System;
using MathNet.Numerics.LinearAlgebra;

namespace ELVIFEN.GeneralPhotometry
{
    /// <summary>
    /// C-gamma system: the polar axis points down (-y), gamma = 0 at nadir; the half planes C turn
    /// about it, C = 0 towards the optical axis z and C = 90 towards x.
    /// Direction = (sin gamma sin C, -cos gamma, sin gamma cos C).
    /// </summary>
    public class CGammaSystem : BaseSystem
    {
        public override Tuple<double, double> GetAngles(Vector<double> direction)
        {
            double x = direction[0], y = direction[1], z = direction[2];
            double length = Math.Sqrt(x * x + y * y + z * z);
            double gamma = Math.Acos(Clamp(-y / length)) * Deg;
            double c = Math.Atan2(x, z) * Deg;
            if (c < 0)
                c += 360;
            return Tuple.Create(c, gamma);
        }

        public override Vector<double> GetVector(double azimuth, double polar)
        {
            double c = azimuth * Rad, gamma = polar * Rad;
            return Build(Math.Sin(gamma) * Math.Sin(c), -Math.Cos(gamma), Math.Sin(gamma) * Math.Cos(c));
        }
    }
}

using System.Globalization;

namespace Tools.Lighting.Coordinates
{
    /// <summary>
    /// A direction in the A-alpha system: horizontal angle <see cref="H"/> (A, rotation about the
    /// vertical axis) and vertical angle <see cref="V"/> (alpha, elevation), both in radians.
    /// </summary>
    public class AAlphaCoordinate
    {
        public AAlphaCoordinate(double h, double v)
        {
            H = h;
            V = v;
        }

        /// <summary>Horizontal angle in radians.</summary>
        public double H { get; private set; }

        /// <summary>Vertical angle in radians.</summary>
        public double V { get; private set; }

        public double HDegree
        {
            get { return H * 180.0 / System.Math.PI; }
        }

        public double VDegree
        {
            get { return V * 180.0 / System.Math.PI; }
        }

        /// <summary>
        /// Unit vector of the direction: x along the axis (H = V = 0), y to the side, z up:
        /// x = cos V · cos H, y = cos V · sin H, z = sin V.
        /// </summary>
        public void GetVector(out double x, out double y, out double z)
        {
            x = System.Math.Cos(V) * System.Math.Cos(H);
            y = System.Math.Cos(V) * System.Math.Sin(H);
            z = System.Math.Sin(V);
        }

        protected static double ToRadians(double degree)
        {
            return degree * System.Math.PI / 180.0;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(H {0:0.###}°, V {1:0.###}°)", HDegree, VDegree);
        }
    }
}

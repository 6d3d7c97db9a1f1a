using System.Globalization;

namespace Tools.Lighting.Stitching
{
    /// <summary>A goniometer position, horizontal and vertical angle in radians.</summary>
    public class GoniometerPosition
    {
        public GoniometerPosition(double h, double v)
        {
            H = h;
            V = v;
        }

        public double H { get; private set; }

        public double V { get; private set; }

        public double HDegree
        {
            get { return H * 180.0 / System.Math.PI; }
        }

        public double VDegree
        {
            get { return V * 180.0 / System.Math.PI; }
        }

        /// <summary>Horizontal angle rounded to whole millidegrees.</summary>
        public int HMilliDegree
        {
            get { return (int)System.Math.Round(HDegree * 1000.0); }
        }

        /// <summary>Vertical angle rounded to whole millidegrees.</summary>
        public int VMilliDegree
        {
            get { return (int)System.Math.Round(VDegree * 1000.0); }
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "H={0:0.###}°, V={1:0.###}°", HDegree, VDegree);
        }
    }
}

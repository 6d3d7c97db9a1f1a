using System.Globalization;
using Tools.Lighting.Coordinates;

namespace Tools.Lighting.Stitching
{
    /// <summary>A goniometer position, horizontal and vertical angle in radians.</summary>
    public class GoniometerPosition : AAlphaCoordinate
    {
        public GoniometerPosition(double h, double v)
            : base(h, v)
        {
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

using System.Globalization;
using Tools.Lighting.Coordinates;

namespace Tools.Lighting.Stitching
{
    /// <summary>The range of goniometer positions that may be used for stitching (radians).</summary>
    public class GoniometerInfo
    {
        public GoniometerInfo(double minH, double maxH, double minV, double maxV)
        {
            MinH = System.Math.Min(minH, maxH);
            MaxH = System.Math.Max(minH, maxH);
            MinV = System.Math.Min(minV, maxV);
            MaxV = System.Math.Max(minV, maxV);
        }

        public double MinH { get; private set; }
        public double MaxH { get; private set; }
        public double MinV { get; private set; }
        public double MaxV { get; private set; }

        /// <summary>
        /// A camera looking off the goniometer axis by <paramref name="cameraOffset"/> covers the
        /// directions of the goniometer range moved by that offset, so the usable goniometer
        /// positions move by the negative offset. Returns true if the range changed.
        /// </summary>
        public bool ApplyOffset(CameraCoordinate cameraOffset)
        {
            if (cameraOffset == null || (cameraOffset.H == 0 && cameraOffset.V == 0))
                return false;
            MinH -= cameraOffset.H;
            MaxH -= cameraOffset.H;
            MinV -= cameraOffset.V;
            MaxV -= cameraOffset.V;
            return true;
        }

        /// <summary>True if the position lies in the range (with a tolerance of a millidegree).</summary>
        internal bool Contains(GoniometerPosition position)
        {
            double tolerance = 0.001 * System.Math.PI / 180;
            return position.H >= MinH - tolerance && position.H <= MaxH + tolerance
                && position.V >= MinV - tolerance && position.V <= MaxV + tolerance;
        }

        public override string ToString()
        {
            double f = 180 / System.Math.PI;
            return string.Format(CultureInfo.InvariantCulture, "H {0:0.###}° .. {1:0.###}°, V {2:0.###}° .. {3:0.###}°",
                MinH * f, MaxH * f, MinV * f, MaxV * f);
        }
    }
}

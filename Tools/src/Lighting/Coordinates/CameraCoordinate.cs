/*
 * Holds a direction relative to the camera axis in radians, with the angles, vector and text of
 * its base.
 */
namespace Tools.Lighting.Coordinates
{
    /// <summary>A direction relative to the camera axis (radians).</summary>
    public class CameraCoordinate : AAlphaCoordinate
    {
        public CameraCoordinate(double h, double v)
            : base(h, v)
        {
        }

        /// <summary>
        /// Takes degrees, e.g. 90 becomes π/2.
        /// </summary>
        public static CameraCoordinate FromHVDegree(double hDegree, double vDegree)
        {
            return new CameraCoordinate(ToRadians(hDegree), ToRadians(vDegree));
        }
    }
}

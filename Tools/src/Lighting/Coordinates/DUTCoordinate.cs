namespace Tools.Lighting.Coordinates
{
    /// <summary>A direction in the system of the device under test (radians).</summary>
    public class DUTCoordinate : AAlphaCoordinate
    {
        public DUTCoordinate(double h, double v)
            : base(h, v)
        {
        }

        public static DUTCoordinate FromHVDegree(double hDegree, double vDegree)
        {
            return new DUTCoordinate(ToRadians(hDegree), ToRadians(vDegree));
        }
    }
}

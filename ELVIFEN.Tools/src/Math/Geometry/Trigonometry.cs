namespace ELVIFEN.Tools.Math.Geometry
{
    /// <summary>
    /// Angle unit conversions.
    /// </summary>
    public static class Trigonometry
    {
        /// <summary>
        /// Converts radians to degrees.
        /// </summary>
        public static double Degree(double radian)
        {
            return radian * 180.0 / System.Math.PI;
        }
    }
}

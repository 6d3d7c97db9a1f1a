namespace Tools.Lighting.Colorimetry
{
    /// <summary>
    /// Colour temperature of a chromaticity as the laboratory reports it.
    /// </summary>
    public static class ColorTemperature
    {
        /// <summary>
        /// Correlated colour temperature in K of the chromaticity x, y (nearest Planckian radiator
        /// in the CIE 1960 uv diagram); NaN when there is none between 1000 K and 15000 K.
        /// </summary>
        public static double Colortemp_elvifen(double x, double y)
        {
            return Calculations.GetCCT(x, y);
        }
    }
}

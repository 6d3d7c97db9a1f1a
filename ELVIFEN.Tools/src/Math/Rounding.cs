namespace ELVIFEN.Tools.Math
{
    /// <summary>
    /// Rounding helpers.
    /// </summary>
    public static class Rounding
    {
        /// <summary>
        /// Rounds a value to the given number of decimal digits (away from zero at .5).
        /// </summary>
        public static double Round(double value, int digits)
        {
            return System.Math.Round(value, digits, System.MidpointRounding.AwayFromZero);
        }
    }
}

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
        /// <summary>
        /// True if the two values differ by at most tolerance.
        /// </summary>
        public static bool IsCloseTo(double value, double other, double tolerance)
        {
            return System.Math.Abs(value - other) <= tolerance;
        }

        /// <summary>
        /// Decimal places of a value without trailing zeros, e.g. 0.25 gives 2 and 3.0 gives 0.
        /// </summary>
        public static int GetNumberOfDecimalPlaces(decimal value)
        {
            value = System.Math.Abs(value) / 1.000000000000000000000000000000000m;
            return (System.Decimal.GetBits(value)[3] >> 16) & 0xFF;
        }
    }
}

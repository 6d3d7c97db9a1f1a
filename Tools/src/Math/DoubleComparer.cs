namespace Tools.Math
{
    /// <summary>Comparison of doubles with an absolute tolerance.</summary>
    public static class DoubleComparer
    {
        /// <summary>True if the value lies within <paramref name="epsilon"/> of zero.</summary>
        public static bool IsZeroOrSimilar(double value, double epsilon)
        {
            return System.Math.Abs(value) <= epsilon;
        }
    }
}

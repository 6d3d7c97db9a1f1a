namespace Tools.Math
{
    /// <summary>Comparison of floats with an absolute tolerance.</summary>
    public static class FloatComparer
    {
        /// <summary>True if the two values differ by at most <paramref name="epsilon"/>.</summary>
        public static bool AreSimilar(float a, float b, float epsilon)
        {
            if (a == b)
                return true;
            return System.Math.Abs(a - b) <= epsilon;
        }
    }
}

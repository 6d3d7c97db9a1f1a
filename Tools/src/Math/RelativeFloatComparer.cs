namespace Tools.Math
{
    /// <summary>Comparison of floats with a tolerance relative to their size.</summary>
    public static class RelativeFloatComparer
    {
        /// <summary>
        /// True if the difference is at most <paramref name="relativeErrorTolerance"/> times the
        /// larger magnitude, e.g. 25.0 and 25.02 with 0.001.
        /// </summary>
        public static bool AreSimilar(float a, float b, float relativeErrorTolerance)
        {
            if (a == b)
                return true;
            float largest = System.Math.Max(System.Math.Abs(a), System.Math.Abs(b));
            return System.Math.Abs(a - b) <= relativeErrorTolerance * largest;
        }
    }
}

namespace Tools.Math
{
    /// <summary>Linear interpolation helpers.</summary>
    public static class Interpolation
    {
        /// <summary>
        /// The value at <paramref name="x"/> on the straight line through (x0, y0) and (x1, y1).
        /// With x0 equal to x1 the line is undefined and y0 is returned.
        /// </summary>
        public static float Linear(float x, float x0, float x1, float y0, float y1)
        {
            if (x1 == x0)
                return y0;
            return y0 + (x - x0) * (y1 - y0) / (x1 - x0);
        }

        /// <summary>The value at fraction <paramref name="t"/> between a (t = 0) and b (t = 1).</summary>
        public static float Linear(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        /// <summary>
        /// Inverse of <see cref="Linear(float,float,float)"/>: the fraction t at which the line from
        /// a to b reaches <paramref name="value"/>; 0 when a equals b.
        /// </summary>
        public static float LinearInverse(float a, float b, float value)
        {
            if (a == b)
                return 0;
            return (value - a) / (b - a);
        }
    }
}

namespace ELVIFEN.Tools.Math.Interpolations
{
    /// <summary>
    /// Bilinear interpolation on a rectilinear grid.
    /// </summary>
    public static class BilinearInterpolation
    {
        /// <summary>
        /// Interpolates values[i, j] given at (xs[i], ys[j]) at the point (x, y). xs and ys must be
        /// ascending; points outside the grid are clamped to the border cells (linear extrapolation).
        /// </summary>
        public static double Interpolate(double[] xs, double[] ys, double[,] values, double x, double y)
        {
            int i = FindInterval(xs, x);
            int j = FindInterval(ys, y);
            if (xs.Length == 1 && ys.Length == 1)
                return values[0, 0];
            if (xs.Length == 1)
            {
                double ty0 = (y - ys[j]) / (ys[j + 1] - ys[j]);
                return values[0, j] * (1 - ty0) + values[0, j + 1] * ty0;
            }
            if (ys.Length == 1)
            {
                double tx0 = (x - xs[i]) / (xs[i + 1] - xs[i]);
                return values[i, 0] * (1 - tx0) + values[i + 1, 0] * tx0;
            }
            double tx = (x - xs[i]) / (xs[i + 1] - xs[i]);
            double ty = (y - ys[j]) / (ys[j + 1] - ys[j]);
            double v0 = values[i, j] * (1 - tx) + values[i + 1, j] * tx;
            double v1 = values[i, j + 1] * (1 - tx) + values[i + 1, j + 1] * tx;
            return v0 * (1 - ty) + v1 * ty;
        }

        private static int FindInterval(double[] axis, double v)
        {
            if (axis.Length < 2)
                return 0;
            int i = 0;
            while (i < axis.Length - 2 && v > axis[i + 1])
                i++;
            return i;
        }
    }
}

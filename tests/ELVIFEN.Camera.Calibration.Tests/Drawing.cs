using System;
using OpenCvSharp;

namespace ELVIFEN.Camera.Calibration.Tests
{
    /// <summary>
    /// Synthetic target images for the tests.
    /// </summary>
    internal static class Drawing
    {
        /// <summary>
        /// White image with a chessboard of (innerw + 1) x (innerh + 1) squares of square px, the
        /// first inner corner at (origin + square, origin + square).
        /// </summary>
        public static Mat Chessboard(int innerw, int innerh, int square, int origin, Size size)
        {
            var img = new Mat(size, MatType.CV_8UC1, Scalar.All(255));
            for (int y = 0; y <= innerh; y++)
                for (int x = 0; x <= innerw; x++)
                    if ((x + y) % 2 == 0)
                        img.Rectangle(new Rect(origin + x * square, origin + y * square, square, square), Scalar.All(0), -1);
            return img;
        }

        /// <summary>
        /// Camera view of a flat texture (scale px per mm, origin at the texture centre) lying in
        /// the plane z = 0, seen by a pinhole camera f, (cx, cy) with the board rotated by rx, ry
        /// (degrees) and at distance mm.
        /// </summary>
        public static Mat View(Mat texture, double scale, double rx, double ry, double distance, double f, Size size)
        {
            double ax = rx * Math.PI / 180, ay = ry * Math.PI / 180;
            var rX = new double[,] { { 1, 0, 0 }, { 0, Math.Cos(ax), -Math.Sin(ax) }, { 0, Math.Sin(ax), Math.Cos(ax) } };
            var rY = new double[,] { { Math.Cos(ay), 0, Math.Sin(ay) }, { 0, 1, 0 }, { -Math.Sin(ay), 0, Math.Cos(ay) } };
            var r = Mul(rY, rX);
            var k = new double[,] { { f, 0, size.Width / 2.0 }, { 0, f, size.Height / 2.0 }, { 0, 0, 1 } };
            // board mm -> camera: [r1 r2 t]
            var m = new double[,] { { r[0, 0], r[0, 1], 0 }, { r[1, 0], r[1, 1], 0 }, { r[2, 0], r[2, 1], distance } };
            // texture px -> board mm
            var s = new double[,] { { 1 / scale, 0, -texture.Width / (2 * scale) }, { 0, 1 / scale, -texture.Height / (2 * scale) }, { 0, 0, 1 } };
            var h = Mul(Mul(k, m), s);
            var view = new Mat();
            using (var hm = Mat<double>.FromArray(h))
                Cv2.WarpPerspective(texture, view, hm, size, InterpolationFlags.Linear, BorderTypes.Constant, Scalar.All(255));
            return view;
        }

        private static double[,] Mul(double[,] a, double[,] b)
        {
            var r = new double[3, 3];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    for (int l = 0; l < 3; l++)
                        r[i, j] += a[i, l] * b[l, j];
            return r;
        }
    }
}

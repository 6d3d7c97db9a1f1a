using System;
using System.Collections.Generic;
using System.Linq;
using OpenCvSharp;

namespace ELVIFEN.OpenCVSharp
{
    /// <summary>
    /// Edges, rounding and conversions of rectangles (OpenCV convention: Top = Y, Bottom = Y +
    /// Height).
    /// </summary>
    public static class RectExtensions
    {
        public static double Left(Rect2d rect) => rect.X;
        public static double Right(Rect2d rect) => rect.X + rect.Width;
        public static double Top(Rect2d rect) => rect.Y;
        public static double Bottom(Rect2d rect) => rect.Y + rect.Height;

        public static float Left(Rect2f rect) => rect.X;
        public static float Right(Rect2f rect) => rect.X + rect.Width;
        public static float Top(Rect2f rect) => rect.Y;
        public static float Bottom(Rect2f rect) => rect.Y + rect.Height;

        /// <summary>
        /// The smallest rectangle on the grid of the resolution that contains the rectangle
        /// (left/top rounded down, right/bottom rounded up to multiples of resolution).
        /// </summary>
        public static Rect2f Round(this Rect2f rect, double resolution)
        {
            var r = rect.ToRect2d().Round(resolution);
            return new Rect2f((float)r.X, (float)r.Y, (float)r.Width, (float)r.Height);
        }

        public static Rect2d Round(this Rect2d rect, double resolution)
        {
            // rounding to 6 digits first keeps values like 0.30000001 from jumping a whole step
            double left = System.Math.Floor(System.Math.Round(rect.X / resolution, 6)) * resolution;
            double top = System.Math.Floor(System.Math.Round(rect.Y / resolution, 6)) * resolution;
            double right = System.Math.Ceiling(System.Math.Round((rect.X + rect.Width) / resolution, 6)) * resolution;
            double bottom = System.Math.Ceiling(System.Math.Round((rect.Y + rect.Height) / resolution, 6)) * resolution;
            return new Rect2d(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// The axis-parallel rectangle inside a quadrilateral given by its four corners (any
        /// order): the second smallest and second largest x and y of the corners.
        /// </summary>
        public static Rect2f FromCornerPoints(Point2f[] corners)
        {
            if (corners == null || corners.Length != 4)
                throw new ArgumentException("four corner points expected", nameof(corners));
            float[] xs = corners.Select(c => c.X).OrderBy(v => v).ToArray();
            float[] ys = corners.Select(c => c.Y).OrderBy(v => v).ToArray();
            return new Rect2f(xs[1], ys[1], xs[2] - xs[1], ys[2] - ys[1]);
        }

        /// <summary>
        /// The largest rectangle with edges on the given number of decimal places that lies inside
        /// the rectangle (left/top rounded up, right/bottom rounded down).
        /// </summary>
        public static Rect2f RoundToInner(this Rect2f rect, int decimals)
        {
            double factor = System.Math.Pow(10, decimals);
            // rounding to 6 digits first keeps values like 0.30000001 from losing a whole step
            double left = System.Math.Ceiling(System.Math.Round(rect.X * factor, 6)) / factor;
            double top = System.Math.Ceiling(System.Math.Round(rect.Y * factor, 6)) / factor;
            double right = System.Math.Floor(System.Math.Round((rect.X + rect.Width) * factor, 6)) / factor;
            double bottom = System.Math.Floor(System.Math.Round((rect.Y + rect.Height) * factor, 6)) / factor;
            return new Rect2f((float)left, (float)top, (float)(right - left), (float)(bottom - top));
        }

        /// <summary>
        /// The largest whole-pixel rectangle inside the rectangle.
        /// </summary>
        public static Rect RoundToInner(this Rect2f rect)
        {
            Rect2f r = rect.RoundToInner(0);
            return new Rect((int)r.X, (int)r.Y, (int)r.Width, (int)r.Height);
        }

        /// <summary>
        /// The rectangle inside the quadrilateral into which the homography h maps the corners of
        /// the rectangle.
        /// </summary>
        public static Rect2f PerspectiveTransform(this Rect2f rect, double[,] h)
        {
            return FromCornerPoints(rect.GetCornerPoints(true).PerspectiveTransform(h));
        }

        public static Rect2d ToRect2d(this Rect2f rect) => new Rect2d(rect.X, rect.Y, rect.Width, rect.Height);

        public static Rect2f ToRect2f(this Rect2d rect) => new Rect2f((float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height);

        /// <summary>
        /// The corners, starting top left: clockwise (TL, TR, BR, BL) or, with false,
        /// counter-clockwise (TL, BL, BR, TR).
        /// </summary>
        public static Point2f[] GetCornerPoints(this Rect2f rect, bool clockwise)
        {
            var tl = new Point2f(rect.X, rect.Y);
            var tr = new Point2f(rect.X + rect.Width, rect.Y);
            var br = new Point2f(rect.X + rect.Width, rect.Y + rect.Height);
            var bl = new Point2f(rect.X, rect.Y + rect.Height);
            return clockwise ? new[] { tl, tr, br, bl } : new[] { tl, bl, br, tr };
        }

        public static Size2d ToSize2d(this Size size) => new Size2d(size.Width, size.Height);

        /// <summary>
        /// The size grown by dx and dy.
        /// </summary>
        public static Size Inflate(this Size size, int dx, int dy) => new Size(size.Width + dx, size.Height + dy);
    }
}

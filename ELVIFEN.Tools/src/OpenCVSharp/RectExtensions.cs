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

using System;
using System.Collections.Generic;
using System.Linq;
using OpenCvSharp;
using ELVIFEN.Tools.Data;

namespace ELVIFEN.OpenCVSharp
{
    /// <summary>
    /// Geometry on OpenCV points: conversions, homographies, ordering, grid classification and
    /// camera pose.
    /// </summary>
    public static class PointExtensions
    {
        #region unit square

        /// <summary>
        /// Corners of the unit square, top left clockwise: (0,0), (1,0), (1,1), (0,1).
        /// </summary>
        public static Point2d[] ZeroToOneRectanglePoint2d
        {
            get { return new[] { new Point2d(0, 0), new Point2d(1, 0), new Point2d(1, 1), new Point2d(0, 1) }; }
        }

        /// <summary>
        /// Corners of the unit square, top left clockwise: (0,0), (1,0), (1,1), (0,1).
        /// </summary>
        public static Point2f[] ZeroToOneRectanglePoint2f
        {
            get { return new[] { new Point2f(0, 0), new Point2f(1, 0), new Point2f(1, 1), new Point2f(0, 1) }; }
        }

        #endregion

        #region conversions

        public static Point2d[] ToPoint2d(this IEnumerable<Point2f> points)
        {
            return points.Select(p => new Point2d(p.X, p.Y)).ToArray();
        }

        /// <summary>
        /// Components of the vector as an array.
        /// </summary>
        public static double[] ToArray(this Vec3d vec)
        {
            return new[] { vec.Item0, vec.Item1, vec.Item2 };
        }

        #endregion

        #region homographies

        /// <summary>
        /// 3x3 homography mapping the source points onto the destination points (exact for four
        /// points, least squares for more).
        /// </summary>
        public static double[,] ComputeHomography(this IEnumerable<Point2d> source, IEnumerable<Point2d> destination)
        {
            using (var h = Cv2.FindHomography(source, destination))
            {
                if (h.Empty())
                    throw new InvalidOperationException("no homography found");
                h.GetRectangularArray(out double[,] result);
                return result;
            }
        }

        public static double[,] ComputeHomography(this IEnumerable<Point2f> source, IEnumerable<Point2f> destination)
        {
            return source.ToPoint2d().ComputeHomography(destination.ToPoint2d());
        }

        /// <summary>
        /// Inverse of a square matrix by Gauss-Jordan elimination with partial pivoting. Throws an
        /// InvalidOperationException for a singular matrix.
        /// </summary>
        public static double[,] Inverse(this double[,] matrix)
        {
            int n = matrix.GetLength(0);
            if (n != matrix.GetLength(1))
                throw new ArgumentException("matrix is not square");
            var a = (double[,])matrix.Clone();
            var inv = new double[n, n];
            for (int i = 0; i < n; i++)
                inv[i, i] = 1;
            for (int col = 0; col < n; col++)
            {
                int pivot = col;
                for (int r = col + 1; r < n; r++)
                    if (System.Math.Abs(a[r, col]) > System.Math.Abs(a[pivot, col]))
                        pivot = r;
                if (a[pivot, col] == 0)
                    throw new InvalidOperationException("matrix is singular");
                if (pivot != col)
                {
                    for (int k = 0; k < n; k++)
                    {
                        var t = a[col, k]; a[col, k] = a[pivot, k]; a[pivot, k] = t;
                        t = inv[col, k]; inv[col, k] = inv[pivot, k]; inv[pivot, k] = t;
                    }
                }
                double d = a[col, col];
                for (int k = 0; k < n; k++)
                {
                    a[col, k] /= d;
                    inv[col, k] /= d;
                }
                for (int r = 0; r < n; r++)
                {
                    if (r == col) continue;
                    double f = a[r, col];
                    if (f == 0) continue;
                    for (int k = 0; k < n; k++)
                    {
                        a[r, k] -= f * a[col, k];
                        inv[r, k] -= f * inv[col, k];
                    }
                }
            }
            return inv;
        }

        public static Point2d PerspectiveTransform(this Point2d point, double[,] h)
        {
            double w = h[2, 0] * point.X + h[2, 1] * point.Y + h[2, 2];
            return new Point2d((h[0, 0] * point.X + h[0, 1] * point.Y + h[0, 2]) / w,
                               (h[1, 0] * point.X + h[1, 1] * point.Y + h[1, 2]) / w);
        }

        public static Point2f PerspectiveTransform(this Point2f point, double[,] h)
        {
            var p = new Point2d(point.X, point.Y).PerspectiveTransform(h);
            return new Point2f((float)p.X, (float)p.Y);
        }

        public static Point2f[] PerspectiveTransform(this Point2f[] points, double[,] h)
        {
            return points.Select(p => p.PerspectiveTransform(h)).ToArray();
        }

        #endregion

        #region shapes

        /// <summary>
        /// Axis-aligned bounding rectangle of the points.
        /// </summary>
        public static Rect2f GetBoundingRect(this IEnumerable<Point2f> points)
        {
            float minx = points.Min(p => p.X), maxx = points.Max(p => p.X);
            float miny = points.Min(p => p.Y), maxy = points.Max(p => p.Y);
            return new Rect2f(minx, miny, maxx - minx, maxy - miny);
        }

        /// <summary>
        /// Four points of the set closest to the corners of the reference rectangle, top left
        /// clockwise. The reference is the image rectangle of the given size, or the bounding
        /// rectangle of the points when the size is empty.
        /// </summary>
        public static Point2f[] GetBoundingTrapezoid(this IEnumerable<Point2f> points, Size imagesize = default)
        {
            var pts = points.ToArray();
            Rect2f r = imagesize.Width > 0 && imagesize.Height > 0 ? new Rect2f(0, 0, imagesize.Width, imagesize.Height) : pts.GetBoundingRect();
            var corners = new[] { new Point2f(r.X, r.Y), new Point2f(r.X + r.Width, r.Y), new Point2f(r.X + r.Width, r.Y + r.Height), new Point2f(r.X, r.Y + r.Height) };
            return corners.Select(c => pts.OrderBy(p => p.DistanceTo(c)).First()).ToArray();
        }

        /// <summary>
        /// Moves every point away from the centroid of the set by f in x and in y (in place) and
        /// returns the array.
        /// </summary>
        public static Point2f[] Inflate(this Point2f[] points, float f)
        {
            return points.Inflate(f, f);
        }

        /// <summary>
        /// Moves every point away from the centroid of the set by fx in x and fy in y (in place)
        /// and returns the array.
        /// </summary>
        public static Point2f[] Inflate(this Point2f[] points, float fx, float fy)
        {
            float cx = points.Average(p => p.X), cy = points.Average(p => p.Y);
            for (int i = 0; i < points.Length; i++)
                points[i] = new Point2f(points[i].X + System.Math.Sign(points[i].X - cx) * fx, points[i].Y + System.Math.Sign(points[i].Y - cy) * fy);
            return points;
        }

        /// <summary>
        /// Convex hull of the points (OpenCV), clockwise in image coordinates.
        /// </summary>
        public static Point2f[] GetConvexHullOpenCV(this IEnumerable<Point2f> points)
        {
            return Cv2.ConvexHull(points, true);
        }

        /// <summary>
        /// Reduces a closed polygon to <paramref name="corners"/> points with Douglas-Peucker,
        /// searching the tolerance by bisection for at most <paramref name="maxiterations"/> steps.
        /// Returns the closest approximation found.
        /// </summary>
        public static IEnumerable<Point2f> SimplifyPolygon(this IEnumerable<Point2f> polygon, int corners, int maxiterations)
        {
            var pts = polygon.ToArray();
            if (pts.Length <= corners)
                return pts;
            double lo = 0, hi = Cv2.ArcLength(pts, true);
            Point2f[] best = pts;
            for (int i = 0; i < maxiterations; i++)
            {
                double eps = (lo + hi) / 2;
                var approx = Cv2.ApproxPolyDP(pts, eps, true);
                if (System.Math.Abs(approx.Length - corners) < System.Math.Abs(best.Length - corners) || (approx.Length == corners))
                    best = approx;
                if (approx.Length == corners)
                    break;
                if (approx.Length > corners)
                    lo = eps;
                else
                    hi = eps;
            }
            return best;
        }

        /// <summary>
        /// Orders points clockwise (image coordinates, y down) around their centroid, starting with
        /// the point of smallest x + y (the top left one).
        /// </summary>
        public static Point2f[] EnsureTopLeftClockwiseOrder(this IEnumerable<Point2f> points)
        {
            var pts = points.ToArray();
            float cx = pts.Average(p => p.X), cy = pts.Average(p => p.Y);
            var sorted = pts.OrderBy(p => System.Math.Atan2(p.Y - cy, p.X - cx)).ToList();
            int start = sorted.IndexOf(sorted.OrderBy(p => p.X + p.Y).First());
            return sorted.Skip(start).Concat(sorted.Take(start)).ToArray();
        }

        #endregion

        #region pixel clusters

        /// <summary>
        /// Groups pixels whose chains of neighbours are closer than <paramref name="distance"/>
        /// (single linkage) and returns one rounded mean point per group, ordered by first pixel.
        /// </summary>
        public static IEnumerable<Point> GetUniquePoints(this IEnumerable<Point> points, int distance)
        {
            var pts = points.ToArray();
            var parent = Enumerable.Range(0, pts.Length).ToArray();
            Func<int, int> find = null;
            find = i => parent[i] == i ? i : (parent[i] = find(parent[i]));
            var cells = new Dictionary<long, List<int>>();
            int cell = System.Math.Max(1, distance);
            Func<int, int, long> key = (cx, cy) => ((long)cx << 32) ^ (uint)cy;
            long d2 = (long)distance * distance;
            for (int i = 0; i < pts.Length; i++)
            {
                int cx = (int)System.Math.Floor((double)pts[i].X / cell), cy = (int)System.Math.Floor((double)pts[i].Y / cell);
                for (int dx = -1; dx <= 1; dx++)
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        if (!cells.TryGetValue(key(cx + dx, cy + dy), out var list))
                            continue;
                        foreach (var j in list)
                        {
                            long ddx = pts[i].X - pts[j].X, ddy = pts[i].Y - pts[j].Y;
                            if (ddx * ddx + ddy * ddy < d2)
                                parent[find(i)] = find(j);
                        }
                    }
                if (!cells.TryGetValue(key(cx, cy), out var own))
                    cells[key(cx, cy)] = own = new List<int>();
                own.Add(i);
            }
            var groups = new Dictionary<int, List<Point>>();
            var order = new List<int>();
            for (int i = 0; i < pts.Length; i++)
            {
                int r = find(i);
                if (!groups.TryGetValue(r, out var g))
                {
                    groups[r] = g = new List<Point>();
                    order.Add(r);
                }
                g.Add(pts[i]);
            }
            return order.Select(r => new Point((int)System.Math.Round(groups[r].Average(p => p.X)), (int)System.Math.Round(groups[r].Average(p => p.Y)))).ToList();
        }

        /// <summary>
        /// Smallest distance between two points of the set (0 for fewer than two points).
        /// </summary>
        public static double ComputeMinimumDistance(this IEnumerable<Point> points)
        {
            var pts = points.ToArray();
            double min = double.MaxValue;
            for (int i = 0; i < pts.Length; i++)
                for (int j = i + 1; j < pts.Length; j++)
                    min = System.Math.Min(min, pts[i].DistanceTo(pts[j]));
            return pts.Length < 2 ? 0 : min;
        }

        #endregion

        #region grids

        /// <summary>
        /// Sorts points into a [width, height] grid. The points are mapped by the homography
        /// (image to unit square, for example from the outer quad of the grid); their mapped
        /// extent in each axis is scaled to the index range and every point goes to the nearest
        /// row. A row holding exactly width points is numbered by x order (so staggered grids sort
        /// too); in other rows every point goes to the nearest column. When two points claim a
        /// cell, the one nearer to the cell position wins; points more than
        /// <paramref name="tolerance"/> rows off are dropped (0: no limit). If this leaves cells
        /// empty, the points are also sorted in the frame of their minimum-area rectangle and the
        /// fuller grid is returned. Empty cells hold null.
        /// </summary>
        public static Point2f?[,] ClassifyPoints(this IEnumerable<Point2f> points, double[,] homography, Size gridsize, int tolerance = 0)
        {
            var pts = points.Where(p => !float.IsNaN(p.X) && !float.IsNaN(p.Y)).ToArray();
            if (pts.Length == 0)
                return new Point2f?[gridsize.Width, gridsize.Height];
            var result = Classify(pts, pts.Select(p => p.PerspectiveTransform(homography)).ToArray(), gridsize, tolerance);
            int filled = result.Cast<Point2f?>().Count(p => p.HasValue);
            if (filled < System.Math.Min(pts.Length, gridsize.Width * gridsize.Height) && pts.Length >= 3)
            {
                var box = Cv2.MinAreaRect(pts);
                double angle = box.Angle;
                while (angle > 45) angle -= 90;
                while (angle <= -45) angle += 90;
                double a = -angle * System.Math.PI / 180, cos = System.Math.Cos(a), sin = System.Math.Sin(a);
                var rotated = pts.Select(p => new Point2f((float)(p.X * cos - p.Y * sin), (float)(p.X * sin + p.Y * cos))).ToArray();
                var second = Classify(pts, rotated, gridsize, tolerance);
                if (second.Cast<Point2f?>().Count(p => p.HasValue) > filled)
                    result = second;
            }
            return result;
        }

        private static Point2f?[,] Classify(Point2f[] pts, Point2f[] mapped, Size gridsize, int tolerance)
        {
            var result = new Point2f?[gridsize.Width, gridsize.Height];
            double umin = mapped.Min(p => p.X), umax = mapped.Max(p => p.X);
            double vmin = mapped.Min(p => p.Y), vmax = mapped.Max(p => p.Y);
            var fx = mapped.Select(p => umax > umin ? (p.X - umin) / (umax - umin) * (gridsize.Width - 1) : 0).ToArray();
            var fy = mapped.Select(p => vmax > vmin ? (p.Y - vmin) / (vmax - vmin) * (gridsize.Height - 1) : 0).ToArray();
            var offsets = new double[gridsize.Width, gridsize.Height];
            foreach (var row in Enumerable.Range(0, pts.Length).GroupBy(i => (int)System.Math.Round(fy[i])))
            {
                int y = row.Key;
                if (y < 0 || y >= gridsize.Height)
                    continue;
                var members = row.OrderBy(i => fx[i]).ToArray();
                for (int n = 0; n < members.Length; n++)
                {
                    int i = members[n];
                    int x = members.Length == gridsize.Width ? n : (int)System.Math.Round(fx[i]);
                    if (x < 0 || x >= gridsize.Width)
                        continue;
                    double offset = System.Math.Abs(fy[i] - y) + (members.Length == gridsize.Width ? 0 : System.Math.Abs(fx[i] - x));
                    if (tolerance > 0 && System.Math.Abs(fy[i] - y) > tolerance)
                        continue;
                    if (result[x, y].HasValue && offsets[x, y] <= offset)
                        continue;
                    result[x, y] = pts[i];
                    offsets[x, y] = offset;
                }
            }
            return result;
        }

        /// <summary>
        /// As <see cref="ClassifyPoints(IEnumerable{Point2f}, double[,], Size, int)"/>, with empty
        /// cells left at (0, 0).
        /// </summary>
        public static Point2f[,] ClassifyPointsWithoutNull(this IEnumerable<Point2f> points, double[,] homography, Size gridsize, int tolerance = 0)
        {
            var classified = points.ClassifyPoints(homography, gridsize, tolerance);
            var result = new Point2f[gridsize.Width, gridsize.Height];
            for (int x = 0; x < gridsize.Width; x++)
                for (int y = 0; y < gridsize.Height; y++)
                    result[x, y] = classified[x, y] ?? new Point2f();
            return result;
        }

        #endregion

        #region camera

        /// <summary>
        /// Pixel position of a lens-distorted image point after undistortion (same camera matrix).
        /// </summary>
        public static Point2f Undistort(this Point2f point, double[,] cameraMatrix, double[] distortion)
        {
            using (var src = new Mat(1, 1, MatType.CV_64FC2, new Scalar(point.X, point.Y)))
            using (var dst = new Mat())
            using (var k = InputArray.Create(cameraMatrix))
            using (var d = InputArray.Create(distortion))
            {
                Cv2.UndistortPoints(src, dst, k, d, null, k);
                var v = dst.Get<Vec2d>(0, 0);
                return new Point2f((float)v.Item0, (float)v.Item1);
            }
        }

        /// <summary>
        /// Pose of a planar target from its physical grid and the detected image grid (both
        /// [width, height]) by SolvePnP: translation and rotation (Rodrigues) vector of the target
        /// in camera coordinates. Returns false when OpenCV finds no pose.
        /// </summary>
        public static bool FindExtrinsics(Point3f[,] physicalpoints, Point2f[,] imagepoints, double[,] cameraMatrix, double[] distortion, out double[] translation, out double[] rotation)
        {
            return FindExtrinsics(physicalpoints.Flatten2D(true), imagepoints.Flatten2D(true), cameraMatrix, distortion, null, out translation, out rotation);
        }

        private static bool FindExtrinsics(Point3f[] physicalpoints, Point2f[] imagepoints, double[,] cameraMatrix, double[] distortion, double[] rvecguess, out double[] translation, out double[] rotation)
        {
            translation = null;
            rotation = null;
            var rvec = rvecguess != null && rvecguess.Length == 3 ? (double[])rvecguess.Clone() : new double[3];
            var tvec = new double[3];
            bool useguess = rvec.Any(v => v != 0);
            if (useguess)
                tvec[2] = 1;
            try
            {
                Cv2.SolvePnP(physicalpoints, imagepoints, cameraMatrix, distortion, ref rvec, ref tvec, useguess, SolvePnPMethod.Iterative);
            }
            catch (OpenCVException)
            {
                return false;
            }
            if (rvec.Concat(tvec).Any(v => double.IsNaN(v) || double.IsInfinity(v)))
                return false;
            translation = tvec;
            rotation = rvec;
            return true;
        }

        #endregion

        #region more conversions

        public static Point2d ToPoint2d(this Point2f point) => new Point2d(point.X, point.Y);

        public static Point2f ToPoint2f(this Point2d point) => new Point2f((float)point.X, (float)point.Y);

        public static IEnumerable<Point2f> ToPoint2f(IEnumerable<Point> points) => points.Select(p => new Point2f(p.X, p.Y)).ToList();

        /// <summary>
        /// Rounded integer points.
        /// </summary>
        public static IEnumerable<Point> ToPoint(IEnumerable<Point2f> points) => points.Select(p => new Point((int)System.Math.Round(p.X), (int)System.Math.Round(p.Y))).ToList();

        public static Point2d[,] ToPoint2d(this Point2f[,] points) => Map(points, p => new Point2d(p.X, p.Y));

        public static Point2f[,] ToPoint2f(this Point2d[,] points) => Map(points, p => new Point2f((float)p.X, (float)p.Y));

        public static Point3d[,] ToPoint3d(this Point3f[,] points) => Map(points, p => new Point3d(p.X, p.Y, p.Z));

        public static Point3f[,] ToPoint3f(this Point3d[,] points) => Map(points, p => new Point3f((float)p.X, (float)p.Y, (float)p.Z));

        /// <summary>
        /// The one closed contour of the polygon, for DrawContours.
        /// </summary>
        public static Point[][] ToMultiContour(IEnumerable<Point2f> polygon) => new[] { ToPoint(polygon).ToArray() };

        /// <summary>
        /// Picks the elements at the given [x, y] indices into a grid of the index grid's shape.
        /// </summary>
        public static T[,] ExtractPointsByIndex<T>(this T[,] grid, Point[,] indices) => Map(indices, i => grid[i.X, i.Y]);

        private static TOut[,] Map<TIn, TOut>(TIn[,] source, Func<TIn, TOut> f)
        {
            var result = new TOut[source.GetLength(0), source.GetLength(1)];
            for (int i = 0; i < source.GetLength(0); i++)
                for (int j = 0; j < source.GetLength(1); j++)
                    result[i, j] = f(source[i, j]);
            return result;
        }

        #endregion

        #region rectangles and distances

        public static Point2d TopLeft(Rect2d r) => new Point2d(r.X, r.Y);
        public static Point2d TopRight(Rect2d r) => new Point2d(r.X + r.Width, r.Y);
        public static Point2d BottomLeft(Rect2d r) => new Point2d(r.X, r.Y + r.Height);
        public static Point2d BottomRight(Rect2d r) => new Point2d(r.X + r.Width, r.Y + r.Height);
        public static Point2f TopLeft(Rect2f r) => new Point2f(r.X, r.Y);
        public static Point2f TopRight(Rect2f r) => new Point2f(r.X + r.Width, r.Y);
        public static Point2f BottomLeft(Rect2f r) => new Point2f(r.X, r.Y + r.Height);
        public static Point2f BottomRight(Rect2f r) => new Point2f(r.X + r.Width, r.Y + r.Height);

        public static double Distance(Point2f a, Point2f b) => System.Math.Sqrt((double)(a.X - b.X) * (a.X - b.X) + (double)(a.Y - b.Y) * (a.Y - b.Y));

        /// <summary>
        /// The rectangle (offsetx, offsety, width, height) as four corners in the order of
        /// <see cref="ZeroToOneRectanglePoint2f"/>.
        /// </summary>
        public static Point2f[] GenerateScaledZeroToOneRectangle2f(float width, float height, float offsetx, float offsety)
        {
            return ZeroToOneRectanglePoint2f.Select(p => new Point2f(offsetx + p.X * width, offsety + p.Y * height)).ToArray();
        }

        /// <summary>
        /// Points clamped into [0, width - 1] x [0, height - 1].
        /// </summary>
        public static IEnumerable<Point2f> EnsureRange(IEnumerable<Point2f> points, int width, int height)
        {
            return points.Select(p => new Point2f(System.Math.Max(0, System.Math.Min(width - 1, p.X)), System.Math.Max(0, System.Math.Min(height - 1, p.Y)))).ToArray();
        }

        /// <summary>
        /// Extreme coordinates of all contour points.
        /// </summary>
        public static void GetOutmost(Point[][] contours, out int left, out int right, out int top, out int bottom)
        {
            var all = contours.SelectMany(c => c).ToArray();
            left = all.Min(p => p.X);
            right = all.Max(p => p.X);
            top = all.Min(p => p.Y);
            bottom = all.Max(p => p.Y);
        }

        #endregion

        #region more homographies

        public static double[,] InvertHomography(double[,] homography) => homography.Inverse();

        /// <summary>
        /// Homography by RANSAC (3 px reprojection threshold); usedpoints are the source points that
        /// fit it.
        /// </summary>
        public static double[,] ComputeHomography(IEnumerable<Point2f> source, IEnumerable<Point2f> destination, out IEnumerable<Point2f> usedpoints)
        {
            var src = source.ToArray();
            using (var mask = new Mat())
            using (var h = Cv2.FindHomography(src.ToPoint2d(), destination.ToPoint2d(), HomographyMethods.Ransac, 3, mask))
            {
                if (h.Empty())
                    throw new InvalidOperationException("no homography found");
                mask.GetArray(out byte[] inliers);
                usedpoints = src.Where((p, i) => i < inliers.Length && inliers[i] != 0).ToList();
                h.GetRectangularArray(out double[,] result);
                return result;
            }
        }

        /// <summary>
        /// keepzero leaves (0, 0) points, which mark missing grid points, unchanged.
        /// </summary>
        public static Point2f PerspectiveTransform(this Point2f point, double[,] h, bool keepzero)
        {
            if (keepzero && point.X == 0 && point.Y == 0)
                return point;
            return point.PerspectiveTransform(h);
        }

        public static IEnumerable<Point2f> PerspectiveTransform(this IEnumerable<Point2f> points, double[,] h, bool keepzero = false)
        {
            return points.Select(p => p.PerspectiveTransform(h, keepzero)).ToList();
        }

        public static List<Point2f> PerspectiveTransform(this List<Point2f> points, double[,] h)
        {
            return points.Select(p => p.PerspectiveTransform(h)).ToList();
        }

        public static Point2f[,] PerspectiveTransform(this Point2f[,] points, double[,] h, bool keepzero = false)
        {
            return Map(points, p => p.PerspectiveTransform(h, keepzero));
        }

        public static Point2f?[,] PerspectiveTransform(this Point2f?[,] points, double[,] h)
        {
            return Map(points, p => p.HasValue ? p.Value.PerspectiveTransform(h) : (Point2f?)null);
        }

        #endregion

        #region grids

        /// <summary>
        /// Classification as above with the homography from the quad (top left clockwise) to the
        /// unit square.
        /// </summary>
        public static Point2f?[,] ClassifyPoints(this IEnumerable<Point2f> points, Point2f[] quad, Size gridsize, int tolerance)
        {
            return points.ClassifyPoints(quad.ComputeHomography(ZeroToOneRectanglePoint2f), gridsize, tolerance);
        }

        /// <summary>
        /// Missing grid points as (0, 0).
        /// </summary>
        public static Point2f[,] GetNotNullable(this Point2f?[,] grid) => Map(grid, p => p ?? new Point2f());

        /// <summary>
        /// Pairs of points where both grids hold a point (not (0, 0)), in [x, y] order.
        /// </summary>
        public static void ExtractAllButZero(Point2f[,] a, Point2f[,] b, out IEnumerable<Point2f> aresult, out IEnumerable<Point2f> bresult)
        {
            var la = new List<Point2f>();
            var lb = new List<Point2f>();
            for (int y = 0; y < System.Math.Min(a.GetLength(1), b.GetLength(1)); y++)
                for (int x = 0; x < System.Math.Min(a.GetLength(0), b.GetLength(0)); x++)
                {
                    if (a[x, y].X + a[x, y].Y == 0 || b[x, y].X + b[x, y].Y == 0)
                        continue;
                    la.Add(a[x, y]);
                    lb.Add(b[x, y]);
                }
            aresult = la;
            bresult = lb;
        }

        /// <summary>
        /// Outline of the grid: the outer ring of found points (top row, right column, bottom row
        /// reversed, left column reversed).
        /// </summary>
        public static IEnumerable<Point2f> GetOutline(this Point2f?[,] grid)
        {
            int w = grid.GetLength(0), h = grid.GetLength(1);
            var ring = new List<Point2f?>();
            for (int x = 0; x < w; x++) ring.Add(grid[x, 0]);
            for (int y = 1; y < h; y++) ring.Add(grid[w - 1, y]);
            for (int x = w - 2; x >= 0 && h > 1; x--) ring.Add(grid[x, h - 1]);
            for (int y = h - 2; y > 0 && w > 1; y--) ring.Add(grid[0, y]);
            return ring.Where(p => p.HasValue).Select(p => p.Value).ToList();
        }

        /// <summary>
        /// Straightness of the grid rows and columns: each row and column with at least minpoints
        /// points is fitted by a line; returns { max row residual, mean row residual, max column
        /// residual, mean column residual, max of both, mean of both } in pixels. Rows or columns
        /// with more than maxpoints points use only the first maxpoints.
        /// </summary>
        public static double[] CalcFitError(this Point2f?[,] grid, int maxpoints, int minpoints)
        {
            var rowres = new List<double>();
            var colres = new List<double>();
            int w = grid.GetLength(0), h = grid.GetLength(1);
            for (int y = 0; y < h; y++)
                rowres.AddRange(LineResiduals(Enumerable.Range(0, w).Select(x => grid[x, y]), maxpoints, minpoints));
            for (int x = 0; x < w; x++)
                colres.AddRange(LineResiduals(Enumerable.Range(0, h).Select(y => grid[x, y]), maxpoints, minpoints));
            var all = rowres.Concat(colres).ToList();
            Func<List<double>, double> max = l => l.Count > 0 ? l.Max() : 0;
            Func<List<double>, double> mean = l => l.Count > 0 ? l.Average() : 0;
            return new[] { max(rowres), mean(rowres), max(colres), mean(colres), max(all), mean(all) };
        }

        private static IEnumerable<double> LineResiduals(IEnumerable<Point2f?> line, int maxpoints, int minpoints)
        {
            var pts = line.Where(p => p.HasValue).Select(p => p.Value).Take(System.Math.Max(2, maxpoints)).ToArray();
            if (pts.Length < System.Math.Max(2, minpoints))
                return Enumerable.Empty<double>();
            var l = Cv2.FitLine(pts, DistanceTypes.L2, 0, 0.01, 0.01);
            return pts.Select(p => System.Math.Abs((p.X - l.X1) * l.Vy - (p.Y - l.Y1) * l.Vx)).ToList();
        }

        /// <summary>
        /// The grid as tab separated text: one line per row, "x;y" per cell, empty for missing
        /// points.
        /// </summary>
        public static string ToExcelString(Point2f?[,] grid, string linebreak, string separator)
        {
            var sb = new System.Text.StringBuilder();
            for (int y = 0; y < grid.GetLength(1); y++)
            {
                for (int x = 0; x < grid.GetLength(0); x++)
                {
                    if (x > 0) sb.Append(separator);
                    if (grid[x, y].HasValue)
                        sb.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0};{1}", grid[x, y].Value.X, grid[x, y].Value.Y));
                }
                sb.Append(linebreak);
            }
            return sb.ToString();
        }

        /// <summary>
        /// As the Point overload, for sub-pixel points; representatives are the group means.
        /// </summary>
        public static IEnumerable<Point2f> GetUniquePoints(IEnumerable<Point2f> points, int distance)
        {
            var pts = points.ToArray();
            var groups = new List<List<Point2f>>();
            foreach (var p in pts)
            {
                var near = groups.Where(g => g.Any(q => p.DistanceTo(q) < distance)).ToList();
                if (near.Count == 0)
                {
                    groups.Add(new List<Point2f> { p });
                    continue;
                }
                near[0].Add(p);
                for (int i = 1; i < near.Count; i++)
                {
                    near[0].AddRange(near[i]);
                    groups.Remove(near[i]);
                }
            }
            return groups.Select(g => new Point2f(g.Average(p => p.X), g.Average(p => p.Y))).ToList();
        }

        #endregion

        #region vectors

        /// <summary>
        /// p-norm of the vector (p = 2: Euclidean length).
        /// </summary>
        public static double Length(this Vec3d v, int p)
        {
            return System.Math.Pow(System.Math.Pow(System.Math.Abs(v.Item0), p) + System.Math.Pow(System.Math.Abs(v.Item1), p) + System.Math.Pow(System.Math.Abs(v.Item2), p), 1.0 / p);
        }

        /// <summary>
        /// Angle between two vectors in degrees.
        /// </summary>
        public static double AngleBetween(this Vec3d a, Vec3d b)
        {
            double dot = a.Item0 * b.Item0 + a.Item1 * b.Item1 + a.Item2 * b.Item2;
            double c = dot / (a.Length(2) * b.Length(2));
            return System.Math.Acos(System.Math.Max(-1, System.Math.Min(1, c))) * 180.0 / System.Math.PI;
        }

        /// <summary>
        /// Intersection of the line origin + t * direction with the plane through planeposition
        /// with the given normal (NaN components for a parallel line).
        /// </summary>
        public static Vec3d IntersectPoint(this Vec3d origin, Vec3d direction, Vec3d planeposition, Vec3d planenormal)
        {
            double denom = direction.Item0 * planenormal.Item0 + direction.Item1 * planenormal.Item1 + direction.Item2 * planenormal.Item2;
            double num = (planeposition.Item0 - origin.Item0) * planenormal.Item0 + (planeposition.Item1 - origin.Item1) * planenormal.Item1 + (planeposition.Item2 - origin.Item2) * planenormal.Item2;
            double t = num / denom;
            return new Vec3d(origin.Item0 + t * direction.Item0, origin.Item1 + t * direction.Item1, origin.Item2 + t * direction.Item2);
        }

        public static Vec3d GetVector(this MathNet.Numerics.LinearAlgebra.Vector<double> v) => new Vec3d(v[0], v[1], v[2]);

        /// <summary>
        /// Distance and angle (rho, theta) of the infinite line through the segment, as
        /// HoughLines gives them: theta in radians in [0, pi).
        /// </summary>
        public static LineSegmentPolar ToLineSegmentPolar(this LineSegmentPoint segment)
        {
            double dx = segment.P2.X - segment.P1.X, dy = segment.P2.Y - segment.P1.Y;
            double theta = System.Math.Atan2(dx, -dy);
            if (theta < 0) theta += System.Math.PI;
            if (theta >= System.Math.PI) theta -= System.Math.PI;
            double rho = segment.P1.X * System.Math.Cos(theta) + segment.P1.Y * System.Math.Sin(theta);
            return new LineSegmentPolar((float)rho, (float)theta);
        }

        #endregion
    }
}

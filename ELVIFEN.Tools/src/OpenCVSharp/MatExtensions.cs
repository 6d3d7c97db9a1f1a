using System;
using System.Collections.Generic;
using System.Linq;
using OpenCvSharp;

namespace ELVIFEN.OpenCVSharp
{
    /// <summary>
    /// Drawing, masking and pixel helpers on OpenCV images.
    /// </summary>
    public static class MatExtensions
    {
        /// <summary>
        /// Line patterns for <see cref="DrawLine"/>.
        /// </summary>
        public enum LineStyles
        {
            Solid,
            Dashed,
            Dotted
        }

        /// <summary>
        /// Draws an upright cross of total width <paramref name="size"/> centred on the point.
        /// </summary>
        public static Mat DrawCross(this Mat image, Point2f center, float size, Scalar color, int thickness = 1)
        {
            float h = size / 2f;
            image.Line(new Point2f(center.X - h, center.Y).ToPoint(), new Point2f(center.X + h, center.Y).ToPoint(), color, thickness, LineTypes.AntiAlias);
            image.Line(new Point2f(center.X, center.Y - h).ToPoint(), new Point2f(center.X, center.Y + h).ToPoint(), color, thickness, LineTypes.AntiAlias);
            return image;
        }

        /// <summary>
        /// Draws a circle; a negative thickness fills it.
        /// </summary>
        public static Mat DrawCircle(this Mat image, Point2f center, float radius, Scalar color, int thickness = 1)
        {
            image.Circle(center.ToPoint(), (int)System.Math.Round(radius), color, thickness, LineTypes.AntiAlias);
            return image;
        }

        /// <summary>
        /// Draws a straight line in the given style (dashes of 10 px, dots every 4 px).
        /// </summary>
        public static Mat DrawLine(this Mat image, Point2f start, Point2f end, Scalar color, int thickness = 1, LineStyles style = LineStyles.Solid)
        {
            if (style == LineStyles.Solid)
            {
                image.Line(start.ToPoint(), end.ToPoint(), color, thickness, LineTypes.AntiAlias);
                return image;
            }
            double length = start.DistanceTo(end);
            double on = style == LineStyles.Dashed ? 10 : 1;
            double period = style == LineStyles.Dashed ? 20 : 4;
            for (double s = 0; s < length; s += period)
            {
                double e = System.Math.Min(s + on, length);
                var p1 = start + (end - start) * (float)(s / length);
                var p2 = start + (end - start) * (float)(e / length);
                image.Line(p1.ToPoint(), p2.ToPoint(), color, thickness, LineTypes.AntiAlias);
            }
            return image;
        }

        /// <summary>
        /// Draws a closed polygon through the points.
        /// </summary>
        public static Mat DrawPolygon(this Mat image, IEnumerable<Point2f> points, Scalar color, int thickness = 1)
        {
            var pts = points.Select(p => p.ToPoint()).ToArray();
            if (pts.Length > 0)
                image.Polylines(new[] { pts }, true, color, thickness, LineTypes.AntiAlias);
            return image;
        }

        /// <summary>
        /// Draws a square grid of lines through the image centre, 10 cells along the shorter side.
        /// </summary>
        public static Mat DrawGrids(this Mat image, Scalar color, int thickness = 1)
        {
            double step = System.Math.Max(1, System.Math.Min(image.Width, image.Height) / 10.0);
            int width = image.Width, height = image.Height;
            double cx = width / 2.0, cy = height / 2.0;
            for (double x = cx % step; x < width; x += step)
                image.Line(new Point((int)System.Math.Round(x), 0), new Point((int)System.Math.Round(x), height - 1), color, thickness);
            for (double y = cy % step; y < height; y += step)
                image.Line(new Point(0, (int)System.Math.Round(y)), new Point(width - 1, (int)System.Math.Round(y)), color, thickness);
            return image;
        }

        /// <summary>
        /// Draws concentric circles around the image centre with the spacing of
        /// <see cref="DrawGrids"/>, out to the image corners.
        /// </summary>
        public static Mat DrawCircles(this Mat image, Scalar color, int thickness = 1)
        {
            double step = System.Math.Max(1, System.Math.Min(image.Width, image.Height) / 10.0);
            var center = new Point(image.Width / 2, image.Height / 2);
            double maxr = System.Math.Sqrt(image.Width * image.Width + image.Height * image.Height) / 2.0;
            for (double r = step; r <= maxr; r += step)
                image.Circle(center, (int)System.Math.Round(r), color, thickness);
            return image;
        }

        /// <summary>
        /// Copy of the image where everything outside the polygon is set to the colour.
        /// </summary>
        public static Mat MaskOut(this Mat image, Point2f[] polygon, Scalar color)
        {
            var result = image.Clone();
            using (var mask = new Mat(image.Size(), MatType.CV_8UC1, Scalar.All(255)))
            {
                mask.FillPoly(new[] { polygon.Select(p => p.ToPoint()).ToArray() }, Scalar.All(0));
                result.SetTo(color, mask);
            }
            return result;
        }

        /// <summary>
        /// Intensity-weighted centroid of the pixels within <paramref name="radius"/> around the
        /// point (a square window clipped to the image). With a threshold fraction, pixels below
        /// threshold * (window maximum) do not count and the rest weigh with their excess above it.
        /// Returns the start point when the window holds no weight.
        /// </summary>
        public static Point2f Centroid(this Mat image, Point2f point, int radius, double threshold = 0)
        {
            int x0 = System.Math.Max(0, (int)System.Math.Floor(point.X) - radius);
            int y0 = System.Math.Max(0, (int)System.Math.Floor(point.Y) - radius);
            int x1 = System.Math.Min(image.Width - 1, (int)System.Math.Floor(point.X) + radius);
            int y1 = System.Math.Min(image.Height - 1, (int)System.Math.Floor(point.Y) + radius);
            if (x1 < x0 || y1 < y0)
                return point;
            using (var window = new Mat(image, new Rect(x0, y0, x1 - x0 + 1, y1 - y0 + 1)))
            using (var values = ImageExtensions.ToSingleChannelDouble(window))
            {
                values.GetRectangularArray(out double[,] v);
                double max = double.MinValue;
                foreach (var d in v)
                    max = System.Math.Max(max, d);
                double floor = threshold * max;
                double sw = 0, sx = 0, sy = 0;
                for (int r = 0; r < v.GetLength(0); r++)
                    for (int c = 0; c < v.GetLength(1); c++)
                    {
                        double w = v[r, c] - floor;
                        if (w <= 0 || (threshold > 0 && v[r, c] < floor))
                            continue;
                        sw += w;
                        sx += w * (x0 + c);
                        sy += w * (y0 + r);
                    }
                if (sw <= 0)
                    return point;
                return new Point2f((float)(sx / sw), (float)(sy / sw));
            }
        }

        /// <summary>
        /// Lens-undistorted copy of the image (same size and camera matrix).
        /// </summary>
        public static Mat Undistort(this Mat image, double[,] cameraMatrix, double[] distortion)
        {
            var result = new Mat();
            using (var k = InputArray.Create(cameraMatrix))
            using (var d = InputArray.Create(distortion))
                Cv2.Undistort(image, result, k, d);
            return result;
        }

        /// <summary>
        /// Pixel count of a size.
        /// </summary>
        public static int Area(this Size size)
        {
            return size.Width * size.Height;
        }

        /// <summary>
        /// Sets NaN and infinite pixels to 0 in place (a null image stays null).
        /// </summary>
        public static void FilterNaNInf(ref Mat image)
        {
            if (image == null || image.Empty())
                return;
            using (var valid = new Mat())
            using (var invalid = new Mat())
            {
                Cv2.InRange(image, Scalar.All(double.MinValue), Scalar.All(double.MaxValue), valid);
                Cv2.BitwiseNot(valid, invalid);
                image.SetTo(Scalar.All(0), invalid);
            }
        }

        /// <summary>
        /// Copy with NaN and infinite pixels set to 0.
        /// </summary>
        public static Mat FilterNaNInf(this Mat image)
        {
            var copy = image.Clone();
            FilterNaNInf(ref copy);
            return copy;
        }

        /// <summary>
        /// Largest pixel value (first channel).
        /// </summary>
        public static double Max(this Mat image)
        {
            image.MinMaxIdx(out double min, out double max);
            return max;
        }

        /// <summary>
        /// Copy of the region.
        /// </summary>
        public static Mat Crop(this Mat image, Rect rect)
        {
            using (var sub = new Mat(image, rect))
                return sub.Clone();
        }

        /// <summary>
        /// Image warped by a 3x3 homography into an image of the given size (linear
        /// interpolation, black outside).
        /// </summary>
        public static Mat PerspectiveTransform(this Mat image, double[,] homography, Size size)
        {
            var result = new Mat();
            using (var h = Mat<double>.FromArray(homography))
                Cv2.WarpPerspective(image, result, h, size, InterpolationFlags.Linear, BorderTypes.Constant, Scalar.All(0));
            return result;
        }

        /// <summary>
        /// The raw pixel data, row after row (for example 8 bytes per pixel for CV_64FC1).
        /// </summary>
        public static byte[] ToByteArray(this Mat image)
        {
            using (var continuous = image.Clone())
            {
                var bytes = new byte[continuous.Total() * continuous.ElemSize()];
                System.Runtime.InteropServices.Marshal.Copy(continuous.Data, bytes, 0, bytes.Length);
                return bytes;
            }
        }

        /// <summary>
        /// Double image of width x height with the given channel count from raw data as written by
        /// <see cref="ToByteArray"/>.
        /// </summary>
        public static Mat MatDoubleFromByteArray(byte[] data, int width, int height, int channels)
        {
            var result = new Mat(height, width, MatType.CV_64FC(channels));
            CopyInto(data, result);
            return result;
        }

        /// <summary>
        /// Single-channel float image of width x height from raw data as written by
        /// <see cref="ToByteArray"/>.
        /// </summary>
        public static Mat<float> MatFloatFromByteArray(byte[] data, int width, int height, int channels)
        {
            if (channels != 1)
                throw new ArgumentException("Mat<float> holds one channel");
            var result = new Mat<float>(height, width);
            CopyInto(data, result);
            return result;
        }

        private static void CopyInto(byte[] data, Mat target)
        {
            long size = target.Total() * target.ElemSize();
            if (data.Length < size)
                throw new ArgumentException($"{data.Length} bytes given, {size} needed");
            System.Runtime.InteropServices.Marshal.Copy(data, 0, target.Data, (int)size);
        }

        /// <summary>
        /// The first channel as [row, column] array.
        /// </summary>
        public static double[,] To2dDoubleArray(this Mat image)
        {
            using (var d = new Mat())
            {
                image.ConvertTo(d, MatType.CV_64FC(image.Channels()));
                using (var first = image.Channels() > 1 ? d.ExtractChannel(0) : d.Clone())
                {
                    first.GetRectangularArray(out double[,] result);
                    return result;
                }
            }
        }

        /// <summary>
        /// Saves a colour display version of the image (see ImageExtensions.ToColorByteImage).
        /// </summary>
        public static bool SaveColorImage(this Mat image, string path, double gamma)
        {
            using (var color = image.ToColorByteImage(gamma, true))
                return color.SaveImage(path);
        }

        /// <summary>
        /// Morphological skeleton of the non-zero pixels (iterated erosion with a 3x3 element of
        /// the given shape); 255 on the skeleton, 0 elsewhere.
        /// </summary>
        public static Mat Skeletonize(this Mat image, MorphShapes shape)
        {
            var skeleton = new Mat(image.Size(), MatType.CV_8UC1, Scalar.All(0));
            using (var element = Cv2.GetStructuringElement(shape, new Size(3, 3)))
            using (var work = new Mat())
            using (var eroded = new Mat())
            using (var opened = new Mat())
            {
                using (var single = ImageExtensions.ToSingleChannelDouble(image))
                    Cv2.Threshold(single, work, 0, 255, ThresholdTypes.Binary);
                work.ConvertTo(work, MatType.CV_8UC1);
                while (Cv2.CountNonZero(work) > 0)
                {
                    Cv2.Erode(work, eroded, element);
                    Cv2.Dilate(eroded, opened, element);
                    Cv2.Subtract(work, opened, opened);
                    Cv2.BitwiseOr(skeleton, opened, skeleton);
                    eroded.CopyTo(work);
                }
            }
            return skeleton;
        }

        /// <summary>
        /// Intensity-weighted centroids of the laser spots: the image (first channel, NaN/Inf as 0,
        /// with blocksize &gt; 0 minus its local mean over blocksize pixels) is thresholded at a level
        /// found by bisection so that the number of spots lies between mintol * count and
        /// maxtol * count (preferring exactly count). Spots of one pixel are ignored. Returns up to
        /// maxtol * count spots as (x, y), brightest first; with debug a marked image is written to
        /// the temp folder.
        /// </summary>
        public static IEnumerable<Tuple<double, double>> FindLaserCentroids(this Mat image, int count, double mintol, double maxtol, int blocksize, bool debug)
        {
            using (var values = ImageExtensions.ToSingleChannelDouble(image))
            {
                if (blocksize > 0)
                {
                    using (var background = new Mat())
                    {
                        Cv2.Blur(values, background, new Size(blocksize, blocksize));
                        Cv2.Subtract(values, background, values);
                    }
                }
                Cv2.GaussianBlur(values, values, new Size(3, 3), 0);
                values.MinMaxIdx(out double min, out double max);
                double lo = min, hi = max;
                double bestthreshold = double.NaN;
                int bestcount = -1;
                for (int iteration = 0; iteration < 40 && hi - lo > 1e-9 * System.Math.Max(1, System.Math.Abs(max)); iteration++)
                {
                    double threshold = (lo + hi) / 2;
                    int spots = Spots(values, threshold).Count;
                    if (bestcount < 0 || System.Math.Abs(spots - count) < System.Math.Abs(bestcount - count))
                    {
                        bestcount = spots;
                        bestthreshold = threshold;
                    }
                    if (spots == count)
                        break;
                    // too many spots: noise passes, raise the threshold; too few: lower it
                    if (spots > count)
                        lo = threshold;
                    else
                        hi = threshold;
                }
                if (bestcount < count * mintol || bestcount > count * maxtol)
                    return new List<Tuple<double, double>>();
                var result = Spots(values, bestthreshold).OrderByDescending(t => t.Item3).Select(t => Tuple.Create(t.Item1, t.Item2)).ToList();
                if (debug)
                {
                    using (var marked = image.ToColorByteImage(1.0 / 3.0, true))
                    {
                        foreach (var c in result)
                            marked.DrawCross(new Point2f((float)c.Item1, (float)c.Item2), 20, Scalar.Red, 1);
                        marked.SaveImage(System.IO.Path.Combine(System.IO.Path.GetTempPath() + "VeLAS", "FindLaserCentroids.png"));
                    }
                }
                return result;
            }
        }

        private static List<Tuple<double, double, double>> Spots(Mat values, double threshold)
        {
            var result = new List<Tuple<double, double, double>>();
            using (var mask = new Mat())
            using (var labels = new Mat())
            using (var stats = new Mat())
            using (var centroids = new Mat())
            {
                Cv2.Threshold(values, mask, threshold, 255, ThresholdTypes.Binary);
                mask.ConvertTo(mask, MatType.CV_8UC1);
                int n = Cv2.ConnectedComponentsWithStats(mask, labels, stats, centroids, PixelConnectivity.Connectivity8, MatType.CV_32S);
                var sw = new double[n];
                var sx = new double[n];
                var sy = new double[n];
                var area = new int[n];
                var lab = labels.GetGenericIndexer<int>();
                var val = values.GetGenericIndexer<double>();
                int rows = values.Rows, cols = values.Cols;
                for (int r = 0; r < rows; r++)
                    for (int c = 0; c < cols; c++)
                    {
                        int l = lab[r, c];
                        if (l == 0) continue;
                        double w = val[r, c] - threshold;
                        sw[l] += w;
                        sx[l] += w * c;
                        sy[l] += w * r;
                        area[l]++;
                    }
                for (int l = 1; l < n; l++)
                {
                    if (area[l] < 2 || sw[l] <= 0) continue;
                    result.Add(Tuple.Create(sx[l] / sw[l], sy[l] / sw[l], sw[l]));
                }
            }
            return result;
        }

        /// <summary>
        /// The laser spots of a width x height pattern sorted into a [column, row] grid (see
        /// FindLaserCentroids and PointExtensions.ClassifyPoints); missing spots are null.
        /// </summary>
        public static Point2f?[,] FindLaserCentroidGrid(this Mat image, int width, int height, double mintol, double maxtol, int blocksize, bool debug)
        {
            var spots = image.FindLaserCentroids(width * height, mintol, maxtol, blocksize, debug)
                .Select(t => new Point2f((float)t.Item1, (float)t.Item2)).ToList();
            if (spots.Count < 4)
                return new Point2f?[width, height];
            var quad = spots.GetBoundingTrapezoid();
            return spots.ClassifyPoints(quad, new Size(width, height), 0);
        }
    }
}

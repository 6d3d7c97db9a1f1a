/*
 * Checks CameraCalibrationResult against a camera with known intrinsics, so every expected number
 * can be worked out by hand. It covers JSON round trips through a string, a file and a stream, and
 * undistortion of points, point lists, nullable grids and images. It also covers undistortion maps
 * in three element types, the drawn grid images and the tab-separated export.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using OpenCvSharp;
using Xunit;

namespace ELVIFEN.Camera.Calibration.Tests
{
    public class CameraCalibrationResultTests
    {
        // f = 100 px, principal point (80, 60), 160 x 120 image, radial k1 = -0.2
        private static CameraCalibrationResult Make()
        {
            // Row-major camera matrix [fx 0 cx; 0 fy cy; 0 0 1]. The distortion vector uses OpenCV
            // order k1, k2, p1, p2, k3, so only k1 is non-zero.
            var k = new double[,] { { 100, 0, 80 }, { 0, 100, 60 }, { 0, 0, 1 } };
            return new CameraCalibrationResult(k, new double[] { -0.2, 0, 0, 0, 0 }, new Size(160, 120), 8, 0.25);
        }

        [Fact]
        public void JsonRoundTripKeepsTheCalibration()
        {
            var result = Make();
            // The same JSON text is reused for the file and stream readers below, so all three
            // parsers see identical input.
            string json = result.ToJSON();
            var back = CameraCalibrationResult.FromJSON(json);
            Assert.NotNull(back);
            Assert.Equal(100, back.fx, 9);
            Assert.Equal(80, back.cx, 9);
            Assert.Equal(-0.2, back.Distortion[0], 9);
            Assert.Equal(new Size(160, 120), back.ImageSize);
            Assert.True(CameraCalibrationResult.Validation(back));
            // the angle map gives the angle to the optical axis: 0 at the principal point
            Assert.Equal(new Size(160, 120), back.UndistortedAngleMap.Size());
            // At takes the row first, so (60, 80) addresses pixel x = 80, y = 60, the principal
            // point.
            Assert.Equal(0, back.UndistortedAngleMap.At<double>(60, 80), 9);
            // A unique temp name keeps parallel runs apart, and the finally block deletes the file
            // even when an assertion fails.
            string file = Path.Combine(Path.GetTempPath(), "ccr-" + Guid.NewGuid().ToString("N") + ".json");
            try
            {
                File.WriteAllText(file, json);
                Assert.Equal(60, CameraCalibrationResult.FromJsonFile(file).cy, 9);
                using (var stream = File.OpenRead(file))
                    Assert.Equal(100, CameraCalibrationResult.FromJSONStream(stream).fy, 9);
            }
            finally
            {
                File.Delete(file);
            }
            // a default object has no image size, principal point or error
            Assert.False(CameraCalibrationResult.Validation(new CameraCalibrationResult()));
            Assert.False(CameraCalibrationResult.Validation(null));
        }

        [Fact]
        public void KeepsThePrincipalPointWhenFocalLengthsDiffer()
        {
            // fx = 100 and fy = 110 differ here. cx and cy must still come out as 80 and 60, both
            // directly and after a JSON round trip, so they must not depend on the ratio of the
            // focal lengths. The distortion is all zero.
            var k = new double[,] { { 100, 0, 80 }, { 0, 110, 60 }, { 0, 0, 1 } };
            var result = new CameraCalibrationResult(k, new double[5], new Size(160, 120), 8, 0.25);
            Assert.Equal(80, result.cx, 9);
            Assert.Equal(60, result.cy, 9);
            Assert.Equal(60, CameraCalibrationResult.FromJSON(result.ToJSON()).cy, 9);
        }

        [Fact]
        public void UndistortsPointsAndImages()
        {
            var result = Make();
            // the principal point does not move; a point at normalised radius r = 0.5 was pulled
            // in by the barrel distortion to r (1 + k1 r^2) = 0.5 * 0.95 = 0.475
            var centre = result.Undistort(new Point2f(80, 60));
            Assert.Equal(80, centre.X, 3);
            Assert.Equal(60, centre.Y, 3);
            // A 47.5 px offset at f = 100 is normalised r = 0.475. Undistorting it must give r =
            // 0.5, that is x = 80 + 50 = 130, accepted within 0.2 px. The y coordinate stays at
            // 60.
            var outer = result.Undistort(new Point2f(80 + 47.5f, 60));
            Assert.InRange(outer.X, 80 + 49.8, 80 + 50.2);
            Assert.Equal(60, outer.Y, 3);
            // The list overload must give exactly the same point as the single-point call.
            var list = result.Undistort(new List<Point2f> { new Point2f(80, 60), new Point2f(80 + 47.5f, 60) });
            Assert.Equal(outer, list[1]);
            // In the nullable-grid overload, null entries pass through as null while the other
            // entries are undistorted like single points.
            var grid = result.Undistort(new Point2f?[,] { { new Point2f(80, 60), null } });
            Assert.Null(grid[0, 1]);
            Assert.Equal(centre, grid[0, 0].Value);

            using (var img = new Mat(120, 160, MatType.CV_8UC1, Scalar.All(0)))
            {
                // A filled dot of radius 2 at x = 127 lies near r = 0.47. After undistortion it
                // should sit near x = 130, so the brightest pixel found by MinMaxLoc must fall in
                // columns 128 to 132.
                img.Circle(new Point(80 + 47, 60), 2, Scalar.All(255), -1);
                using (var und = result.Undistort(img))
                {
                    und.MinMaxLoc(out double _, out double _, out Point _, out Point max);
                    Assert.InRange(max.X, 128, 132);
                }
                // An image 100 rows high does not match the calibrated 160 x 120 size, and
                // Undistort returns null for it.
                using (var wrong = new Mat(100, 160, MatType.CV_8UC1))
                    Assert.Null(result.Undistort(wrong));
            }
            // The float and default maps are CV_32FC1 and the double map is CV_64FC1. At the
            // principal point the float and double x maps must agree to three decimals.
            var maps = result.GetUndistortMapFloat(new Size(160, 120));
            Assert.Equal(new Size(160, 120), maps[0].Size());
            Assert.Equal(MatType.CV_32FC1, result.GetUndistortMap(new Size(160, 120))[1].Type());
            Assert.Equal(MatType.CV_64FC1, result.GetUndistortMapDouble(new Size(160, 120))[0].Type());
            Assert.Equal(maps[0].At<float>(60, 80), result.GetUndistortMapDouble(new Size(160, 120))[0].At<double>(60, 80), 3);
        }

        [Fact]
        public void GridImagesAndTsvExport()
        {
            var result = Make();
            // Both grid images are drawn at the calibrated size. The distortion grid is
            // three-channel 8-bit colour.
            using (var grid = result.GenerateGridImage())
            using (var distortion = result.GenerateDistortionGridImage())
            {
                Assert.Equal(new Size(160, 120), grid.Size());
                Assert.Equal(MatType.CV_8UC3, distortion.Type());
                // the lime cross sits on the principal point
                Assert.Equal(new Vec3b(0, 255, 0), grid.At<Vec3b>(60, 80));
            }
            // The culture is switched to invariant so that the exported numbers use a dot and no
            // group separators; finally restores the thread's previous culture.
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                // Rows are split on CRLF. The data row holds cx, cy, fx and fy, then two zero
                // columns, then k1 = -0.2.
                var lines = result.ToExcel().Split(new[] { "\r\n" }, StringSplitOptions.None);
                Assert.StartsWith("cx\tcy\tfx\tfy", lines[0]);
                Assert.StartsWith("80\t60\t100\t100\t0\t0\t-0.2\t", lines[1]);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}

/*
 * Tests the calibration stages that turn a wall luminance image into a headlamp intensity
 * distribution, all built on the known geometry of Setup. The photometry calibration gets its
 * coefficient q from a wall luminance and illuminance pair, converts luminance to intensity on the
 * headlamp's angle grid, and survives a round trip through JSON bytes. The headlamp calibration
 * builds angle-to-wall maps, which can be computed later after a JSON load or on
 * SerialQueue.Instance. Further tests cover wall-position and angle conversions in two angle
 * systems, the order kept by the serial queue, and laser cross detection on a drawn image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELVIFEN.GeneralPhotometry;
using ELVIFEN.L2I.Calibrations;
using ELVIFEN.Tools.Threading;
using Newtonsoft.Json;
using OpenCvSharp;
using Xunit;

namespace ELVIFEN.L2I.Tests
{
    public class CalibrationTests
    {
        [Fact]
        public void PhotometryCalibrationGivesLuminanceCoefficient()
        {
            var wall = Setup.Wall();
            var headlamp = Setup.Headlamp(wall);
            // The wall is 100 x 60 px at 100 px/m and the headlamp is 2 m away on a 0.5 degree
            // grid; the constant images give q = 2 / 8 everywhere.
            var photometry = new PhotometryCalibrationResult
            {
                CalibrationWallLuminance = new Mat(60, 100, MatType.CV_64FC1, Scalar.All(2)),
                CalibrationWallIlluminance = new Mat(60, 100, MatType.CV_64FC1, Scalar.All(8)),
            };
            Assert.True(photometry.Calibrate(headlamp));
            // q = L / E
            Assert.Equal(0.25f, photometry.LuminanceCoefficient.At<float>(10, 10), 6);
            // Size is (width, height), so a Mat of 60 rows and 100 columns gives (100, 60).
            Assert.Equal(new Size(100, 60), photometry.WallImageSize);
            // L = 1 -> E = 4 -> I = E D^2 at the foot point (angle pixel of alpha = A = 0)
            using (var l = new Mat(60, 100, MatType.CV_64FC1, Scalar.All(1)))
            {
                // The output takes the headlamp's TargetSize. Rounding the wall corners outward to
                // 0.5 degrees gives alpha -14..14 and A -9..9, a 57 x 37 grid, whose centre at row
                // 18, column 28 is alpha = 0, A = 0.
                var intensity = photometry.Convert(l);
                Assert.Equal(headlamp.TargetSize, intensity.Size());
                Assert.Equal(16, intensity.At<double>(18, 28), 2);
            }
            // mismatching image sizes are refused
            var wrong = new PhotometryCalibrationResult
            {
                CalibrationWallLuminance = new Mat(60, 100, MatType.CV_64FC1, Scalar.All(2)),
                CalibrationWallIlluminance = new Mat(50, 100, MatType.CV_64FC1, Scalar.All(8)),
            };
            // The illuminance has 50 rows against 60 in the luminance image, so Calibrate returns
            // false.
            Assert.False(wrong.Calibrate(headlamp));
        }

        [Fact]
        public void DefaultPhotometryCalibrationRoundTripsThroughJsonBytes()
        {
            var wall = Setup.Wall();
            var headlamp = Setup.Headlamp(wall);
            var photometry = PhotometryCalibrationResult.CreateDefaultCalibration(wall, headlamp);
            Assert.True(photometry.IsValid);
            Assert.Equal((float)(1 / Math.PI), photometry.LuminanceCoefficient.At<float>(0, 0), 6);
            Assert.Equal(headlamp.TargetSize, photometry.IntensityDistributionSize);
            var bytes = photometry.GetJsonByteArray();
            // The headlamp is passed in and its maps are reused rather than rebuilt, which is why
            // MapX is the same instance.
            var back = PhotometryCalibrationResult.FromJsonByteArray(bytes, headlamp);
            Assert.NotNull(back);
            Assert.Equal(new Size(100, 60), back.WallImageSize);
            // Row 59, column 99 is the last pixel, so the coefficient covers the whole wall image.
            Assert.Equal((float)(1 / Math.PI), back.LuminanceCoefficient.At<float>(59, 99), 6);
            Assert.Same(headlamp.MapX, back.MapX);
            // the bytes end with the JSON text, and a new coefficient is saved, not the bytes of the first save
            Assert.Equal((byte)'}', bytes[bytes.Length - 1]);
            photometry.LuminanceCoefficient = new Mat<float>(new Size(100, 60), new Scalar(0.5));
            back = PhotometryCalibrationResult.FromJsonByteArray(photometry.GetJsonByteArray(), headlamp);
            Assert.Equal(0.5f, back.LuminanceCoefficient.At<float>(59, 99), 6);
            // without the coefficient the JSON is rejected
            Assert.Null(PhotometryCalibrationResult.FromJsonByteArray(System.Text.Encoding.UTF8.GetBytes("{}"), headlamp));
        }

        [Fact]
        public void HeadlampCalibrationBuildsAngleGridAndMaps()
        {
            var wall = Setup.Wall();
            // Calibrated at 2 m with a 0.1 degree grid: 27.8 / 0.1 + 1 = 279 columns and 17.2 /
            // 0.1 + 1 = 173 rows.
            var headlamp = Imm2Ideg.Calibrate(null, wall, 2f);
            Assert.True(headlamp.ValidCalibration);
            // the wall corners (+-0.5, +-0.3) at 2 m: alpha = asin(0.5 / sqrt(4.34)) = 13.887,
            // A = atan(0.15) = 8.531; at 0.1 degree: -13.9 .. 13.9, -8.6 .. 8.6
            Assert.Equal(-13.887, headlamp.AnglesRect.X, 2);
            Assert.Equal(-8.531, headlamp.AnglesRect.Y, 2);
            Assert.Equal(27.8, headlamp.AnglesRectRounded.Width, 3);
            Assert.Equal(new Size(279, 173), headlamp.TargetSize);
            // the angle pixel of (0, 0) looks at the wall pixel of (0, 0) m: (50, 30)
            Assert.Equal(50, headlamp.MapX.At<float>(86, 139), 2);
            Assert.Equal(30, headlamp.MapY.At<float>(86, 139), 2);
            // The inverse map at wall row 30, column 50 points back to angle column 139.
            Assert.Equal(139, headlamp.MapXinverse.At<float>(30, 50), 2);
            // incidence angle and distance at alpha = 10 (column 239): 10 degrees, 2 / cos 10
            Assert.Equal(10, headlamp.AngleMap.At<float>(86, 239), 2);
            // The distance 2 / cos 10 is about 2.0308 m.
            Assert.Equal(2 / Math.Cos(10 * Math.PI / 180), headlamp.DistanceMap.At<float>(86, 239), 3);
            // wall maps at the wall pixel of x = 0.3 m (column 20): cos = 2 / sqrt(4.09)
            Assert.Equal(2 / Math.Sqrt(4.09), headlamp.WallCosMap.At<float>(30, 20), 4);
            Assert.Equal(4.09, headlamp.WallDistanceSquaredMap.At<float>(30, 20), 3);

            var json = JsonConvert.SerializeObject(headlamp);
            var back = HeadlampCalibrationResult.FromJsonString(json, wall);
            Assert.Equal(headlamp.TargetSize, back.TargetSize);
            // Loading from JSON with the wall leaves the maps uncomputed until WaitForComputation
            // returns true.
            Assert.False(back.CompletelyCalculated);
            Assert.True(back.WaitForComputation(10, 1));
            // Without a wall the settings are still read, and an empty object gives null.
            Assert.Equal(headlamp.AngularResolution, HeadlampCalibrationResult.FromJsonString(json).AngularResolution);
            Assert.Null(HeadlampCalibrationResult.FromJsonString("{}"));
        }

        [Fact]
        public void HeadlampCalibrationComputedOnTheSerialQueue()
        {
            // Unlike Setup.Headlamp, this call passes false as the sixth argument, and the maps
            // stay uncomputed until PerformComputations runs.
            var headlamp = HeadlampCalibrationResult.GenerateHeadlampCalibrationFromParameters(Setup.Wall(), 2f, 0.5f, 0.1f, 0f, false, false);
            Assert.False(headlamp.CompletelyCalculated);
            // offset 0.1 m: the left wall corner is seen at asin(-0.4 / sqrt(4.25)) = -11.188
            Assert.Equal(-11.188, headlamp.AnglesRect.X, 2);
            // Enqueue returns a Task that completes after PerformComputations has run on the
            // queue.
            Assert.True(SerialQueue.Instance.Enqueue(headlamp.PerformComputations).Wait(TimeSpan.FromSeconds(60)));
            Assert.True(headlamp.CompletelyCalculated);
            Assert.True(headlamp.ValidCalibration);
        }

        [Fact]
        public void CoarseHeadlampCalibrationWithFewAnglePixelsIsComputed()
        {
            // 5 degrees give an angle grid of fewer than 100 pixels
            var headlamp = HeadlampCalibrationResult.GenerateHeadlampCalibrationFromParameters(Setup.Wall(), 2f, 5f, 0f, 0f, false, false);
            // Here the computation runs on a thread-pool task rather than the serial queue.
            Assert.True(System.Threading.Tasks.Task.Run(headlamp.PerformComputations).Wait(TimeSpan.FromSeconds(60)));
            Assert.True(headlamp.TargetSize.Width * headlamp.TargetSize.Height < 100);
            Assert.True(headlamp.CompletelyCalculated);
        }

        [Fact]
        public void WallPositionsAndAngles()
        {
            var aalpha = new AAlphaSystem();
            // In the A-alpha system, alpha is asin(x / full distance) and A is atan(y / D). B-beta
            // uses atan for the horizontal angle and asin for the vertical one.
            var a = Imm2Ideg.WallPositionToAngles(aalpha, new Point2d(0.5, 0.3), 2);
            Assert.Equal(13.887, a.X, 3);
            Assert.Equal(8.531, a.Y, 3);
            // B-beta: B = atan(0.5 / 2) = 14.036, beta = asin(0.3 / sqrt(4.34)) = 8.280
            var b = Imm2Ideg.WallPositionToAngles(new BBetaSystem(), new Point2d(0.5, 0.3), 2);
            Assert.Equal(14.036, b.X, 3);
            Assert.Equal(8.280, b.Y, 3);
            var back = Imm2Ideg.AnglesToWallPosition(aalpha, a, 2);
            Assert.Equal(0.5, back.X, 5);
            Assert.Equal(0.3, back.Y, 5);
            // the offsets are added to the wall position
            var shifted = Imm2Ideg.AnglesToWallPosition(aalpha, new Point2f(0, 0), 2, 0.1, -0.2);
            Assert.Equal(new Point2d(0.1, -0.2), shifted);
            var many = Imm2Ideg.WallPositionToAngles(aalpha, new[] { new Point2f(0, 0), new Point2f(0.5f, 0.3f) }, 2).ToArray();
            Assert.Equal(0, many[0].X, 6);
            Assert.Equal(a.X, many[1].X, 4);
            var rect = Imm2Ideg.AnglesToWallPosition(aalpha, new Rect2f(-10, -5, 20, 10), 2);
            // At A = ±5 the in-plane distance is 2 / cos 5, so x = ±2 tan 10 / cos 5 ≈ ±0.354 m, a
            // width of about 0.708 m.
            Assert.Equal(2 * Math.Tan(10 * Math.PI / 180) / Math.Cos(5 * Math.PI / 180) * 2, rect.Width, 3);
        }

        [Fact]
        public void SerialQueueRunsActionsInOrder()
        {
            var order = new List<int>();
            // Action i sleeps 5 - i ms, so earlier actions take longer. Only serial execution
            // keeps 0..4 in order, and the lock guards the list against the worker threads.
            var tasks = Enumerable.Range(0, 5).Select(i => SerialQueue.Instance.Enqueue(() => { System.Threading.Thread.Sleep(5 - i); lock (order) order.Add(i); })).ToList();
            // Since the actions run in order, waiting for the last task is enough.
            Assert.True(tasks.Last().Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, order);
            Assert.Equal(42, SerialQueue.Instance.Enqueue(() => 42).Result);
        }

        [Theory]
        [InlineData(30.0, 120.0)]
        [InlineData(0.0, 90.0)]
        public void DetectsLaserCross(double first, double second)
        {
            // Setup's static constructor creates the same folder, but this test never touches
            // Setup.
            System.IO.Directory.CreateDirectory(System.IO.Path.GetTempPath() + "VeLAS");
            using (var img = new Mat(900, 900, MatType.CV_64FC1, Scalar.All(0)))
            {
                // two lines through (450, 450), e.g. at 30 and 120 degrees; at 90 one is vertical
                foreach (var deg in new[] { first, second })
                {
                    double r = deg * Math.PI / 180;
                    var d = new Point2d(Math.Cos(r) * 420, Math.Sin(r) * 420);
                    // Each line is 840 px long, 7 px thick and has value 1000 on a zero
                    // background, centred on (450, 450).
                    img.Line(new Point(450 - d.X, 450 - d.Y), new Point(450 + d.X, 450 + d.Y), Scalar.All(1000), 7);
                }
                var cross = LaserCrossDetection.DetectLaserCross(img);
                // The crossing must be found within 3 px of (450, 450).
                Assert.InRange(cross.X, 447, 453);
                Assert.InRange(cross.Y, 447, 453);
            }
        }
    }
}

/*
 * Runs the Calibrator end to end on synthetic chessboard views rendered by Drawing, then compares
 * the recovered intrinsics with the camera that rendered them. Views go in through TryAdd or
 * through TryDetect with its third argument set to true. Calibrate is awaited by blocking on
 * Result. Target must be set before any view is detected, and Calibrate with no views reports
 * false.
 */
using System;
using System.Linq;
using ELVIFEN.Camera.Calibration.Targets;
using OpenCvSharp;
using Xunit;

namespace ELVIFEN.Camera.Calibration.Tests
{
    public class CalibratorTests
    {
        // board texture: 40 px squares of 25 mm -> 1.6 px/mm; camera f = 600 px, 640 x 480, board 600 mm away
        private static readonly double[][] Tilts = { new[] { 0.0, 0 }, new[] { 20.0, 0 }, new[] { -20.0, 0 }, new[] { 0.0, 25 }, new[] { 0.0, -25 }, new[] { 15.0, 15 } };

        /// <summary>
        /// Sets a board of 9 x 6 inner corners with 25 mm squares and adds all six tilted views.
        /// Each TryAdd must succeed, so a view the detector rejects fails the calling test here
        /// rather than later in Calibrate. The label is the two tilt angles joined by a slash.
        /// </summary>
        private static Calibrator Feed(Calibrator calibrator)
        {
            calibrator.Target = new Chessboard(9, 6, 25);
            // Each rendered view is disposed as soon as TryAdd returns, so whatever the calibrator
            // keeps must not depend on that Mat staying alive.
            using (var texture = Drawing.Chessboard(9, 6, 40, 40, new Size(480, 360)))
                foreach (var t in Tilts)
                    using (var view = Drawing.View(texture, 1.6, t[0], t[1], 600, 600, new Size(640, 480)))
                        Assert.True(calibrator.TryAdd(view, $"{t[0]}/{t[1]}"));
            return calibrator;
        }

        [Fact]
        public void CalibratesTiltedChessboardViews()
        {
            var calibrator = new Calibrator();
            using (var texture = Drawing.Chessboard(9, 6, 40, 40, new Size(480, 360)))
            using (var view = Drawing.View(texture, 1.6, 10, 0, 600, 600, new Size(640, 480)))
            {
                calibrator.Target = new Chessboard(9, 6, 25);
                // TryDetect with a null second argument finds the board in a view tilted by 10
                // degrees and stores it in LastDetectResult. DetectedTargets stays empty, so this
                // call alone does not add the view to the calibration set.
                Assert.True(calibrator.TryDetect(view, null));
                Assert.IsType<DetectedCalibrationTarget>(calibrator.LastDetectResult);
                Assert.Empty(calibrator.DetectedTargets);
            }
            Feed(calibrator);
            int events = 0;
            // The handler is attached after the views are fed and just before Calibrate, so events
            // counts only the single calibration that follows.
            calibrator.OnNewCalibration += (s, e) => events++;
            Assert.True(calibrator.Calibrate().Result);
            var result = calibrator.CameraCalibrationResult;
            Assert.Equal(1, events);
            Assert.True(calibrator.IsCalibrated);
            // The renderer used f = 600 px and put the centre at (320, 240) in a 640 x 480 image;
            // the bands of 10 px for focal lengths and 5 px for the principal point absorb
            // detection noise.
            Assert.InRange(result.fx, 590, 610);
            Assert.InRange(result.fy, 590, 610);
            Assert.InRange(result.cx, 315, 325);
            Assert.InRange(result.cy, 235, 245);
            Assert.True(calibrator.MeanPixelError < 0.3, "mean pixel error " + calibrator.MeanPixelError);
            Assert.True(calibrator.MaximumPixelError < 1.0, "max pixel error " + calibrator.MaximumPixelError);
            // every view lies 600 mm in front of the camera
            foreach (var target in calibrator.DetectedTargets)
                Assert.InRange(target.Translation[2], 590, 610);
            // A uniform grey frame of the calibrated size only checks that Undistort returns an
            // image of the same size.
            using (var view = new Mat(480, 640, MatType.CV_8UC1, Scalar.All(100)))
            using (var undistorted = calibrator.Undistort(view))
                Assert.Equal(view.Size(), undistorted.Size());
        }

        [Fact]
        public void CalibratesViewsAddedByTryDetect()
        {
            // Feeds the same six views as Feed, but through TryDetect with its third argument true
            // instead of TryAdd. ImageSize is then taken from the views as 640 x 480.
            var calibrator = new Calibrator { Target = new Chessboard(9, 6, 25) };
            using (var texture = Drawing.Chessboard(9, 6, 40, 40, new Size(480, 360)))
                foreach (var t in Tilts)
                    using (var view = Drawing.View(texture, 1.6, t[0], t[1], 600, 600, new Size(640, 480)))
                        Assert.True(calibrator.TryDetect(view, null, true));
            Assert.True(calibrator.Calibrate().Result);
            Assert.Equal(new Size(640, 480), calibrator.ImageSize);
            Assert.InRange(calibrator.CameraCalibrationResult.cx, 315, 325);
        }

        [Fact]
        public void FixFlagsHoldPrincipalPointAndAspectRatio()
        {
            // Both flags are set in the initializer, before Feed adds any view. The six-digit
            // precision checks that cx, cy and the fx/fy ratio are held, not merely estimated
            // close.
            var calibrator = Feed(new Calibrator { FixPrincipalPoint = true, FixAspectRatio = true });
            Assert.True(calibrator.Calibrate().Result);
            var result = calibrator.CameraCalibrationResult;
            // without an intrinsic guess the fixed principal point is the image centre (w - 1) / 2, (h - 1) / 2
            Assert.Equal(319.5, result.cx, 6);
            Assert.Equal(239.5, result.cy, 6);
            Assert.Equal(result.fx, result.fy, 6);
            Assert.True(result.FixPrincipalPoint && result.FixAspectRatio);
        }

        [Fact]
        public void UndistortBeforeCalibrationGivesNull()
        {
            // Before any calibration, Undistort returns null instead of throwing, and a fresh
            // Calibrator with no target and no views returns false from Calibrate.
            using (var view = new Mat(48, 64, MatType.CV_8UC1, Scalar.All(1)))
                Assert.Null(new Calibrator().Undistort(view));
            Assert.False(new Calibrator().Calibrate().Result);
        }
    }
}

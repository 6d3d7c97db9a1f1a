using System;
using System.Linq;
using ELVIFEN.Camera.Calibration;
using ELVIFEN.GeneralPhotometry;
using ELVIFEN.L2I.Calibrations;
using Laboratory;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.GOCL;
using TORDAVAN.UserClient.Tests.CommandTests;
using VELNENEX.Core;
using OpenCvSharp;
using Xunit;

namespace TORDAVAN.UserClient.Tests.DataLayer
{
    /// <summary>
    /// A screen area takes its missing calibrations from the user's
    /// stored CalibrationDataset records, and a capture regenerates the headlamp calibration when
    /// the headlamp position moves the wall offsets. Camera: the simulated screen camera (1 m x
    /// 0.6 m white wall, 100 px/m) on the laboratory measuring I = 500 + 10 h - 5 v cd.
    /// </summary>
    public class GoclCalibrationTests : IDisposable
    {
        private readonly LabFixture _f = new LabFixture();
        private readonly SimulatedCamera _camera;

        public GoclCalibrationTests()
        {
            _camera = _f.Lab.Camera;
            _camera.TestDistance = 25f;
            _f.Lab.PowerOn = true;
        }

        public void Dispose() => _f.Dispose();

        /// <summary> camera pixels are wall pixels: column 0 at x = +0.5 m, line 0 at y = +0.3 m </summary>
        private static WallGeometryCalibrationResult Wall()
        {
            var identity = new double[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
            return new WallGeometryCalibrationResult
            {
                ImageToWallHomography = identity,
                WallToImageHomography = identity,
                Wallpoints2Wallpixels = new double[,] { { -100, 0, 50 }, { 0, -100, 30 }, { 0, 0, 1 } },
                Wallpixels2Wallpoints = new double[,] { { -0.01, 0, 0.5 }, { 0, -0.01, 0.3 }, { 0, 0, 1 } },
                WallImageSize = new Size(100, 60),
                CameraImageSize = new Size(100, 60),
                WallImageGeometry = new Rect2f(-0.5f, -0.3f, 1f, 0.6f),
                WallPixelsPerMeter = 100,
            };
        }

        private static CameraCalibrationResult Camera()
            => new CameraCalibrationResult(new double[,] { { 100, 0, 50 }, { 0, 100, 30 }, { 0, 0, 1 } }, new double[5], new Size(100, 60), 8, 0.1);

        [Fact]
        public void Missing_calibrations_are_loaded_from_the_users_records()
        {
            var image = _f.Create<ScreenImage>(ScreenImage._ClassID);
            Application app = image._Application;
            User user = app._User;

            // nothing stored: the camera calibration is asked for, the dialog is cancelled
            Assert.False(image.CheckCalibrations(app, true));
            Assert.Null(image.CameraCalibration);

            var wall = Wall();
            user.CreateAt<Dictionary>(CalibrationDataset.hardwarefolderdefinition);
            CalibrationDataset.SaveCalibration(user, "camera", new DateTime(2024, 1, 1), Camera().ToJSON(), typeof(CameraCalibrationResult));
            CalibrationDataset.SaveCalibration(user, "wall", new DateTime(2024, 1, 1), wall.GetJsonString(), typeof(WallGeometryCalibrationResult));
            CalibrationDataset.SaveCalibration(user, "photometry", new DateTime(2024, 1, 1),
                PhotometryCalibrationResult.CreateDefaultCalibration(wall, HeadlampCalibrationResult.GenerateHeadlampCalibrationFromParameters(wall, 25f, 0.1f, 0f, 0f, false, false)).GetJsonByteArray(),
                typeof(PhotometryCalibrationResult));

            // a headlamp calibration is required but none is stored: camera and screen came from
            // the records, the check stops at the headlamp before the photometry
            Assert.False(image.CheckCalibrations(app, false));
            Assert.Null(image.HeadlampCalibration);
            Assert.Equal(100, image.CameraCalibration.CameraMatrix[0, 0]);
            Assert.Equal(new Size(100, 60), image.ScreenCalibration.WallImageSize);
            Assert.Equal(0.5, image.ScreenCalibration.Wallpixels2Wallpoints[0, 2]);
            Assert.Null(image.PhotometryCalibration);
            // without the headlamp the photometry record is loaded too and the check passes
            Assert.True(image.CheckCalibrations(app, true));
            Assert.Equal(1 / Math.PI, image.PhotometryCalibration.LuminanceCoefficient.Get<float>(30, 50), 5);

            // a stored headlamp record (parameters only) is read against the loaded screen calibration
            CalibrationDataset.SaveCalibration(user, "headlamp", new DateTime(2024, 1, 1),
                "{\"WallDistance\":24.0,\"AngularResolution\":0.01,\"WallOffsetX\":0.2,\"WallOffsetY\":0.1}", typeof(HeadlampCalibrationResult));
            Assert.True(image.CheckCalibrations(app, false));
            Assert.Equal(24f, image.HeadlampCalibration.WallDistance);
            Assert.Equal(0.1, image.HeadlampCalibration.WallOffsetY);
            Assert.Same(image.ScreenCalibration, image.HeadlampCalibration.WallGeometryCalibration);
        }

        [Fact]
        public void Headlamp_calibration_is_regenerated_when_the_wall_offsets_move()
        {
            var area = _f.Create<ScreenImage>(ScreenImage._ClassID);
            var wall = Wall();
            area.CameraCalibration = Camera();
            area.ScreenCalibration = wall;
            area.HeadlampCalibration = HeadlampCalibrationResult.GenerateHeadlampCalibrationFromParameters(wall, 25f, 0.01f, 0f, 0f, true, false);
            area.PhotometryCalibration = PhotometryCalibrationResult.CreateDefaultCalibration(wall, area.HeadlampCalibration);
            HeadlampCalibrationResult first = area.HeadlampCalibration;
            User user = area._Application._User;

            // headlamp at the turntable centre: wall 25 m ahead, no offsets -> the calibration is kept
            IntensityDistribution centred = ScreenArea.CaptureIntensityDistribution(_f.Repository, _f.Lab, user, area, 100f, 3f, 1, 0f, 0f, 0f, 0f, 0f, 0f, 0f);
            Assert.Same(first, area.HeadlampCalibration);
            Assert.NotNull(centred);
            Assert.Equal(500.0, centred.DIntensities[Nearest(centred.AzimuthAngles, 0), Nearest(centred.PolarAngles, 0)], 0);

            // headlamp a = 1, b = 0.2, c = 0.1 m on a vehicle turned 2 degrees: (a, b) turned by 2 degrees is
            // (0.992411, 0.234777), so the wall is 25 - 0.992411 = 24.0076 m away, offsets 0.2348 (side) and 0.1 (height)
            IntensityDistribution moved = ScreenArea.CaptureIntensityDistribution(_f.Repository, _f.Lab, user, area, 100f, 3f, 1, 0f, 0f, 1f, 0.2f, 0.1f, 2f, 0f);
            Assert.NotSame(first, area.HeadlampCalibration);
            Assert.Equal(24.0076f, area.HeadlampCalibration.WallDistance, 4);
            Assert.Equal(0.2348, area.HeadlampCalibration.WallOffsetX, 4);
            Assert.Equal(0.1, area.HeadlampCalibration.WallOffsetY, 4);
            Assert.Equal(0.01f, area.HeadlampCalibration.AngularResolution);
            Assert.NotNull(moved);
        }

        private static int Nearest(AngleList angles, double angle)
        {
            double[] a = angles.ToArray();
            return Array.IndexOf(a, a.OrderBy(x => Math.Abs(x - angle)).First());
        }
    }
}

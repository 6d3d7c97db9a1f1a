using System;
using ELVIFEN.Camera.Calibration;
using ELVIFEN.L2I.Calibrations;
using OpenCvSharp;

namespace ELVIFEN.L2I.Tests
{
    /// <summary>
    /// A known set of calibrations: the camera sees the wall head-on without distortion, camera
    /// pixels are wall pixels; the wall image covers x -0.5..0.5 m, y -0.3..0.3 m at 100 px/m (100 x
    /// 60 px, column 0 at x = +0.5, row 0 at y = +0.3); the headlamp is 2 m in front of the wall
    /// origin, angular resolution 0.5 degrees.
    /// </summary>
    internal static class Setup
    {
        public const double Distance = 2;
        public const float Resolution = 0.5f;

        static Setup()
        {
            L2I.SaveImages = false;
            System.IO.Directory.CreateDirectory(System.IO.Path.GetTempPath() + "VeLAS");
        }

        public static CameraCalibrationResult Camera()
        {
            var k = new double[,] { { 100, 0, 50 }, { 0, 100, 30 }, { 0, 0, 1 } };
            return new CameraCalibrationResult(k, new double[5], new Size(100, 60), 8, 0.1);
        }

        public static WallGeometryCalibrationResult Wall()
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

        public static HeadlampCalibrationResult Headlamp(WallGeometryCalibrationResult wall)
        {
            return HeadlampCalibrationResult.GenerateHeadlampCalibrationFromParameters(wall, (float)Distance, Resolution, 0, 0, true, false);
        }
    }
}

using System;
using System.IO;
using System.Linq;
using ELVIFEN.GeneralPhotometry;
using ELVIFEN.GeneralPhotometry.Spatial;
using ELVIFEN.L2I.Calibrations;
using ELVIFEN.OpenCVSharp;
using OpenCvSharp;
using Xunit;

namespace ELVIFEN.L2I.Tests
{
    public class ChainTests
    {
        // uniform wall luminance L0 with q = 1/pi gives E = pi L0 everywhere; the intensity towards
        // a wall point seen under theta from the normal is I = E d^2 / cos(theta) = pi L0 D^2 / cos^3(theta)
        private const double L0 = 10;

        private static double Expected(double thetadeg)
        {
            double c = Math.Cos(thetadeg * Math.PI / 180);
            return Math.PI * L0 * Setup.Distance * Setup.Distance / (c * c * c);
        }

        [Fact]
        public void LuminanceImageBecomesIntensityDistribution()
        {
            var camera = Setup.Camera();
            var wall = Setup.Wall();
            var headlamp = Setup.Headlamp(wall);
            var photometry = PhotometryCalibrationResult.CreateDefaultCalibration(wall, headlamp);
            var values = new double[100, 60, 1];
            for (int x = 0; x < 100; x++)
                for (int y = 0; y < 60; y++)
                    values[x, y, 0] = L0;
            var luminance = new LuminanceImage { Values = values };

            var result = L2I.ProcessLuminanceImage(luminance, camera, wall, headlamp, photometry, new AAlphaSystem());
            // cropped to the angles fully on the wall: alpha -13.5..13.5, A -8.5..8.5 in 0.5 steps
            Assert.Equal(new Size(55, 35), result.Size());
            Assert.Equal(Expected(0), result.At<double>(17, 27), 1);

            var distribution = L2I.Mat2Distribution(result, headlamp, new AAlphaSystem());
            Assert.Equal(-13.5, distribution.PolarAngles.Min, 4);
            Assert.Equal(8.5, distribution.AzimuthAngles.Max, 4);
            Assert.Equal(Expected(0), distribution.Interpolate(Tuple.Create(0.0, 0.0), false), 1);
            // alpha = 10 degrees in the plane A = 0 hits the wall under 10 degrees
            Assert.Equal(Expected(10), distribution.Interpolate(Tuple.Create(0.0, 10.0), false), 0);
            // A = 8 in the plane: direction (0, sin 8, cos 8) also under 8 degrees
            Assert.Equal(Expected(8), distribution.Interpolate(Tuple.Create(8.0, 0.0), false), 0);

            var stages = L2I.ProcessImage(luminance, camera, wall, headlamp, photometry);
            Assert.Equal(6, stages.Length);
            Assert.Equal(L0, stages[2].At<double>(30, 50), 6);
            Assert.Equal(Math.PI * L0, stages[3].At<double>(30, 50), 4);
            // the wall pixel (50, 30) is the foot point: I = E D^2
            Assert.Equal(Expected(0), stages[4].At<double>(30, 50), 3);
        }

        [Fact]
        public void ProcessImageNeedsAllCalibrations()
        {
            using (var img = new Mat<double>(60, 100))
                Assert.Null(L2I.ProcessImage(img, Setup.Camera(), Setup.Wall(), null, null));
            Assert.Null(L2I.Mat2Distribution(null, null, new AAlphaSystem()));
        }

        [Fact]
        public void StagesForwardAndBack()
        {
            var camera = Setup.Camera();
            var wall = Setup.Wall();
            using (var img = Mat<double>.FromArray(Enumerable.Range(0, 60).Select(r => Enumerable.Range(0, 100).Select(c => (double)(r + c)).ToArray()).ToArray().To2D()))
            {
                // no lens distortion: undistortion keeps the image
                var undistorted = Lpx2Ldeg.Convert(img, camera);
                Assert.Equal(img.At<double>(20, 40), undistorted.At<double>(20, 40), 6);
                string cwd = Directory.GetCurrentDirectory();
                string tmp = Path.Combine(Path.GetTempPath(), "l2i-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(tmp);
                try
                {
                    // ConvertBack only dumps its maps (to "C:\tmp\..." names) and returns its input
                    Directory.SetCurrentDirectory(tmp);
                    Assert.Same(undistorted, Lpx2Ldeg.ConvertBack(undistorted, camera));
                    Assert.Equal(4, Directory.GetFiles(tmp).Length);
                }
                finally
                {
                    Directory.SetCurrentDirectory(cwd);
                    Directory.Delete(tmp, true);
                }

                // a wall homography shifting by (+5, +2) px
                wall.ImageToWallHomography = new double[,] { { 1, 0, 5 }, { 0, 1, 2 }, { 0, 0, 1 } };
                wall.WallToImageHomography = new double[,] { { 1, 0, -5 }, { 0, 1, -2 }, { 0, 0, 1 } };
                var wallimage = Ldeg2Lmm.Convert(img, wall);
                Assert.Equal(img.At<double>(20, 40), wallimage.At<double>(22, 45), 6);
                Assert.Equal(new Point2f(45, 22), Ldeg2Lmm.Convert(new Point2f(40, 20), wall));
                var back = Ldeg2Lmm.ConvertBack(wallimage, wall);
                Assert.Equal(img.At<double>(20, 40), back.At<double>(20, 40), 6);
            }

            // Lmm2Emm: E = L / q, and 0 where q is below half its mean
            using (var l = new Mat(2, 2, MatType.CV_64FC1, Scalar.All(6)))
            using (var q = Mat<double>.FromArray(new double[,] { { 0.3, 0.3 }, { 0.3, 0.1 } }))
            {
                var e = Lmm2Emm.Convert(l, q);
                Assert.Equal(20, e.At<double>(0, 0), 9);
                Assert.Equal(0, e.At<double>(1, 1), 9);
                // ConvertBack gives E q, the luminance Convert started from
                Assert.Equal(6, Lmm2Emm.ConvertBack(e, q).At<double>(0, 0), 9);
            }

            // Emm2Imm: I = E d^2 / cos
            using (var e = new Mat(1, 2, MatType.CV_64FC1, Scalar.All(4)))
            using (var cos = Mat<float>.FromArray(new float[,] { { 1f, 0.5f } }))
            using (var d2 = Mat<float>.FromArray(new float[,] { { 9f, 16f } }))
            {
                var i = Emm2Imm.Convert(e, cos, d2);
                Assert.Equal(36, i.At<double>(0, 0), 4);
                Assert.Equal(128, i.At<double>(0, 1), 4);
            }
        }

        [Fact]
        public void Imm2IdegRemapsAndMapsBack()
        {
            var wall = Setup.Wall();
            var headlamp = Setup.Headlamp(wall);
            // a wall image whose value is the column index
            using (var wallimage = Mat<double>.FromArray(Enumerable.Range(0, 60).Select(r => Enumerable.Range(0, 100).Select(c => (double)c).ToArray()).ToArray().To2D()))
            {
                var angles = Imm2Ideg.Convert(wallimage, headlamp, true);
                Assert.Equal(headlamp.CropRect.Size, angles.Size());
                // alpha = 0 looks at wall column 50
                Assert.Equal(50, angles.At<double>(17, 27), 2);
                // alpha = 10 at A = 0: x = 2 tan 10 = 0.3527 m, i.e. column 50 - 35.27 (Remap
                // interpolates in 1/32 px steps)
                Assert.InRange(angles.At<double>(17, 47), 50 - 35.27 - 0.04, 50 - 35.27 + 0.04);

                // back to the wall through the inverse maps, from the cropped image
                var backwall = Imm2Ideg.ConvertBack(angles, headlamp);
                Assert.Equal(new Size(100, 60), backwall.Size());
                Assert.Equal(30, backwall.At<double>(30, 30), 1);
                // and from a full-size distribution
                headlamp.Crop = false;
                var full = Imm2Ideg.Convert(wallimage, headlamp, true);
                Assert.Equal(headlamp.TargetSize, full.Size());
                var fromdistribution = Imm2Ideg.ConvertBack(full.Mat2Distribution(headlamp.AnglesRectRounded, new AAlphaSystem()), headlamp);
                Assert.Equal(70, fromdistribution.At<double>(20, 70), 1);
            }
        }
    }

    internal static class ArrayExtensions
    {
        public static double[,] To2D(this double[][] rows)
        {
            var r = new double[rows.Length, rows[0].Length];
            for (int i = 0; i < rows.Length; i++)
                for (int j = 0; j < rows[0].Length; j++)
                    r[i, j] = rows[i][j];
            return r;
        }
    }
}

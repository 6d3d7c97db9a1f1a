/*
 * Exercises the wall geometry calibration on synthetic camera images. A known set of physical
 * target points goes through a camera function, Spots draws each one as a Gaussian spot, and the
 * image is calibrated. AssertMapsOntoWallPixels then sends each physical point through the same
 * camera function and the resulting ImageToWallHomography, and compares it with the wall pixels
 * that Ldeg2Lmm.ComputeWallPixels expects for the same pixels per metre and margin. The tests also
 * cover JSON string, file and stream round trips, converting images to the wall and back, and
 * reading calibration targets from file names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ELVIFEN.L2I.Calibrations;
using ELVIFEN.L2I.Calibrations.WallCalibrationPatterns;
using ELVIFEN.OpenCVSharp;
using OpenCvSharp;
using Xunit;

namespace ELVIFEN.L2I.Tests
{
    public class WallCalibrationTests
    {
        /// <summary>
        /// Dark double image with Gaussian laser spots (sigma 2 px, peak 1000) at the given pixels.
        /// </summary>
        private static Mat Spots(IEnumerable<Point2f> centres)
        {
            // The background is 1 rather than 0, and each spot adds to it. The loops touch a 17 x
            // 17 px window around each centre, so every centre must lie at least 8 px inside the
            // 640 x 480 image.
            var img = new Mat(480, 640, MatType.CV_64FC1, Scalar.All(1));
            var ix = img.GetGenericIndexer<double>();
            foreach (var c in centres)
                for (int y = (int)c.Y - 8; y <= (int)c.Y + 8; y++)
                    for (int x = (int)c.X - 8; x <= (int)c.X + 8; x++)
                        ix[y, x] += 1000 * Math.Exp(-((x - c.X) * (x - c.X) + (y - c.Y) * (y - c.Y)) / 8.0);
            return img;
        }

        /// <summary>
        /// The ppm and margin must match those given to the calibration, because the expected wall
        /// pixels are recomputed from them here.
        /// </summary>
        private static void AssertMapsOntoWallPixels(WallGeometryCalibrationResult result, IWallCalibrationTarget target, Func<Point3f, Point2f> camera, double ppm, double margin)
        {
            var wallpixels = Ldeg2Lmm.ComputeWallPixels(target, false, ppm, margin);
            int checkedpoints = 0;
            for (int x = 0; x < target.PatternWidth; x++)
                for (int y = 0; y < target.PatternHeight; y++)
                {
                    var p = target.PhysicalPoints[x, y];
                    // Grid cells whose X + Y is 0 are skipped. This covers the zero-filled cells
                    // of a partly used grid, and would also skip a real point lying on X = -Y.
                    if (p.X + p.Y == 0) continue;
                    // The camera function gives the camera pixel, and the homography carries it
                    // into wall pixels, where a tolerance of 0.2 px applies.
                    var mapped = camera(p).PerspectiveTransform(result.ImageToWallHomography);
                    Assert.InRange(mapped.X, wallpixels[x, y].X - 0.2, wallpixels[x, y].X + 0.2);
                    Assert.InRange(mapped.Y, wallpixels[x, y].Y - 0.2, wallpixels[x, y].Y + 0.2);
                    checkedpoints++;
                }
            // At least nine checked points are required, so a grid that is mostly skipped cannot
            // pass.
            Assert.True(checkedpoints >= 9);
        }

        [Fact]
        public void CalibratesWallFromLorbevia9PointPattern()
        {
            // rows at y = 0.45 (5 points), 0.05 (1), -0.35 (3) m on a wall 3 m away; the camera sees
            // the wall mirrored in x (250 px/m, slight perspective)
            var physical = new[] { -0.8f, -0.4f, 0f, 0.4f, 0.8f }.Select(x => new Point3f(x, 0.45f, 3))
                .Concat(new[] { new Point3f(0, 0.05f, 3) })
                .Concat(new[] { -0.8f, 0f, 0.8f }.Select(x => new Point3f(x, -0.35f, 3))).ToList();
            // The minus sign mirrors x at 250 px/m, and the shared divisor 1 + 0.05 x adds
            // perspective. For example, (0.8, 0.45) maps to ((320 - 200) / 1.04, (240 - 112.5) /
            // 1.04), about (115.4, 122.6).
            Func<Point3f, Point2f> camera = p => new Point2f((float)((320 - 250 * p.X) / (1 + 0.05 * p.X)), (float)((240 - 250 * p.Y) / (1 + 0.05 * p.X)));
            var target = new LORBEVIA9Points(physical);
            // The target takes its distance from the common z of its points.
            Assert.Equal(3, target.Distance, 5);
            // the grid is indexed from the largest x and y: [0, 0] = (0.8, 0.45)
            Assert.Equal(new Point3f(0.8f, 0.45f, 3), target.PhysicalPoints[0, 0]);
            // The middle cell: column 2 of the x values 0.8, 0.4, 0, and row 1 of the y values
            // 0.45, 0.05, -0.35.
            Assert.Equal(new Point3f(0f, 0.05f, 3), target.PhysicalPoints[2, 1]);

            using (var image = Spots(physical.Select(camera)))
            {
                var result = WallGeometryCalibrationResult.Calibrate(image, "lorbevia.png", target, Setup.Camera(), out Mat wallimage, 100, 0.2);
                // 1.6 x 0.8 m at 100 px/m plus 0.2 m margin on every side
                Assert.Equal(new Size(200, 120), result.WallImageSize);
                Assert.Equal(image.Size(), result.CameraImageSize);
                AssertMapsOntoWallPixels(result, target, camera, 100, 0.2);
                Assert.True(result.MeanAbsolutePixelDeviation < 0.002, "mean deviation " + result.MeanAbsolutePixelDeviation);
                Assert.Equal(6, result.MaxFitErrors.Length);
                // The grid has more cells than there are points, so only the nine non-zero
                // reference points are counted.
                Assert.Equal(9, result.ReferencePoints.Count(p => p.X + p.Y != 0));
                // the edge-finding variant sorts the same nine spots into the grid
                var backup = Ldeg2Lmm.CalibrateBackup(image, target, Setup.Camera(), out Mat backupwall, 250, 0.2);
                AssertMapsOntoWallPixels(backup, target, camera, 250, 0.2);
                Assert.Equal(9, backup.ReferencePoints.Count);

                // JSON round trip, string, file and stream
                var back = WallGeometryCalibrationResult.FromJsonString(result.GetJsonString());
                Assert.NotNull(back);
                Assert.IsType<LORBEVIA9Points>(back.WallCalibrationTarget);
                Assert.Equal(target.PhysicalPoints[0, 0], back.WallCalibrationTarget.PhysicalPoints[0, 0]);
                Assert.Equal(result.ImageToWallHomography[0, 2], back.ImageToWallHomography[0, 2], 9);
                // A unique name keeps concurrent runs apart, and the finally block removes the
                // file even when an assertion fails.
                string file = Path.Combine(Path.GetTempPath(), "wall-" + Guid.NewGuid().ToString("N") + ".json");
                try
                {
                    Assert.True(result.Save(file));
                    Assert.Equal(result.WallImageSize, WallGeometryCalibrationResult.FromJsonFile(file).WallImageSize);
                    using (var stream = File.OpenRead(file))
                        Assert.Equal(3, WallGeometryCalibrationResult.FromJSONStream(stream).WallDistance, 5);
                }
                finally
                {
                    File.Delete(file);
                }
                // the camera image taken to the wall and back
                using (var wall = result.Convert(image))
                {
                    Assert.Equal(result.WallImageSize, wall.Size());
                    Assert.Equal(image.Size(), result.ConvertBack(wall).Size());
                }
            }
            // An empty JSON object gives null instead of throwing.
            Assert.Null(WallGeometryCalibrationResult.FromJsonString("{}"));
        }

        [Fact]
        public void CalibratesWallFromDoeLaserPattern()
        {
            var target = new DOELaserPattern(5, 5, 3, 5f);
            // the DOE grid: point (h, v) at sin((h - 2) 3 deg) d / z, ...
            double g = 3 * Math.PI / 180;
            // Cell [4, 3] has h - 2 = 2 and v - 2 = 1, with d = 5. So sin 6 deg * 5 / (cos 6 deg *
            // cos 3 deg) is about 0.5226 / 0.9932, about 0.526 m.
            Assert.Equal(Math.Sin(2 * g) * 5 / (Math.Cos(2 * g) * Math.Cos(g)), target.PhysicalPoints2D[4, 3].X, 5);
            // There is no mirroring and no perspective: 300 px/m around the image centre.
            Func<Point3f, Point2f> camera = p => new Point2f(320 + 300 * p.X, 240 + 300 * p.Y);
            using (var image = Spots(target.PhysicalPoints.Cast<Point3f>().Select(camera)))
            {
                var result = Ldeg2Lmm.Calibrate(image, "doe.png", target, Setup.Camera(), 100, 0.1);
                // Ldeg2Lmm.Calibrate also keeps its result in the static lastcalibration.
                Assert.Same(result, Ldeg2Lmm.lastcalibration);
                AssertMapsOntoWallPixels(result, target, camera, 100, 0.1);
                Assert.Equal(6, result.MaxFitErrors.Length);
                // the pattern's coordinate system survives JSON
                var back = WallGeometryCalibrationResult.FromJsonString(result.GetJsonString());
                var doe = Assert.IsType<DOELaserPattern>(back.WallCalibrationTarget);
                Assert.Equal(3, doe.Gamma, 9);
                Assert.Equal(5, doe.PatternWidth);
                Assert.IsType<GeneralPhotometry.AAlphaSystem>(doe.CoordinateSystem);
            }
        }

        [Fact]
        public void CalibrationTargetFromFilename()
        {
            // The fields are read as distance 8.994 (comma as decimal separator), gamma 2.79, 0,
            // width 11 and height 9. With only five numbers, the centre indices come out as the
            // middle cells, 5 and 4.
            var doe = Assert.IsType<DOELaserPattern>(WallGeometryCalibrationResult.CalibrationTargetFromFilename("/data/DOELaserPattern 8,994-2.79-0-11-9.png"));
            Assert.Equal(11, doe.PatternWidth);
            Assert.Equal(9, doe.PatternHeight);
            Assert.Equal(5, doe.HCenterIndex);
            Assert.Equal(4, doe.VCenterIndex);
            Assert.Equal(2.79, doe.Gamma, 5);
            Assert.Equal(8.994, doe.Distance, 3);
            // Seven numbers: the sixth and seventh set the centre indices, 2 and 4, explicitly.
            var withcentre = (DOELaserPattern)WallGeometryCalibrationResult.CalibrationTargetFromFilename("DOELaserPattern 9-3-0-7-7-2-4.png");
            Assert.Equal(2, withcentre.HCenterIndex);
            Assert.Equal(4, withcentre.VCenterIndex);
            // without a type name the pattern is a scanned single laser
            var scanned = Assert.IsType<ScannedSingleLaser>(WallGeometryCalibrationResult.CalibrationTargetFromFilename("5-1-2-7-5.bmp"));
            Assert.Equal(7, scanned.PatternWidth);
            Assert.Equal(WallCalibrationTargetTypes.ScannedSingleLaser, scanned.CalibrationTargetType);
            // An unrecognised type name gives null, while a missing name falls back to
            // ScannedSingleLaser.
            Assert.Null(WallGeometryCalibrationResult.CalibrationTargetFromFilename("Unknown 1-2-3-4-5.png"));
        }
    }
}

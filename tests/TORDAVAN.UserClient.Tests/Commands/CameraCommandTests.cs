/*
 * Runs the camera-based commands end to end against the LabFixture laboratory. Each test sets up a
 * command, executes it on the lab, and then reads back the stitched GridData, the written image
 * files or the camera's capture counter. Screen commands first get synthetic wall, camera,
 * headlamp and photometry calibrations from Calibrate. InGoclMeasurement then places them under a
 * program and a GOCL measurement before they run. Each test has its own fixture and temporary
 * directory, and Dispose removes both.
 */
using System;
using System.IO;
using ELVIFEN.Camera.Calibration;
using ELVIFEN.GeneralPhotometry.Spatial.IO.Formats;
using ELVIFEN.L2I.Calibrations;
using Laboratory;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Data.Blocks;
using TORDAVAN.UserClient.Datatypes;
using VELNENEX.Core;
using OpenCvSharp;
using Xunit;

namespace TORDAVAN.UserClient.Tests.CommandTests
{
    /// <summary>
    /// Camera commands on the laboratory with its simulated camera (LID field
    /// -5..5 degrees in 0.5 steps; screen images of a 1 m x 0.6 m white wall 2 m from the lamp,
    /// 100 px/m), all measuring I(h, v) = 500 + 10 h - 5 v cd.
    /// </summary>
    public class CameraCommandTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test starts with a fresh
        /// laboratory.
        /// </summary>
        private readonly LabFixture _f = new LabFixture();
        /// <summary>
        /// The lab's simulated camera; tests read its capture counter and set its test distance.
        /// </summary>
        private readonly SimulatedCamera _camera;
        /// <summary>
        /// The GUID in the name gives each test instance its own directory, so file names such as
        /// Lum_0001_0_0.pf cannot collide between tests.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "camera_" + Guid.NewGuid().ToString("N"));

        public CameraCommandTests()
        {
            _camera = _f.Lab.Camera;
            // The lamp is switched on before any command captures, so the images carry the
            // fixture's intensity.
            _f.Lab.PowerOn = true;
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            _f.Dispose();
            // An IOException, for example from a file still held open, is swallowed so that
            // cleanup cannot fail a test that passed.
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        // luminance of the wall centre (pixel 50, 30) is I / (pi d^2); of the top right corner
        // (pixel 0, 0: x = 0.5, y = 0.3, r = 2.0833 m) the lamp direction is H 14.036, V 8.280 and
        // L = I 2 / r^3 / pi
        private const double CentreAtH0 = 500 / (Math.PI * 4);          // 39.789
        /// <summary>
        /// At H = 2 the wall centre is seen along the lamp direction H 2, V 0, so I = 500 + 20 =
        /// 520 and L = 520 / (4 pi) = 41.380.
        /// </summary>
        private const double CentreAtH2 = 520 / (Math.PI * 4);          // 41.380
        /// <summary>
        /// With the corner at r = 2.0833 m, r^3 = 9.0418, so L = 619.0 * 2 / (9.0418 * pi) = 1238 /
        /// 28.405 = 43.582.
        /// </summary>
        private const double CornerAtH2 = 43.582;                       // I = 500 + 10 * 16.036 - 5 * 8.280 = 619.0

        [Fact]
        public void CameraGrid_stitches_the_images_into_the_distribution()
        {
            var grid = _f.Create<CameraGrid>(CameraGrid._ClassID);
            // H from -6 to 6 in steps of 1 gives 13 columns, and V from -3 to 3 gives 7 rows, as
            // asserted below.
            grid.FromH = -6f; grid.ToH = 6f; grid.StepH = 1f;
            grid.FromV = -3f; grid.ToV = 3f; grid.StepV = 1f;
            grid.MinExposure = 1f; grid.MaxExposure = 1000f; grid.TimeRatio = 3f; grid.Averages = 1;

            ObjectID state = grid.Execute(_f.Lab);

            Assert.Equal(CommandState.csDone, state);
            // a 12 degree wide area with a 10 degree camera needs more than one goniometer position
            Assert.True(_camera.Captures > 2);
            // The stitched result is stored packed in Data with its Scope, and TryUnpack with a
            // cast turns it back into a GridData (or null).
            var data = BlockData.TryUnpack(grid.Data, grid.Scope) as GridData;
            Assert.NotNull(data);
            Assert.Equal(13, data.XCount);
            Assert.Equal(7, data.YCount);
            // Two corners and one inner node must match the analytic intensity to one decimal,
            // which shows that the images landed at the right grid positions.
            Assert.Equal(LabFixture.Intensity(-6f, -3f), data.InterpolatedValueAt(-6f, -3f), 1);
            Assert.Equal(LabFixture.Intensity(6f, 3f), data.InterpolatedValueAt(6f, 3f), 1);
            Assert.Equal(LabFixture.Intensity(2f, -1f), data.InterpolatedValueAt(2f, -1f), 1);
            // The intensity rises with h and falls with v, so the maximum is at (6, -3): 500 + 60
            // + 15 = 575.
            Assert.Equal(LabFixture.Intensity(6f, -3f), grid.maxValue, 1);
            Assert.Equal(6f, grid.maxHPosition, 2);
        }

        [Fact]
        public void LumImageSequence_saves_one_screen_image_per_position()
        {
            var sequence = _f.Create<LumImageSequence>(LumImageSequence._ClassID);
            sequence.Camera = SimulatedCamera.ScreenCameraID;
            // H 0 to 2 in steps of 2 gives positions 0 and 2, and the single V row 0 makes two
            // images, numbered 0001 and 0002.
            sequence.HMin = 0f; sequence.HMax = 2f; sequence.HStep = 2f;
            sequence.VMin = 0f; sequence.VMax = 0f; sequence.VStep = 1f;
            sequence.MaxExposure = 100f; sequence.TimeRatio = 3f;
            sequence.FilePrefix = "Lum";
            // The placeholders are filled with the prefix, a four-digit sequence number, H and V.
            // The test expects files with the .pf extension, not the template's .txt.
            sequence.Filename = Path.Combine(_dir, "{Prefix}_{Sequence}_{H}_{V}.txt");

            ObjectID state = sequence.Execute(_f.Lab);

            Assert.Equal(CommandState.csDone, state);
            var first = PF.FromFile(Path.Combine(_dir, "Lum_0001_0_0.pf")).LuminanceImage;
            var second = PF.FromFile(Path.Combine(_dir, "Lum_0002_2_0.pf")).LuminanceImage;
            // 1 m x 0.6 m at 100 px/m gives a 100 x 60 pixel image.
            Assert.Equal(100, first.Width);
            Assert.Equal(60, first.Height);
            // Values is indexed [column, line, channel], so [50, 30, 0] is the wall centre and [0,
            // 0, 0] is the top right corner of the calibration.
            Assert.Equal(CentreAtH0, first.Values[50, 30, 0], 2);
            Assert.Equal(CentreAtH2, second.Values[50, 30, 0], 2);
            Assert.Equal(CornerAtH2, second.Values[0, 0, 0], 2);
        }

        [Fact]
        public void LumImageSequence_runs_each_next_row_back_over_the_h_positions_of_the_first()
        {
            var sequence = _f.Create<LumImageSequence>(LumImageSequence._ClassID);
            sequence.Camera = SimulatedCamera.ScreenCameraID;
            // With HMax 3 and step 2, the positions are 0 and 2; the next one, 4, would pass the
            // bound.
            sequence.HMin = 0f; sequence.HMax = 3f; sequence.HStep = 2f;
            // V 0 and V 1 make two rows, so four images in all.
            sequence.VMin = 0f; sequence.VMax = 1f; sequence.VStep = 1f;
            sequence.MaxExposure = 100f; sequence.TimeRatio = 3f;
            sequence.FilePrefix = "Lum";
            sequence.Filename = Path.Combine(_dir, "{Prefix}_{Sequence}_{H}_{V}.txt");

            Assert.Equal(CommandState.csDone, sequence.Execute(_f.Lab));

            // H 0 and 2 at V 0, then 2 and 0 at V 1 (the H bound 3 is never reached)
            foreach (var name in new[] { "Lum_0001_0_0.pf", "Lum_0002_2_0.pf", "Lum_0003_2_1.pf", "Lum_0004_0_1.pf" })
                Assert.True(File.Exists(Path.Combine(_dir, name)), name);
            // Exactly four files, so no image is taken past the H bound and none is taken twice.
            Assert.Equal(4, Directory.GetFiles(_dir).Length);
        }

        [Fact]
        public void SaveCameraImage_writes_the_last_capture_and_aborts_without_one()
        {
            var save = _f.Create<SaveCameraImage>(SaveCameraImage._ClassID);
            save.Camera = SimulatedCamera.ScreenCameraID;
            // The file name is given with .tif, but the test expects the image under the same name
            // with the .pus extension.
            save.Filename = Path.Combine(_dir, "shot.tif");
            string file = Path.Combine(_dir, "shot.pus");

            // No image has been captured yet, so the command aborts and writes nothing.
            Assert.Equal(CommandState.csAbort, save.Execute(_f.Lab));
            Assert.False(File.Exists(file));

            // Moving to H 2 before the HDR capture makes the saved image match the H 2 constants.
            _f.Lab._GotoPosition(2f, 0f);
            _camera.CaptureHDRLuminanceImage();
            Assert.Equal(CommandState.csDone, save.Execute(_f.Lab));
            var image = PF.FromFile(file).LuminanceImage;
            Assert.Equal(CentreAtH2, image.Values[50, 30, 0], 2);
            Assert.Equal(CornerAtH2, image.Values[0, 0, 0], 2);
        }
        /// <summary>
        /// The calibrations of the camera's wall: camera pixels are wall pixels (no distortion),
        /// 100 x 60 px at 100 px/m, column 0 at x = +0.5 m, line 0 at y = +0.3 m; white wall (q = 1/pi).
        /// </summary>
        private static void Calibrate(UserClient.GOCL.ScreenArea command)
        {
            // Identity homographies make camera pixels and wall pixels the same.
            var identity = new double[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
            var wall = new WallGeometryCalibrationResult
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
            // A pinhole camera matrix with focal length 100 px and principal point (50, 30), with
            // five zero distortion coefficients.
            command.CameraCalibration = new CameraCalibrationResult(new double[,] { { 100, 0, 50 }, { 0, 100, 30 }, { 0, 0, 1 } }, new double[5], new Size(100, 60), 8, 0.1);
            command.ScreenCalibration = wall;
            command.HeadlampCalibration = HeadlampCalibrationResult.GenerateHeadlampCalibrationFromParameters(wall, 25f, 0.01f, 0f, 0f, true, false);
            // The default photometry calibration is built on the same wall and headlamp
            // calibration. Its LuminanceCoefficient is what the ScreenGrid test replaces.
            command.PhotometryCalibration = PhotometryCalibrationResult.CreateDefaultCalibration(wall, command.HeadlampCalibration);
        }

        /// <summary> a GOCL measurement whose program holds the command </summary>
        private void InGoclMeasurement(Command command)
        {
            // Builds the chain measurement -> program -> command. Each parent link is set
            // explicitly, both ways where shown.
            var program = _f.Create<Program>(Program._ClassID);
            program.Commands.Append(command);
            var measurement = _f.Create<GOCLMeasurement>(GOCLMeasurement._ClassID);
            measurement.Program = program.ObjectID;
            program.Parent = measurement.ObjectID;
            command.Parent = program.ObjectID;
        }

        private static void AssertDistribution(Area area, params float[] hv)
        {
            var data = BlockData.TryUnpack(area.Data, area.Scope) as GridData;
            Assert.NotNull(data);
            // hv holds flattened (h, v) pairs. Each pair's interpolated value must be within 0.5
            // cd of the analytic intensity.
            for (int i = 0; i < hv.Length; i += 2)
                Assert.Equal(LabFixture.Intensity(hv[i], hv[i + 1]), data.InterpolatedValueAt(hv[i], hv[i + 1]), 0.5);
        }

        [Fact]
        public void ScreenImage_turns_the_wall_image_into_the_distribution_through_L2I()
        {
            // The distance is set before Execute so the simulated wall images are rendered for it.
            _camera.TestDistance = 25f;
            var image = _f.Create<ScreenImage>(ScreenImage._ClassID);
            // H -1 to 1 in steps of 0.5 and V -0.5 to 0.5 in steps of 0.25 give a 5 x 5 grid.
            image.FromH = -1f; image.ToH = 1f; image.StepH = 0.5f;
            image.FromV = -0.5f; image.ToV = 0.5f; image.StepV = 0.25f;
            image.MaxExposure = 100f; image.TimeRatio = 3f; image.Averages = 1;
            Calibrate(image);
            InGoclMeasurement(image);

            ObjectID state = image.Execute(_f.Lab);

            Assert.Equal(CommandState.csDone, state);
            // Checks the centre, two opposite corners and one inner node.
            AssertDistribution(image, 0f, 0f, 1f, 0.5f, -1f, -0.5f, 0.5f, -0.25f);
        }

        [Fact]
        public void ScreenImage_simulation_processes_a_PF_file()
        {
            // the simulation puts the lamp 26.368 m from the wall; the file is a wall image taken there
            _camera.TestDistance = 26.368f;
            _f.Lab._GotoPosition(0f, 0f);
            // One wall image is taken at the centre position and saved as the PF file the
            // simulation will read.
            _camera.CaptureLuminanceImage();
            string file = Path.Combine(_dir, "wall.pf");
            Assert.True(_camera.SaveCapturedLuminanceOrColorImage(file));
            var image = _f.Create<ScreenImage>(ScreenImage._ClassID);
            image.FromH = -1f; image.ToH = 1f; image.StepH = 0.5f;
            image.FromV = -0.5f; image.ToV = 0.5f; image.StepV = 0.25f;
            // With SimulateMeasurement set, the command is given the saved file in place of a live
            // capture.
            image.SimulateMeasurement = true;
            image.SimulationCameraImageFilename = file;
            Calibrate(image);
            InGoclMeasurement(image);
            // The counter is read just before Execute, so equality afterwards shows that no
            // capture took place.
            int captures = _camera.Captures;

            ObjectID state = image.Execute(_f.Lab);

            Assert.Equal(CommandState.csDone, state);
            Assert.Equal(captures, _camera.Captures);     // the camera is not used
            AssertDistribution(image, 0f, 0f, 1f, 0.5f, -1f, -0.5f);
        }
        /// <summary>
        /// Shared setup for the ScreenGrid tests: H -2 to 2 in steps of 0.5 (9 columns), V -0.5 to
        /// 0.5 in steps of 0.25 (5 rows), 20 % overlap, calibrated and placed under a GOCL
        /// measurement.
        /// </summary>
        private ScreenGrid NewScreenGrid()
        {
            var grid = _f.Create<ScreenGrid>(ScreenGrid._ClassID);
            grid.FromH = -2f; grid.ToH = 2f; grid.StepH = 0.5f;
            grid.FromV = -0.5f; grid.ToV = 0.5f; grid.StepV = 0.25f;
            grid.MaxExposure = 100f; grid.TimeRatio = 3f; grid.Averages = 1;
            grid.OverlapPercentage = 0.2f;
            Calibrate(grid);
            InGoclMeasurement(grid);
            return grid;
        }

        [Fact]
        public void ScreenGrid_turns_the_goniometer_stitches_the_wall_images_and_corrects_them_by_the_photometer()
        {
            _camera.TestDistance = 25f;
            var grid = NewScreenGrid();
            // a wall coefficient 4 % too high makes the camera read 4 % low; the photometer's reading at the maximum corrects it
            grid.PhotometryCalibration.LuminanceCoefficient = new Mat<float>(new Size(100, 60), new Scalar(1.04 / Math.PI));
            // With the correction on, the distribution must still match the analytic values within
            // 0.5 cd, despite the 4 % coefficient error.
            grid.PhotometerCorrection = true;

            ObjectID state = grid.Execute(_f.Lab);

            Assert.Equal(CommandState.csDone, state);
            // 4 degrees with a wall of 2.28 degrees and 20 % overlap: images at H -1.33, 0, 1.33
            Assert.Equal(3, _camera.Captures);
            // Checks points along V 0 from both ends through the centre, including a non-grid H of
            // 0.75.
            AssertDistribution(grid, -2f, 0f, -1f, 0f, 0f, 0f, 0.75f, 0f, 2f, 0f);
        }

        [Fact]
        public void ScreenGrid_keeps_the_vertical_orientation()
        {
            _camera.TestDistance = 25f;
            var grid = NewScreenGrid();

            Assert.Equal(CommandState.csDone, grid.Execute(_f.Lab));
            // I(-2, -0.5) = 482.5 while I(2, 0.5) = 517.5. At the same h, the values at v = -0.5
            // and 0.5 differ by 5 cd, so a vertically flipped image would miss the 0.5 tolerance.
            AssertDistribution(grid, -2f, -0.5f, 2f, 0.5f, 1.5f, -0.25f);
        }

        [Fact]
        public void ScreenGrid_simulation_stitches_PF_files_through_the_camera_simulator()
        {
            _camera.TestDistance = 25f;
            var files = new System.Collections.Generic.Dictionary<float, string>();
            // Wall images are taken at H -1 and H 1 and stored in a dictionary keyed by their H
            // position.
            foreach (float h in new[] { -1f, 1f })
            {
                _f.Lab._GotoPosition(h, 0f);
                _camera.CaptureLuminanceImage();
                files[h] = Path.Combine(_dir, "wall" + h + ".pf");
                Assert.True(_camera.SaveCapturedLuminanceOrColorImage(files[h]));
            }
            var grid = NewScreenGrid();
            // With SimulationFiles set, the grid is stitched from these two files and not from
            // live captures.
            grid.SimulationFiles = files;

            ObjectID state = grid.Execute(_f.Lab);

            Assert.Equal(CommandState.csDone, state);
            AssertDistribution(grid, -2f, -0.5f, 2f, 0.5f, 0f, 0f, 1.5f, -0.25f);
        }
    }
}

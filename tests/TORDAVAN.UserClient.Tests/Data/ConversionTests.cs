/*
 * Exercises ConversionHelper's unit conversions, its grid to intensity distribution conversions
 * and its IES export, and loads a PF file into a TTCameraSimulator. Each test instance gets its
 * own temporary directory, created in the constructor and deleted with its contents in Dispose.
 * The Grid helper builds the shared 5 by 3 sample grid. Its known cell values let each test check
 * exact numbers after conversion.
 */
using System;
using System.IO;
using ELVIFEN.GeneralPhotometry;
using ELVIFEN.GeneralPhotometry.Spatial;
using ELVIFEN.GeneralPhotometry.Spatial.IO;
using ELVIFEN.GeneralPhotometry.Spatial.IO.Formats;
using TORDAVAN.UserClient.Data.Blocks;
using TORDAVAN.UserClient.VirtualGoniometer;
using TORDAVAN.UserClient.VirtualGoniometer.Exceptions;
using Xunit;
using static TORDAVAN.General.Result;

namespace TORDAVAN.UserClient.Tests.DataLayer
{
    /// <summary>
    /// ConversionHelper (units, channel names, grid and intensity distribution,
    /// IES and PF files) and the TTCameraSimulator serving a PF image.
    /// </summary>
    public class ConversionTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID per instance keeps test runs from sharing files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "conv_" + Guid.NewGuid().ToString("N"));

        public ConversionTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // An IOException during deletion is swallowed, so cleanup does not fail the test.
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        /// <summary>H -2..2, V -1..1 in steps of 1 at 10 m, value = 10 * (V + 1) + (H + 2) + 1.</summary>
        private static GridData Grid(ResultUnit unit)
        {
            var grid = new GridData(-2, 2, 1, -1, 1, 1, false, 10, unit);
            for (int y = 0; y < grid.YCount; y++)
                for (int x = 0; x < grid.XCount; x++)
                    grid[y, x] = 10 * y + x + 1;
            grid.UpdateMinMax();
            return grid;
        }

        [Fact]
        public void Units_convert_between_lux_and_candela_at_a_distance()
        {
            // Lux to candela multiplies by the distance squared: 2 lx at 25 m is 2 * 625 = 1250
            // cd. The next line reverses the conversion.
            Assert.Equal(1250.0, ConversionHelper.ConvertUnitDistance(2.0, 25f, 25f, ResultUnit.lx, ResultUnit.cd), 3);
            Assert.Equal(2.0, ConversionHelper.ConvertUnitDistance(1250.0, 25f, 25f, ResultUnit.cd, ResultUnit.lx), 6);
            // Lux to lux scales by the squared ratio of the distances: 2 lx at 10 m is 2 * (10 /
            // 20)^2 = 0.5 lx at 20 m.
            Assert.Equal(0.5, ConversionHelper.ConvertUnitDistance(2.0, 10f, 20f, ResultUnit.lx, ResultUnit.lx), 6);
            // Lumen has no distance conversion to candela, so the call throws.
            Assert.Throws<UnitDistanceConversionNotSupportedException>(() => ConversionHelper.ConvertUnitDistance(1.0, 10f, 10f, ResultUnit.Lumen, ResultUnit.cd));
            Assert.Equal(ResultUnit.lx, ConversionHelper.GetUnitFromChannel("25 m lx head 1"));
            Assert.Equal(ResultUnit.cd, ConversionHelper.GetUnitFromChannel("10 m cd"));
            Assert.Equal(default(ResultUnit), ConversionHelper.GetUnitFromChannel("head lx cd"));
        }

        [Fact]
        public void Grid_goes_to_an_intensity_distribution_in_candela_and_back()
        {
            GridData lux = Grid(ResultUnit.lx);
            IntensityDistribution distribution = ConversionHelper.CreateGPIntensityDistributionFromGridData(lux);
            // The three V rows become azimuth angles and the five H columns become polar angles.
            Assert.Equal(3, distribution.AzimuthAngles.Count);
            Assert.Equal(5, distribution.PolarAngles.Count);
            // V = 1 (azimuth), H = 0 (polar): 10 * 2 + 2 + 1 = 23 lx at 10 m = 2300 cd
            Assert.Equal(2300.0, distribution.Interpolate(Tuple.Create(1.0, 0.0), false), 6);
            Assert.Equal(2300.0, distribution[1.0, 0.0], 6);
            // Halfway between V 0 and 1 and between H 0 and 1, the four neighbours are 13, 14, 23
            // and 24 lx. Their mean is 18.5 lx, and 18.5 * 100 gives 1850 cd.
            Assert.Equal(1850.0, distribution.Interpolate(Tuple.Create(0.5, 0.5), false), 6);

            // This path uses CreateIntensityDistributionFromGridData rather than the GP variant,
            // then converts back at 10 m.
            GridData back = ConversionHelper.CreateGridDataFromIntensityDistribution(ConversionHelper.CreateIntensityDistributionFromGridData(lux), 10f);
            Assert.Equal(lux.XCount, back.XCount);
            Assert.Equal(lux.YCount, back.YCount);
            for (int y = 0; y < back.YCount; y++)
                for (int x = 0; x < back.XCount; x++)
                    Assert.Equal(lux[y, x], back[y, x]);
            // The round trip keeps the numbers of the lux grid, but the unit now reads cd.
            Assert.Equal(ResultUnit.cd, back.Unit);
        }

        [Fact]
        public void Distribution_is_written_as_IES_2002()
        {
            IntensityDistribution distribution = ConversionHelper.CreateGPIntensityDistributionFromGridData(Grid(ResultUnit.cd));
            string file = Path.Combine(_dir, "lamp.txt");
            // The file is passed with a .txt name but read back as lamp.ies, so the save replaces
            // the extension.
            Assert.True(ConversionHelper.SaveDistribution2IES(distribution, file));
            string[] lines = File.ReadAllLines(Path.Combine(_dir, "lamp.ies"));
            Assert.Equal("IESNA:LM-63-2002", lines[0]);
            Assert.Contains("TILT=NONE", lines);
            int tilt = Array.IndexOf(lines, "TILT=NONE");
            // In the LM-63 layout, the fourth and fifth numbers are the counts of vertical and
            // horizontal angles, here 5 and 3.
            Assert.Equal("1 -1 1 5 3 3 2 0 0 0", lines[tilt + 1]);
            // The vertical angles are the grid's H values and the horizontal angles are its V
            // values. Three lines further on is the candela row for V = 1, the top grid row
            // 21..25.
            Assert.Equal("-2 -1 0 1 2", lines[tilt + 3]);
            Assert.Equal("-1 0 1", lines[tilt + 4]);
            Assert.Equal("21 22 23 24 25", lines[tilt + 7]);
        }

        [Fact]
        public void Camera_simulator_serves_the_loaded_PF_image()
        {
            IntensityDistribution distribution = ConversionHelper.CreateGPIntensityDistributionFromGridData(Grid(ResultUnit.cd));
            // The distribution is turned into a PF image and written to disk, so the simulator can
            // load it from a file.
            PF pf = distribution.IntensityDistributionToPF();
            string file = Path.Combine(_dir, "image.pf");
            using (var stream = File.Create(file))
                Assert.True(pf.WriteFile(file, stream));

            var camera = new TTCameraSimulator { ScreenDistance = 10 };
            // Assigning LIDImageFile loads the image that the simulator then serves.
            camera.LIDImageFile = ILuminanceImageFileHelper.FromFile(file);

            LuminanceImage image = camera.CaptureLuminanceImage();
            // Capture returns the same object it keeps as CurrentLuminanceImage, and the HDR
            // capture returns that same image too.
            Assert.Same(camera.CurrentLuminanceImage, image);
            Assert.Same(image, camera.CaptureHDRLuminanceImage());
            Assert.Equal(5, image.Width);
            Assert.Equal(3, image.Height);
            // The angular size reads as H from, to and step, then V from, to and step, matching
            // the source grid.
            Assert.Equal(new double[] { -2, 2, 1, -1, 1, 1 }, camera.GetAngularSize());

            GridData grid = camera._GetGrid(1, 3, 1);
            Assert.Equal(5, grid.XCount);
            Assert.Equal(3, grid.YCount);
            Assert.Equal(-1f, grid.YMin);
            // bottom line V = -1: 1..5, top line V = 1: 21..25
            Assert.Equal(1f, grid[0, 0]);
            Assert.Equal(25f, grid[2, 4]);
        }
    }
}

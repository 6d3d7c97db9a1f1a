using System.Linq;
using ELVIFEN.GeneralPhotometry;
using TORDAVAN.UserClient.Data.Blocks;
using TORDAVAN.UserClient.GOCL;
using Xunit;

namespace TORDAVAN.UserClient.Tests.DataLayer
{
    /// <summary>
    /// The part after L2I: an intensity distribution cropped and resampled into the grid
    /// of a screen area, and the rotation of its angle list by the vehicle offset.
    /// </summary>
    public class GoclTests
    {
        /// <summary>V (azimuth) -2..2 and H (polar) -4..4 in steps of 0.5, value = 100 + H + 10 V cd.</summary>
        private static IntensityDistribution Distribution()
        {
            var azimuths = new CircularAngleList(-2, 2, 9);
            var polars = new AngleList(-4, 4, 17);
            var values = new double[9, 17];
            for (int a = 0; a < 9; a++)
                for (int p = 0; p < 17; p++)
                    values[a, p] = 100 + polars[p] + 10 * azimuths[a];
            return new IntensityDistribution(new VHSystem(), azimuths, polars, values);
        }

        [Fact]
        public void Distribution_is_cropped_and_resampled_into_the_area_grid()
        {
            GridData grid = ScreenArea.GenerateGridFromIntensityDistribution(Distribution(), -1, 1, 1, -2, 2, 1);
            Assert.Equal(5, grid.XCount);
            Assert.Equal(3, grid.YCount);
            Assert.Equal(-2f, grid.XMin);
            Assert.Equal(1f, grid.YMax);
            Assert.Equal(112f, grid.MaxValue, 4);          // H = 2, V = 1
            Assert.Equal(88f, grid.MinValue, 4);           // H = -2, V = -1

            // a step that is no multiple of 0.5 is interpolated
            GridData fine = ScreenArea.GenerateGridFromIntensityDistribution(Distribution(), -1, 1, 1, -2, 2, 0.75f);
            Assert.Equal(6, fine.XCount);                   // -2, -1.25, ..., 1.75
            Assert.Equal(111.75f, fine.MaxValue, 3);
        }

        [Fact]
        public void Area_grid_is_cropped_to_a_window_inside_the_distribution()
        {
            using (var db = new TORDAVAN.UserClient.Tests.Combination.CombinationDatabase())
            {
                var area = db.Repository.create<TORDAVAN.UserClient.Commands.Area>(TORDAVAN.UserClient.Commands.Area._ClassID, false);
                GridData grid = ScreenArea.GenerateGridFromIntensityDistribution(area, Distribution(), -1, 1, 0.5f, -2, 2, 0.5f, 25);
                Assert.Equal(9, grid.XCount);
                Assert.Equal(5, grid.YCount);
                Assert.Equal(-2f, grid.XMin);
            }
        }

        [Fact]
        public void Angle_list_is_rotated_and_rounded_to_its_own_decimals()
        {
            AngleList rotated = ScreenArea.RotateAngleList(new AngleList(-0.1, 0.1, 5), 0.25f);
            Assert.Equal(new[] { 0.15, 0.2, 0.25, 0.3, 0.35 }, rotated.ToArray());
            // a list in whole degrees keeps whole degrees
            Assert.Equal(new[] { -1.0, 0.0, 1.0 }, ScreenArea.RotateAngleList(new AngleList(-1, 1, 3), 0.1f).ToArray());
        }
    }
}

/*
 * Checks GridData and ScanData maths against hand-worked numbers: interpolation, extremes, blurs,
 * unit conversion, copies, combining two grids or scans over their common positions, half-value
 * angles, shifting and a colour sample. Grid builds a plane that grows by 1 per H step and by 10
 * per V step. Because of that, every expected value below can be traced with one line of
 * arithmetic.
 */
using TORDAVAN.UserClient.Data.Blocks;
using Tools.Math.Ranges;
using Xunit;
using static TORDAVAN.General.Result;

namespace TORDAVAN.UserClient.Tests.DataLayer
{
    /// <summary>
    /// Grid maths checked against values worked out by hand.
    /// </summary>
    public class GridMathTests
    {
        /// <summary>H -2..2, V -1..1 in steps of 1 at 10 m, value = 10 * (V + 1) + (H + 2) + 1.</summary>
        private static GridData Grid(float fromH = -2, float toH = 2, ResultUnit unit = ResultUnit.Lux)
        {
            var grid = new GridData(fromH, toH, 1, -1, 1, 1, false, 10, unit);
            // With the default H -2..2, row y at position H holds 10 * y + H + 3. For example,
            // grid[1, 2] at H 0, V 0 holds 13.
            for (int y = 0; y < grid.YCount; y++)
                for (int x = 0; x < grid.XCount; x++)
                    grid[y, x] = 10 * y + (grid.XPos(x) + 2) + 1;
            grid.UpdateMinMax();
            return grid;
        }

        [Fact]
        public void Interpolation_extremes_blur_and_candela_conversion()
        {
            GridData grid = Grid();
            // At H 0.5, V 0.5 (row 1.5) the plane gives 10 * 1.5 + 0.5 + 3 = 18.5.
            Assert.Equal(18.5f, grid.InterpolatedValueAt(0.5f, 0.5f), 4);
            // The largest value, 25 = 20 + 2 + 3, lies at the corner H 2, V 1, and the smallest,
            // 1, lies at H -2, V -1.
            Assert.Equal(25f, grid.GetMax(out float maxX, out float maxY));
            Assert.Equal((2f, 1f), (maxX, maxY));
            Assert.Equal(1f, grid.GetMin(out float minX, out float minY));
            Assert.Equal((-2f, -1f), (minX, minY));

            // a plane stays a plane under a symmetric blur away from the edges
            Assert.Equal(grid[1, 2], grid.BoxBlur(1)[1, 2], 4);
            // The kernel weights sum to 16 and are symmetric about the interior cell, so the
            // expected 13 is the plane value there.
            Assert.Equal(grid[1, 2], grid.Convolve(new float[,] { { 1, 2, 1 }, { 2, 4, 2 }, { 1, 2, 1 } })[1, 2], 4);

            grid.ConvertToCandela();
            Assert.Equal(ResultUnit.Candela, grid.Unit);
            // grid[2, 4] holds 25 lux at H 2, V 1, and at the 10 m distance this gives 25 * 10 *
            // 10 = 2500 cd.
            Assert.Equal(2500f, grid[2, 4], 2);
        }

        [Fact]
        public void Copy_of_an_irregular_grid_keeps_its_positions()
        {
            // The columns at H 0, 1, 2 and 5 are unevenly spaced, and the copy must keep these
            // positions rather than a regular step.
            var grid = new GridData(new float[] { 0, 1, 2, 5 }, new float[] { 0, 1 }, 10, ResultUnit.Candela);
            grid[0, 1] = 7;
            var copy = new GridData(grid, null);
            Assert.Equal(1f, copy.XPos(1));
            // grid[0, 1] is the cell at H 1, V 0, so the copy returns 7 exactly there.
            Assert.Equal(7f, copy.InterpolatedValueAt(1f, 0f), 4);
            Assert.Equal(grid.IsSphere, copy.IsSphere);
        }

        [Fact]
        public void Grids_are_combined_on_the_common_positions()
        {
            GridData a = Grid();
            GridData b = Grid(-1, 3);

            // a spans H -2..2 and b spans H -1..3, so their intersection is H -1..2, which is 4
            // columns.
            GridData sum = a.Add(b, BoundsCombinationRule.Intersection);
            Assert.Equal(4, sum.XCount);
            Assert.Equal(-1f, sum.XPos(0));
            Assert.Equal(2f, sum.XPos(3));
            // sum[1, 2] lies at H 1, V 0. Both grids hold 10 + 1 + 3 = 14 there, because Grid's
            // formula depends on the position, not on the column index.
            Assert.Equal(2 * 14f, sum[1, 2], 4);

            GridData ratio = a.Divide(b, BoundsCombinationRule.Intersection);
            // Both grids agree at every common position, so each ratio is 1.
            Assert.Equal(1f, ratio[0, 0], 4);
            Assert.Equal(ResultUnit.NoneNormalized, ratio.Unit);

            // With Ignore the result keeps a's 5 columns. At H 2, V 1 both grids hold 25, which
            // gives 0.
            GridData difference = a.Subtract(b, BoundsCombinationRule.Ignore);
            Assert.Equal(a.XCount, difference.XCount);
            Assert.Equal(0f, difference[2, 4], 4);
        }
        [Fact]
        public void Scan_half_value_angle_interpolation_shift_and_combination()
        {
            // The samples lie at -2..2 in steps of 1 and peak at 10 at position 0.
            var scan = new ScanData(-2, 2, 0, 1, false, 25, ResultUnit.Candela);
            scan.Set(new float[] { 0, 5, 10, 5, 0 });
            scan.UpdateMinMax();

            // the half value 5 is crossed one step on either side of the peak
            scan.HalfValueAngle(out float left, out float right);
            Assert.Equal(-1f, left, 4);
            Assert.Equal(1f, right, 4);

            // Half way between 10 at 0 and 5 at 1 gives 7.5. Position 3 lies outside -2..2 and
            // gives 0.
            Assert.Equal(7.5f, scan.GetInterpolatedValueAt(0.5f), 4);
            Assert.Equal(0f, scan.GetInterpolatedValueAt(3f));

            var shifted = new ScanData(-2, 2, 0, 1, false, 25, ResultUnit.Candela);
            shifted.Set(new float[] { 0, 5, 10, 5, 0 });
            // After Shift(1) the peak value 10 is expected at position 1.
            shifted.Shift(1);
            Assert.Equal(10f, shifted.GetInterpolatedValueAt(1f), 4);

            ScanData sum = scan.Add(shifted, BoundsCombinationRule.Intersection);
            Assert.Equal(4, sum.Length);                     // -1 .. 2
            // At 0 the first scan holds 10, and the shifted one holds 5, which was its sample at
            // -1 before the shift.
            Assert.Equal(10f + 5f, sum.GetInterpolatedValueAt(0f), 4);
            ScanData ratio = scan.Divide(shifted, BoundsCombinationRule.Intersection);
            Assert.Equal(ResultUnit.Percent, ratio.Unit);
            // At position 0 the ratio is 10 / 5 = 2.
            Assert.Equal(2f, ratio.GetInterpolatedValueAt(0f), 4);
        }
        [Fact]
        public void Scan_set_over_the_whole_line_and_on_a_copy_updates_the_extremes()
        {
            var scan = new ScanData(-2, 2, 0, 1, false, 25, ResultUnit.Candela);
            scan.Set(new float[] { 0, 5, 10, 5, 0 });
            // Setting the whole line updates MaxValue without a separate UpdateMinMax call, and
            // this also holds on a copy made with a null second argument.
            Assert.Equal(10f, scan.MaxValue);

            var copy = new ScanData(scan, null);
            copy.Set(new float[] { 1, 2, 3, 2, 1 });
            Assert.Equal(3f, copy.MaxValue);
        }
        [Fact]
        public void Colour_scan_sample_gives_position_tristimulus_and_colour_temperature()
        {
            // The first index picks the X, Y or Z component and the second picks the sample.
            // Sample 1 lies at position 0 of -1..1, and the third argument, 2, is the fixed
            // position of the scan.
            var scan = new ColorScanData(-1, 1, 2, 1, true, 25, ResultUnit.Candela);
            scan[0, 1] = 95.05f;   // D65 white: X, Y, Z
            scan[1, 1] = 100f;
            scan[2, 1] = 108.9f;
            var color = scan.GetColor(1);
            Assert.Equal(2f, color.X);                      // a vertical scan keeps H = At
            Assert.Equal(0f, color.Y);
            // E is expected to equal the Y tristimulus value of 100.
            Assert.Equal(100f, color.E);
            Assert.InRange(color.TC, 6454f, 6554f);         // D65 is about 6504 K
        }
    }
}

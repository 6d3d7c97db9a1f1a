/*
 * Checks the result record types: which ones expose X and Y through TryGetXY, and the distance
 * between positions. It covers how a reaim result copies a point's status, X, value and invalid
 * flag, and how flicker results derive minimum and maximum from their sample array. It also checks
 * colour text output, plus the text names of units, physical quantities and device types looked up
 * by name.
 */
using Xunit;
using Unit = TORDAVAN.General.Result.ResultUnit;

namespace TORDAVAN.General.Tests
{
    public class ResultTests
    {
        [Fact]
        public void TryGetXY_OnlyForPointsAndPositions()
        {
            float x, y;
            // After the unit come X, Y and the value: here X = 3, Y = 4, value 10.
            Assert.True(new ResultPoint(1, 25, Unit.Lux, 3, 4, 10).TryGetXY(out x, out y));
            Assert.Equal(3f, x);
            Assert.Equal(4f, y);
            Assert.True(new ResultPosition(1, 5, 6).TryGetXY(out x, out y));
            Assert.Equal(6f, y);
            // The double-precision point type is not supported; it returns false with its out
            // values zeroed.
            Assert.False(new ResultPointDouble(1, 25, Unit.Lux, 3, 4, 10).TryGetXY(out x, out y));
            Assert.Equal(0f, x);
            // Euclidean distance of (3, 4) from the origin: √(9 + 16) = 5.
            Assert.Equal(5.0, ResultPosition.PositionDistance(new ResultPosition(0, 0, 0), new ResultPosition(0, 3, 4)), 6);
        }

        [Fact]
        public void ReaimFromPoint_StartsRangeAtThePoint()
        {
            var r = new ResultPointReaim(new ResultPoint(7, 25, Unit.Candela, 2, 3, 40));
            Assert.Equal(7, r.Status);
            Assert.Equal(2f, r.Xmin);
            // The range starts with both Xmin and Xmax at the point's X.
            Assert.Equal(2f, r.Xmax);
            Assert.Equal(40f, r.Emax);
        }

        [Fact]
        public void ReaimFromPoint_KeepsTheInvalidFlag()
        {
            Assert.True(new ResultPointReaim(new ResultPoint(7, 25, Unit.Candela, 2, 3, 40, true)).InvalidE);
        }

        [Fact]
        public void FlickerAndColorResults()
        {
            var f = new ResultFlicker("F1", 1, 10, 0.1f, 2, new[] { 5, 1, 9 });
            Assert.Equal(1, f.Minimum);
            Assert.Equal(9, f.Maximum);
            // With a null array, Maximum falls back to 0.
            Assert.Equal(0, new ResultFlicker("F1", 1, 10, 0.1f, 2, null).Maximum);
            var c = new ResultColor(1, 25, Unit.Candela, 0.31f, 0.32f, 1.5f, 2f, 3f, 6500);
            Assert.Equal(2f, c.E);
            // Invariant culture makes ToString use "." as the decimal separator; the setting stays
            // on the test thread afterwards.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            // X, Y and Z are printed with four decimals, the chromaticity with two.
            Assert.Equal("X=1.5000, Y=2.0000, Z=3.0000 @ x=0.31 / y=0.32", c.ToString());
            // Result.Empty carries status −1.
            Assert.Equal(-1, Result.Empty.Status);
        }

        [Fact]
        public void UnitStrings()
        {
            Assert.Equal("cd/m²", Unit.CdProQm.ToUnitString());
            Assert.Equal("", Unit.None.ToUnitString());
            // A value without a known unit prints as "?".
            Assert.Equal("?", ((Unit)11).ToUnitString());
            Assert.Equal("Luminous intensity", Unit.Millicandela.ToPhysicalQuantityString());
            Assert.Equal("Time", Unit.MilliSeconds.ToPhysicalQuantityString());
            // Unknown has no physical quantity and gives an empty string.
            Assert.Equal("", Unit.Unknown.ToPhysicalQuantityString());
        }

        [Fact]
        public void DeviceTypeFromName()
        {
            // The name lookup ignores case: "HeadLamp" finds Headlamp.
            Assert.Equal((int)Devices.Types.Headlamp, Devices.GetType("HeadLamp"));
            Assert.Equal(128, Devices.GetType("luminance"));
            // An unknown name gives 0.
            Assert.Equal(0, Devices.GetType("toaster"));
        }
    }
}

using TORDAVAN.General;
using TORDAVAN.ZensaVik;
using Xunit;
using static TORDAVAN.General.Result;

namespace TORDAVAN.ZensaVik.Tests
{
    /// <summary>The scan buffer - store, interpolate, reverse, fill.</summary>
    public class ScanDataTests
    {
        private static ResultPoint Point(float h, float v, float e) => new ResultPoint(1, 25, ResultUnit.Lux, h, v, e);

        [Fact]
        public void StoresReversesFillsAndInterpolates()
        {
            ScanData data = new ScanData(10);
            // a backward horizontal line at V 2: H 4, 3, 2, 1, 0; the point at H 2 is invalid
            float[] e = { 40, 30, 999, 10, 5 };
            for (int i = 0; i < 5; i++)
                data.Add(Point(4 - i, 2, e[i]), 0, i == 2);

            Assert.True(data.Reset());          // H spans more than V: horizontal
            data.Fill();                        // the gap between 30 and 10 is bridged linearly
            data.Reverse(false);                // the interpolation needs ascending H
            Assert.Equal(20f, data._Get_E(2f, 2f), 3);
            Assert.Equal(7.5f, data._Get_E(0.5f, 2f), 3);
            Assert.Equal(35f, data._Get_E(3.5f, 2f), 3);
            ResultPoint p = (ResultPoint)data._Get(3.5f, 2f);
            Assert.Equal(35f, p.E, 3);

            // below half of the smallest positive value a result is 0, above it that value
            data.Clear();
            data.Add(Point(0, 0, 4), 0, false);
            data.Add(Point(0, 1, 0), 0, false);
            data.Add(Point(0, 2, 4), 0, false);
            Assert.True(data.Reset());          // V spans more: vertical
            data.Fill();
            Assert.Equal(4f, data._Get_E(0f, 0.4f), 3);   // 2.4 is above 2: raised to 4
            Assert.Equal(0f, data._Get_E(0f, 0.9f), 3);   // 0.4 is below 2: 0
        }

        [Fact]
        public void SetOverwritesAndFewPointsGiveNoAxis()
        {
            ScanData data = new ScanData(4);
            data.Set(Point(1, 1, 5), 0, 0);
            Assert.False(data.Reset());
            Assert.Equal(0f, data._Get_E(1f, 1f));
            data.Add(Point(2, 1, 7), 0, false);
            data.Set(Point(0, 1, 3), 0, 0, 0);  // index 0 again: the fill count drops to 1
            Assert.False(data.Reset());
        }
    }
}

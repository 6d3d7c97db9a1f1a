/*
 * Runs FlickerUnit and MultiFlickerUnit against FlickerPeer serial peers that build each sample
 * from a function of its index. Each test calls _Open, _Initialize, _GetResult and _Close in that
 * order, then checks the names, extremes, percent flicker and flicker index against values worked
 * out from the waveform.
 */
using System.Linq;
using Tools.General.IOAdapter;
using TORDAVAN.General;
using TORDAVAN.ZensaVik.Tests.Peers;
using Xunit;

namespace TORDAVAN.ZensaVik.Tests
{
    /// <summary>
    /// Flicker units on serial peers that send sample blocks of a known waveform; percent
    /// flicker and flicker index of the received samples in the unit's results.
    /// </summary>
    public class FlickerTests
    {
        /// <summary>Square wave 300 / 900 with 25 % duty cycle and a period of 128 samples.</summary>
        private static ushort Square(int i) => (ushort)(i % 128 < 32 ? 900 : 300);

        [Fact]
        public void FlickerUnitMeasuresTheWaveform()
        {
            using (FlickerPeer peer = new FlickerPeer(Square))
            {
                FlickerUnit unit = new FlickerUnit(peer.Adapter, "F1");
                Assert.True(unit._Open());
                Assert.True(unit._Initialize());    // oversampling 0, rate 1, long data, auto range
                Assert.Equal(0, unit.Oversampling);
                Assert.Equal(1, unit.SamplingRate);

                ResultMultiFlicker multi = (ResultMultiFlicker)unit._GetResult();
                ResultFlicker result = multi.Results.Single();
                Assert.Equal("F1", result.DeviceName);
                // 32768 samples are exactly 256 periods of 128, so the statistics cover whole
                // periods only.
                Assert.Equal(32768, result.Data.Length);
                Assert.Equal(300, result.Minimum);
                Assert.Equal(900, result.Maximum);
                // Percent flicker is 100 * (900 - 300) / (900 + 300) = 50.
                Assert.Equal(50f, result.PercentFlicker, 2);
                // The mean is 450. Per period the area above the mean is 450 * 32 = 14400, against
                // a total of 900 * 32 + 300 * 96 = 57600, which gives 0.25.
                Assert.Equal(0.25f, result.FlickerIndex, 3);
                Assert.Equal(103, result.DeviceRange);  // auto range, at range 3
                lock (peer.Commands)
                    Assert.Contains("FLI:GET", peer.Commands);
                unit._Close();
            }
        }

        [Fact]
        public void MultiFlickerUnitMeasuresAllUnits()
        {
            using (FlickerPeer a = new FlickerPeer(Square))
            using (FlickerPeer b = new FlickerPeer(i => (ushort)(500 + (i % 64 < 32 ? 100 : -100))))
            {
                // Adapters and names are matched by position, and the results keep that order.
                MultiFlickerUnit unit = new MultiFlickerUnit(new[] { a.Adapter, b.Adapter }, new[] { "A", "B" });
                Assert.True(unit._Open());
                Assert.True(unit._Initialize());
                ResultMultiFlicker multi = (ResultMultiFlicker)unit._GetResult();
                Assert.Equal(new[] { "A", "B" }, multi.Results.Select(r => r.DeviceName));
                Assert.Equal(50f, multi.Results[0].PercentFlicker, 2);
                // B alternates 600 and 400: 100 * 200 / 1000 = 20. Its mean is 500, the area above
                // it is 100 * 32 per 64 samples, and 3200 / 32000 = 0.1.
                Assert.Equal(20f, multi.Results[1].PercentFlicker, 2);
                Assert.Equal(0.1f, multi.Results[1].FlickerIndex, 3);
                unit._Close();
            }
        }
    }
}

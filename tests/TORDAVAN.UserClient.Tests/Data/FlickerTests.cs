/*
 * Feeds a synthetic 100 Hz square wave to an EnergyStarMeasurement through RecalculateAll and
 * checks the derived period, frequency, percent flicker and flicker index. It also checks the
 * packed raw waveform and the eight-byte acceptability record.
 */
using System;
using System.Linq;
using TORDAVAN.General;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Data.Blocks;
using TORDAVAN.UserClient.Tests.Combination;
using VELNENEX.Core;
using Xunit;

namespace TORDAVAN.UserClient.Tests.DataLayer
{
    /// <summary>
    /// Flicker results of a synthetic light waveform with known percent flicker and
    /// flicker index.
    /// </summary>
    public class FlickerTests : IDisposable
    {
        private readonly CombinationDatabase _db = new CombinationDatabase();
        private IRepository Repository => _db.Repository;

        public void Dispose() => _db.Dispose();

        [Fact]
        public void Energy_star_measurement_of_a_100_Hz_square_wave()
        {
            // 10 samples per ms (10 kHz), 0.2 s; 100 Hz square wave between 50 and 150 with 50 % duty:
            // percent flicker 100 * (150 - 50) / (150 + 50) = 50, flicker index 25 / 100 = 0.25
            int[] samples = Enumerable.Range(0, 2000).Select(i => (i / 50) % 2 == 0 ? 150 : 50).ToArray();
            // Each level of the wave lasts 50 samples, which is 5 ms at 10 samples per ms, so a
            // full period is 10 ms, giving 100 Hz.
            var result = new ResultFlicker("test", 1, 0, 0, 0, samples);

            var measurement = Repository.create<EnergyStarMeasurement>(EnergyStarMeasurement._ClassID, false);
            // The rate is in samples per ms and is set before RecalculateAll. With 1999 intervals
            // it gives 199.9 ms.
            measurement.EffectiveSamplingRate = 10;
            measurement.RecalculateAll(result);

            Assert.Equal(199.9f, measurement.MeasurementPeriod, 3);   // ms: 1999 intervals at 10 per ms
            Assert.Equal(100f, measurement.Frequency, 0);
            Assert.Equal(50f, measurement.PercentFlicker, 1);
            Assert.Equal(0.25f, measurement.FlickerIndex, 2);
            // The raw data unpacks to a Function1D that holds all 2000 input samples.
            var raw = Assert.IsType<Function1D>(BlockData.Unpack(measurement.RawData));
            Assert.Equal(2000, raw.Y.Length);
            // Two 4-byte floats: percent flicker at offset 0 and frequency at offset 4.
            byte[] acceptability = measurement.FlickerAcceptability.Data;
            Assert.Equal(8, acceptability.Length);
            Assert.Equal(measurement.PercentFlicker, BitConverter.ToSingle(acceptability, 0));
            Assert.Equal(measurement.Frequency, BitConverter.ToSingle(acceptability, 4));
        }
    }
}

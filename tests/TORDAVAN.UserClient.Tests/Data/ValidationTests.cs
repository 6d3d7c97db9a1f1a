/*
 * Exercises bulb current and voltage limits, etalon expiry and the tolerance checker, each on its
 * own object. The bulb test expects each exceeded limit to raise its own exception type, derived
 * from InputValidationException and carrying the value that broke the limit and the bulb. A limit
 * of zero is expected to turn the check off. The tolerance checker takes values one at a time and
 * reports true only once a full window stays within the tolerance.
 */
using System;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.InputValidation;
using TORDAVAN.UserClient.Tests.Combination;
using VELNENEX.Core;
using Xunit;
using Cmd = TORDAVAN.UserClient.Commands;

namespace TORDAVAN.UserClient.Tests.DataLayer
{
    /// <summary>
    /// The tolerance checker, bulb limits and etalon expiry with the
    /// input-validation exceptions they raise.
    /// </summary>
    public class ValidationTests : IDisposable
    {
        private readonly CombinationDatabase _db = new CombinationDatabase();
        private IRepository Repository => _db.Repository;

        public void Dispose() => _db.Dispose();

        [Fact]
        public void Bulb_limits_raise_the_validation_exceptions()
        {
            var measurement = Repository.create<Cmd.Measurement>(Cmd.Measurement._ClassID, false);
            var bulb = Repository.create<Bulb>(Bulb._ClassID, false);
            bulb.MaxCurrent = 2.5f;
            bulb.MaxVoltage = 13.5f;

            // Values equal to the limits pass; only values above them throw.
            bulb.ValidateCommandInput(measurement, 2.5f, 13.5f);
            // Both current and voltage are over their limits here, and the current exception is
            // the one expected.
            var current = Assert.Throws<MaxBulbCurrentExceededException>(() => bulb.ValidateCommandInput(measurement, 2.6f, 20f));
            Assert.Equal(2.6f, current.Current);
            Assert.Equal(bulb.ObjectID, current.Bulb);
            var voltage = Assert.Throws<MaxBulbVoltageExceededException>(() => bulb.ValidateCommandInput(measurement, 1f, 14f));
            Assert.IsAssignableFrom<InputValidationException>(voltage);

            // With both limits at 0, the values of 100 below raise nothing.
            bulb.MaxCurrent = 0;
            bulb.MaxVoltage = 0;
            bulb.ValidateCommandInput(measurement, 100f, 100f);
        }

        [Fact]
        public void Etalon_bulb_expires_when_its_burning_time_reaches_its_life_time()
        {
            var etalon = Repository.create<EtalonBulb>(EtalonBulb._ClassID, false);
            etalon.lifeTime = TimeSpan.FromHours(10);
            etalon.burningTime = TimeSpan.Zero;
            Assert.False(etalon.IsExpired());
            etalon.burningTime = TimeSpan.FromHours(9.5);
            Assert.False(etalon.IsExpired());
            // Expiry is inclusive: a burning time equal to the life time already counts as
            // expired.
            etalon.burningTime = TimeSpan.FromHours(10);
            Assert.True(etalon.IsExpired());
        }

        [Fact]
        public void Tolerance_checker_passes_once_a_full_window_lies_within_the_tolerance()
        {
            // A window of three values with tolerance 2; in fixed mode a value outside the spread
            // restarts the window.
            var fixedWindow = new ToleranceChecker(3, 2, false);
            Assert.False(fixedWindow.Add(100));
            Assert.False(fixedWindow.Add(90));
            Assert.False(fixedWindow.Add(100));   // 10 % spread: the window starts again with 100
            Assert.False(fixedWindow.Add(99));
            Assert.True(fixedWindow.Add(100));    // 100, 99, 100: 1 %

            // Sliding mode drops only the oldest value, so 100 and 99 pass right after 50 without
            // a restart.
            var sliding = new ToleranceChecker(2, 2, true);
            Assert.False(sliding.Add(50));
            Assert.False(sliding.Add(100));
            Assert.True(sliding.Add(99));         // the oldest value 50 slid out
        }
    }
}

using System;
using TORDAVAN.UserClient.Tests.Combination;
using VELNENEX.Core;
using Xunit;
using Cmd = TORDAVAN.UserClient.Commands;

namespace TORDAVAN.UserClient.Tests.DataLayer
{
    /// <summary>
    /// VELNENEX.Core.Counter numbering the objects that carry an index
    /// (IIndexProperty: in the program only 011's CustomMeasurement, so the test lives here).
    /// Numbers are (year - 2000) * 10000 + the running index of the year.
    /// </summary>
    public class CounterTests : IDisposable
    {
        private readonly CombinationDatabase _db = new CombinationDatabase();
        private IRepository Repository => _db.Repository;

        public void Dispose() => _db.Dispose();

        private Cmd.CustomMeasurement NewMeasurement()
            => Repository.create<Cmd.CustomMeasurement>(Cmd.CustomMeasurement._ClassID, false);

        [Fact]
        public void Counter_numbers_measurements_within_the_year_and_respects_a_fresh_lock()
        {
            int yearBase = (DateTime.Now.Year - 2000) * 10000;
            var counter = Repository.create<Counter>(Counter._ClassID, false);
            var first = NewMeasurement();
            var second = NewMeasurement();

            // never used (last time in year 1): the count starts again at 1
            counter.IncrementObjectIndex(first.ObjectID);
            counter.IncrementObjectIndex(second.ObjectID);
            Assert.Equal(yearBase + 1, first.Index);
            Assert.Equal(yearBase + 2, second.Index);
            Assert.Equal(second.ObjectID, counter.LastObject);
            Assert.True(counter.LockObject.IsNull());

            // an object without an index is left alone and takes no number
            var plain = Repository.create<Cmd.Measurement>(Cmd.Measurement._ClassID, false);
            counter.IncrementObjectIndex(plain.ObjectID);
            Assert.Equal(2, counter.Index);

            // a lock held by another object for less than 10 s: no number (0)
            var third = NewMeasurement();
            counter.LockObject = ObjectID.New();
            counter.LastTime = DateTime.Now;
            counter.IncrementObjectIndex(third.ObjectID);
            Assert.Equal(0, third.Index);
            Assert.Equal(2, counter.Index);

            // a stale lock (older than 10 s) is broken
            counter.LastTime = DateTime.Now.AddMinutes(-1);
            counter.IncrementObjectIndex(third.ObjectID);
            Assert.Equal(yearBase + 3, third.Index);
            Assert.Equal(third.ObjectID, counter.LastObject);
        }

        [Fact]
        public void Counter_starts_again_at_one_in_a_new_year()
        {
            var counter = Repository.create<Counter>(Counter._ClassID, false);
            counter.Index = 41;
            counter.LastTime = new DateTime(DateTime.Now.Year - 1, 12, 31, 23, 59, 0);
            var measurement = NewMeasurement();

            counter.IncrementObjectIndex(measurement.ObjectID);

            Assert.Equal((DateTime.Now.Year - 2000) * 10000 + 1, measurement.Index);
            Assert.Equal(1, counter.Index);
        }
    }
}

using System;
using TORDAVAN.UserClient.Data.Blocks;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Tests.Combination;
using VELNENEX.Core;
using Xunit;
using static TORDAVAN.General.Result;

namespace TORDAVAN.UserClient.Tests.DataLayer
{
    /// <summary>
    /// Cut-off line evaluation of a vertical scan across a light-dark boundary.
    /// </summary>
    public class CutoffTests : IDisposable
    {
        private readonly CombinationDatabase _db = new CombinationDatabase();
        private IRepository Repository => _db.Repository;

        public void Dispose() => _db.Dispose();

        private static ScanData Scan(params float[] values)
        {
            var scan = new ScanData(-2, 2, 1.5f, 1, true, 25, ResultUnit.Candela);
            scan.Set(values);
            scan.UpdateMinMax();
            return scan;
        }

        [Fact]
        public void Steepest_gradient_and_ISO_threshold_crossing()
        {
            var plain = Repository.create<CutoffType>(CutoffType._ClassID, false);
            // gradient value(p + 1) - value(p): largest (9) from 0 to 1
            Assert.Equal(9f, plain.Maximum(Scan(1, 1, 1, 10, 10), 1, out float xp, out float yp));
            Assert.Equal(1.5f, xp);
            Assert.Equal(0f, yp);

            var iso = Repository.create<CutoffTypeISO>(CutoffTypeISO._ClassID, false);
            // ISO: e1 - 0.15 e2 with e2 one degree back; it first crosses 500 cd half way from -1 to 0
            Assert.Equal(1f, iso.Maximum(Scan(0, 0, 1000, 1000, 1000), 1, out xp, out yp));
            Assert.Equal(-0.5f, yp, 4);
            Assert.Equal(0f, iso.Maximum(Scan(0, 0, 100, 100, 100), 1, out _, out _));
        }
    }
}

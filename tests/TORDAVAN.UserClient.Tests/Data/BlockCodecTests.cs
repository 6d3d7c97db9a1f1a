/*
 * Round-trips each BlockData subtype through Pack and Unpack, checking the MIME type written and
 * sample values read back. It then feeds Unpack a changed version byte, a changed type byte and
 * empty data to see which exception each case raises.
 */
using System;
using System.Linq;
using TORDAVAN.UserClient.Data.Blocks;
using Tools.Math.Ranges;
using VELNENEX.Core.Types;
using Xunit;
using static TORDAVAN.General.Result;

namespace TORDAVAN.UserClient.Tests.DataLayer
{
    /// <summary>
    /// The BLOB codec packs and unpacks every block type and refuses unknown types and versions.
    /// </summary>
    public class BlockCodecTests
    {
        /// <summary>
        /// Assert.IsType checks the exact type T and returns the cast value, so callers can index
        /// the result directly.
        /// </summary>
        private static T RoundTrip<T>(BlockData block, string mimeType) where T : BlockData
        {
            Blob.BlobData blob = block.Pack();
            Assert.Equal(mimeType, blob.MimeType);
            return Assert.IsType<T>(BlockData.Unpack(blob));
        }

        [Fact]
        public void Every_block_type_survives_pack_and_unpack()
        {
            // H runs -2..2 and V runs -1..1 in steps of 1, giving 5 columns and 3 rows.
            var grid = new GridData(-2, 2, 1, -1, 1, 1, false, 25, ResultUnit.Candela);
            for (int y = 0; y < grid.YCount; y++)
                for (int x = 0; x < grid.XCount; x++)
                    grid[y, x] = 10 * y + x;
            // UpdateMinMax recomputes the stored extremes after the direct cell writes and before
            // packing.
            grid.UpdateMinMax();
            var grid2 = RoundTrip<GridData>(grid, "opto/grid");
            Assert.Equal(grid.XCount, grid2.XCount);
            Assert.Equal(21f, grid2[2, 1]);
            Assert.Equal(25f, grid2.Distance);
            Assert.Equal(ResultUnit.Candela, grid2.Unit);

            var scan = new ScanData(-10, 10, 0, 5, false, 10, ResultUnit.Lux);
            scan.Set(new float[] { 1, 2, 3, 2, 1 });
            var scan2 = RoundTrip<ScanData>(scan, "opto/scan");
            // Reading every index up to Length compares all five values, not just one.
            Assert.Equal(new[] { 1f, 2f, 3f, 2f, 1f }, Enumerable.Range(0, scan2.Length).Select(i => scan2[i]));

            var burnin = new Burnin(0, 60, 0, 30, false, 25, ResultUnit.Candela);
            burnin.Set(new float[] { 5, 6, 7 });
            Assert.Equal(7f, RoundTrip<Burnin>(burnin, "opto/burnin")[2]);

            var multi = new MultiScan(-1, 1, 1, 0, 1, 1, 25, ResultUnit.Candela);
            multi[1, 2] = 4;
            Assert.Equal(4f, RoundTrip<MultiScan>(multi, "opto/multiscan")[1, 2]);

            var color = new ColorScanData(0, 2, 0, 1, false, 25, ResultUnit.Candela);
            color[1, 2] = 9;
            Assert.Equal(9f, RoundTrip<ColorScanData>(color, "opto/colorscan")[1, 2]);

            var floats = new FloatData(25, ResultUnit.Candela, 3);
            floats[1] = 1.5f;
            Assert.Equal(1.5f, RoundTrip<FloatData>(floats, "opto/floatarray")[1]);

            var doubles = new DoubleData();
            doubles.Set(new[] { 0.25, 0.5 });
            Assert.Equal(0.5, RoundTrip<DoubleData>(doubles, "opto/doublearray")[1]);

            // The range 0..2 in steps of 1 gives three X points, matching the three Y values.
            var function = new Function1D(new FloatRange(0, 2, 1), new float[] { 3, 4, 5 }, ResultUnit.Seconds, ResultUnit.Lux) { XLabel = "Time", YLabel = "Illuminance" };
            var function2 = RoundTrip<Function1D>(function, "ELVIFEN/function1d");
            Assert.Equal(new[] { 3f, 4f, 5f }, function2.Y);
            Assert.Equal(ResultUnit.Seconds, function2.XUnit);
        }

        [Fact]
        public void Unknown_version_and_unknown_type_are_refused()
        {
            var scan = new ScanData(0, 1, 0, 1, false, 10, ResultUnit.Lux);
            scan.Set(new float[] { 1, 2 });
            Blob.BlobData blob = scan.Pack();

            // Clone keeps the valid packed bytes intact, so each corruption starts from the same
            // data.
            byte[] futureVersion = (byte[])blob.Data.Clone();
            // Byte 1 carries the version. With 99 there, Unpack throws UnknownVersionException,
            // while TryUnpack returns null for the same bytes.
            futureVersion[1] = 99;
            Assert.Throws<UnknownVersionException>(() => BlockData.Unpack(new Blob.BlobData("opto/scan") { Data = futureVersion }));
            Assert.Null(BlockData.TryUnpack(new Blob.BlobData("opto/scan") { Data = futureVersion }));

            byte[] unknownType = (byte[])blob.Data.Clone();
            // Byte 0 carries the block type; 200 is not a known type and gives
            // InvalidDataException.
            unknownType[0] = 200;
            Assert.Throws<InvalidDataException>(() => BlockData.Unpack(new Blob.BlobData("opto/scan") { Data = unknownType }));
            // Empty data is too short to read any header at all.
            Assert.Throws<NotEnoughDataException>(() => BlockData.Unpack(new Blob.BlobData("opto/scan") { Data = new byte[0] }));
        }
    }
}

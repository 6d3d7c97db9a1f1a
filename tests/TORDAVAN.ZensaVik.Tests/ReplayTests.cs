using System;
using System.Globalization;
using System.IO;
using System.Linq;
using TORDAVAN.General;
using TORDAVAN.ZensaVik.DriverTest;
using Xunit;

namespace TORDAVAN.ZensaVik.Tests
{
    /// <summary>
    /// DriverTest/TestExactAngle replays a recorded G2 photometer stream (one message per
    /// line) through PhotometerUnit_G2 in scan mode, with the angle sensor lookup tables.
    /// </summary>
    public class ReplayTests
    {
        private static string Record(params string[] lines)
        {
            string path = Path.Combine(Path.GetTempPath(), "g2_" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>A G2 message: value as mantissa E exponent, flags, H, V, padding to 29+ bytes.</summary>
        private static string G2(float value, float h, float v) =>
            string.Format(CultureInfo.InvariantCulture, "{0:0.000}E1,0,{1:+000.00;-000.00},{2:+000.00;-000.00},0000", value / 10, h, v);

        [Fact]
        public void ReplayScansThroughTheLookupTables()
        {
            // forward horizontal line H 0 .. 5 at V 2, value 100 + 10 H
            string path = Record(Enumerable.Range(0, 11).Select(i => G2(100 + 5 * i, i * 0.5f, 2)).ToArray());
            // the table corrects every position by +0.5 degree
            double[] pos = Enumerable.Range(0, 36001).Select(i => i / 100.0 + 0.5).ToArray();
            double[] neg = Enumerable.Range(0, 36001).Select(i => -i / 100.0 + 0.5).ToArray();
            try
            {
                TestExactAngle test = new TestExactAngle(path, neg, pos, 25f);
                Assert.NotNull(test.ScanDevice);
                // the scan list H 1 .. 3 in steps of 0.5: recorded at H 0.5 .. 2.5, stored 0.5 further
                var list = test.ScanDevice._PrepareScanData(1f, 2f, 3f, 0.5f, 5, 0, 0, 0, 0, 0, false);
                Assert.Equal(new[] { 105f, 110f, 115f, 120f, 125f }, list.Select(e => (float)Math.Round(e, 2)).ToArray());
                ResultPoint at275 = (ResultPoint)test.ScanDevice._GetScanData(2.75f, 2f);
                Assert.Equal(122.5f, at275.E, 2);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void MissingFileLeavesNoScanDevice()
        {
            Assert.Null(new TestExactAngle(Path.Combine(Path.GetTempPath(), "missing_g2.txt"), new double[1], new double[1], 25f).ScanDevice);
            string path = Record(G2(100, 0, 0), "garbage line that is long enough to be read");
            try
            {
                // the second value is not valid: the scan is not run, nothing is stored
                TestExactAngle test = new TestExactAngle(path, new double[1], new double[1], 25f);
                Assert.Empty(test.ScanDevice._PrepareScanData(0f, 0f, 1f, 0.5f, 3, 0, 0, 0, 0, 0, false));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}

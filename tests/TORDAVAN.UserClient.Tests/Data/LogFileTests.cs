using System;
using System.IO;
using TORDAVAN.UserClient.Data.Blocks;
using Xunit;

namespace TORDAVAN.UserClient.Tests.DataLayer
{
    /// <summary>
    /// A scan read back from the goniometer log file (ScanData.ReadFromLogFile).
    /// </summary>
    public class LogFileTests : IDisposable
    {
        private readonly string _file = Path.Combine(Path.GetTempPath(), "gonio_" + Guid.NewGuid().ToString("N") + ".log");

        public void Dispose()
        {
            try { File.Delete(_file); } catch (IOException) { }
        }

        private static string Reading(float value, float h, float v)
        {
            return FormattableString.Invariant($"12:00:00 .R16|{value};0;{h};{v}<\n");
        }

        [Fact]
        public void Horizontal_scan_is_resampled_on_its_grid()
        {
            // scan 0..4 step 1 at V=5; the goniometer passes -2, -1 (outside), 0, 2 (a step skipped),
            // 3, 4, 5; the skipped step is interpolated between 10 and 20.
            string text = "12:00:00 - scan 0/5 > 1 >> hor4R\n"
                          + Reading(1, -2, 5) + Reading(7, -1, 5) + Reading(10, 0, 5) + Reading(20, 2, 5)
                          + Reading(25, 3, 5) + Reading(40, 4, 5) + Reading(3, 5, 5)
                          + "12:01:00 - scan 0/6 > 1 >> hor4R\n"
                          + Reading(30, -1, 6) + Reading(31, 0, 6) + Reading(32, 1, 6) + Reading(33, 2, 6)
                          + Reading(34, 3, 6) + Reading(35, 4, 6) + Reading(3, 5, 6);
            File.WriteAllText(_file, text);

            ScanData scan = ScanData.ReadFromLogFile(_file, 0);

            Assert.False(scan.IsVertical);
            Assert.Equal(0f, scan.From);
            Assert.Equal(4f, scan.To);
            Assert.Equal(5f, scan.At);
            Assert.Equal(new[] { 10f, 15f, 20f, 25f, 40f }, new[] { scan[0], scan[1], scan[2], scan[3], scan[4] });
            Assert.Equal(40f, scan.MaxValue);

            // the second scan, no third one in the file, and no file at all
            scan = ScanData.ReadFromLogFile(_file, 1);
            Assert.Equal(6f, scan.At);
            Assert.Equal(new[] { 31f, 32f, 33f, 34f, 35f }, new[] { scan[0], scan[1], scan[2], scan[3], scan[4] });
            Assert.Null(ScanData.ReadFromLogFile(_file, 2));
            Assert.Null(ScanData.ReadFromLogFile(_file + ".missing", 0));
        }

        [Fact]
        public void Vertical_scan_runs_backwards_from_its_start()
        {
            // ver scan at H=2 from V=3 down to V=1, the goniometer moving downwards
            string text = "12:00:00 - scan 2/3 > 1 >> ver1R\n"
                          + Reading(5, 2, 5) + Reading(6, 2, 4) + Reading(8, 2, 3) + Reading(9, 2, 2) + Reading(12, 2, 1);
            File.WriteAllText(_file, text);

            ScanData scan = ScanData.ReadFromLogFile(_file, 0);

            Assert.True(scan.IsVertical);
            Assert.Equal(2f, scan.At);
            Assert.Equal(3, scan.Length);
            Assert.Equal(new[] { 12f, 9f, 8f }, new[] { scan[0], scan[1], scan[2] });   // ascending V = 1, 2, 3
        }
    }
}

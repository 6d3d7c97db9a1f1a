/*
 * Each test sets up the fixture's laboratory through its colour, goniometer position, re-aim
 * circle or power. It then creates one command variant, executes it, and compares the results with
 * I(h, v) at known angles. Scan results are unpacked from the command's Data with
 * BlockData.TryUnpack and read by row and position index, and VMS display traffic is read from the
 * laboratory's Log.
 */
using System;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Data.Blocks;
using TORDAVAN.UserClient.Datatypes;
using VELNENEX.Core;
using Xunit;

namespace TORDAVAN.UserClient.Tests.CommandTests
{
    /// <summary>
    /// The variants: manual points, re-aim, VMS uniformity, HDR colour point,
    /// colour / HDR colour / L-R shift / time scans, on I(h, v) = 500 + 10 h - 5 v cd.
    /// </summary>
    public class PointAndScanVariantsTests : IDisposable
    {
        private readonly LabFixture _f = new LabFixture();

        public void Dispose() => _f.Dispose();

        /// <summary>
        /// A short alias for the fixture's distribution, so expected values read as I(h, v).
        /// </summary>
        private static float I(float h, float v) => LabFixture.Intensity(h, v);

        /// <summary> CIE illuminant A as the lamp's colour </summary>
        private void IlluminantA()
        {
            // The chromaticity x = 0.4476, y = 0.4074 is what the colour tests recover as
            // X/(X+Y+Z) and Y/(X+Y+Z); power is switched on here as well.
            _f.Lab.ColorX = 0.4476f;
            _f.Lab.ColorY = 0.4074f;
            _f.Lab.PowerOn = true;
        }

        [Fact]
        public void Manual_points_take_over_the_goniometer_position_once()
        {
            IlluminantA();
            // The goniometer is moved before the command runs; with ReadCurrentPosition set, the
            // point takes its H and V from it, and the test checks that the flag is cleared
            // afterwards.
            _f.Lab._GotoPosition(3f, -2f);
            var manual = _f.Create<ManualPoint>(ManualPoint._ClassID);
            manual.ReadCurrentPosition = true;

            Assert.Equal(CommandState.csDone, manual.Execute(_f.Lab));
            Assert.Equal(3f, manual.H, 3);
            Assert.Equal(-2f, manual.V, 3);
            Assert.Equal(I(3f, -2f), manual.maxValue, 2);   // 540
            Assert.False(manual.ReadCurrentPosition);

            _f.Lab._GotoPosition(-4f, 6f);
            var color = _f.Create<ManualColorPoint>(ManualColorPoint._ClassID);
            color.ReadCurrentPosition = true;

            Assert.Equal(CommandState.csDone, color.Execute(_f.Lab));
            Assert.Equal(-4f, color.H, 3);
            Assert.Equal(6f, color.V, 3);
            Assert.Equal(I(-4f, 6f), color.ResultY, 1);      // 430
            // The x share of the tristimulus result equals the laboratory's ColorX to three
            // decimals.
            Assert.Equal(0.4476f, color.ResultX / (color.ResultX + color.ResultY + color.ResultZ), 3);
        }

        [Fact]
        public void Reaim_keeps_the_circle_reading_nearest_the_target_of_the_limits()
        {
            // radius 1 from 0 deg in 90 deg steps: (1,0) 510, (0,1) 495, (-1,0) 490, (0,-1) 505
            _f.Lab.ReaimRadius = 1f; _f.Lab.ReaimStart = 0f; _f.Lab.ReaimStep = 90f; _f.Lab.ReaimCount = 4;
            _f.Lab.PowerOn = true;
            // Each call makes a fresh point with factors of 1 and the given limits, and checks
            // that re-aim ran while the centre reading I(0, 0) = 500 stays in maxValue.
            Point Reaimed(float lower, float upper)
            {
                var point = _f.Create<Point>(Point._ClassID);
                point.DoReaim = true;
                point.Factor = 1f; point.InterimFactor = 1f;
                point.lowerLimit = lower; point.upperLimit = upper;
                Assert.Equal(CommandState.csDone, point.Execute(_f.Lab));
                Assert.True(point.ReaimDone);
                Assert.Equal(I(0f, 0f), point.maxValue, 2);   // the centre reading stays the point's value
                return point;
            }

            // only a lower limit: the highest reading wins
            var high = Reaimed(1f, 0f);
            // 510 = I(1, 0) = 500 + 10, the largest of the four circle readings.
            Assert.Equal(510f, high.ReaimMaxValue, 2);
            Assert.Equal(1f, high.ReaimMaxH, 3);
            Assert.Equal(0f, high.ReaimMaxV, 3);
            // both limits: the reading nearest their middle (495 + 515) / 2 = 505
            var middle = Reaimed(495f, 515f);
            // 505 = I(0, -1) = 500 + 5, exactly the middle of the limits, at h = 0, v = -1.
            Assert.Equal(505f, middle.ReaimMaxValue, 2);
            Assert.Equal(0f, middle.ReaimMaxH, 3);
            Assert.Equal(-1f, middle.ReaimMaxV, 3);
        }

        [Fact]
        public void VMS_uniformity_measures_each_screen_image_and_the_total()
        {
            _f.Lab.PowerOn = true;
            var vms = _f.Create<VMSuniformity>(VMSuniformity._ClassID);
            vms.H = 2f; vms.V = 0f;
            // Three elements give three element images plus the total; WaitMsec 0 adds no pause
            // between them.
            vms.NoElements = 3; vms.WaitMsec = 0; vms.Brightness = 100;

            Assert.Equal(CommandState.csDone, vms.Execute(_f.Lab));

            Assert.Equal(3 * I(2f, 0f), vms.SumResult, 1);   // 1560
            Assert.Equal(I(2f, 0f), vms.TotalResult, 2);
            Assert.Equal(I(2f, 0f), vms.maxValue, 2);
            var sends = _f.Lab.Log.FindAll(l => l.StartsWith("Send "));
            // 1 brightness message + 3 element images + 1 total image = 5 Send entries.
            Assert.Equal(5, sends.Count);
            Assert.EndsWith("3B-01-3B-64", sends[0]);                        // brightness 100
            Assert.Contains("3B-01-3B-30-30-30-31-2E-62-6D-70", sends[1]);  // 0001.bmp
            Assert.Contains("3B-01-3B-30-30-30-33-2E-62-6D-70", sends[3]);  // 0003.bmp
            Assert.Contains("3B-01-3B-30-30-30-30-2E-62-6D-70", sends[4]);  // 0000.bmp: the total
            // The display is closed again after the last image.
            Assert.StartsWith("Close", _f.Lab.Log[_f.Lab.Log.Count - 1]);
        }

        [Fact]
        public void HDR_colour_point_ranges_up_until_no_channel_overdrives()
        {
            IlluminantA();
            var hdr = _f.Create<HDRColorPoint>(HDRColorPoint._ClassID);
            // I(1, 2) = 500 + 10 - 10 = 500 cd, the Y value the range comment uses.
            hdr.H = 1f; hdr.V = 2f;

            Assert.Equal(CommandState.csDone, hdr.Execute(_f.Lab));

            // X 549, Y 500, Z 178: ranges 0 (10) and 1 (100) overdrive, range 2 (1000) reads them unclipped
            Assert.Equal(I(1f, 2f), hdr.ResultY, 1);
            float sum = hdr.ResultX + hdr.ResultY + hdr.ResultZ;
            Assert.Equal(0.4476f, hdr.ResultX / sum, 3);
            Assert.Equal(0.4074f, hdr.ResultY / sum, 3);
            // The window is 2856 K ± 20, centred on the colour temperature of CIE illuminant A.
            Assert.InRange(hdr.ResultT, 2836f, 2876f);
        }

        [Fact]
        public void Colour_scans_store_tristimulus_values_along_the_line()
        {
            IlluminantA();
            _f.Lab.ColorHead = true;
            var scan = _f.Create<ColorScan>(ColorScan._ClassID);
            // -3 to 3 in steps of 1 gives 7 positions, all at v = 0.
            scan.From = -3f; scan.To = 3f; scan.At = 0f; scan.Step = 1f;
            scan.Direction = Direction.Horizontal;

            Assert.Equal(CommandState.csDone, scan.Execute(_f.Lab));

            // Intensity rises 10 cd per degree of h, so the maximum is I(3, 0) = 530 at the end of
            // the line.
            Assert.Equal(I(3f, 0f), scan.maxValue, 2);
            Assert.Equal(3f, scan.maxHPosition, 2);
            var data = BlockData.TryUnpack(scan.Data, null) as ColorScanData;
            Assert.NotNull(data);
            Assert.Equal(7, data.Length);
            // Rows are X, Y, Z and columns are positions: row 1 at index 0 is Y at h = -3, I(-3,
            // 0) = 470.
            Assert.Equal(I(-3f, 0f), data[1, 0], 1);
            Assert.Equal(0.4476f, data[0, 0] / (data[0, 0] + data[1, 0] + data[2, 0]), 3);

            // HDR: from range 0 (10) up to range 2 (1000), where nothing overdrives
            var hdr = _f.Create<HDRColorScan>(HDRColorScan._ClassID);
            // -2 to 2 in steps of 1 gives 5 positions at v = 1.
            hdr.From = -2f; hdr.To = 2f; hdr.At = 1f; hdr.Step = 1f;
            hdr.Direction = Direction.Horizontal;

            Assert.Equal(CommandState.csDone, hdr.Execute(_f.Lab));

            Assert.Equal(Range.rangeAuto, _f.Lab.Range);   // MeasureCommand.StopExecuting: back to auto
            // I(2, 1) = 500 + 20 - 5 = 515.
            Assert.Equal(I(2f, 1f), hdr.maxValue, 1);
            var hdrData = BlockData.TryUnpack(hdr.Data, null) as ColorScanData;
            Assert.NotNull(hdrData);
            Assert.Equal(5, hdrData.Length);
            Assert.Equal(I(-2f, 1f), hdrData[1, 0], 1);
            // Index 4 is the last position, h = 2, and its y share matches the laboratory's
            // ColorY.
            Assert.Equal(0.4074f, hdrData[1, 4] / (hdrData[0, 4] + hdrData[1, 4] + hdrData[2, 4]), 3);
        }

        [Fact]
        public void LR_shift_test_scans_both_ways_and_shows_the_applied_shift()
        {
            _f.Lab.PowerOn = true;
            var measurement = _f.Create<Measurement>(Measurement._ClassID);
            var test = _f.Create<TestScanLRShift>(TestScanLRShift._ClassID);
            test.Parent = measurement.ObjectID;
            test.From = -2f; test.To = 2f; test.At = 1f; test.Step = 1f;
            test.Direction = Direction.Horizontal;
            test.DoShift = true;
            // The shift of 0.25 is the value the laboratory reports afterwards as the last applied
            // scan shift.
            test.Shift = 0.25f;

            Assert.Equal(CommandState.csDone, test.Execute(_f.Lab));

            Assert.Equal(0.25f, _f.Lab.LastScanShiftParameter.LastScanShift, 3);
            Assert.Equal(0.25f, test.Shift, 3);
            Assert.Equal(0f, _f.Lab.ScanShiftHigh);   // reset after the run
            Assert.Equal(I(2f, 1f), test.maxValue, 2);
            Assert.Equal(2f, test.maxHPosition, 2);
            var lines = BlockData.TryUnpack(test.Data, null) as MultiScan;
            Assert.NotNull(lines);
            // Row 0 is the forward line and row 1 the backward one; both hold I(-2, 1) = 475 at
            // index 0.
            Assert.Equal(I(-2f, 1f), lines[0, 0], 2);
            Assert.Equal(I(-2f, 1f), lines[1, 0], 2);   // the backward scan, in position order
            Assert.InRange(test.Offset, -0.01f, 0.01f);   // a steady lamp: no lag between the directions
        }

        [Fact]
        public void Time_scan_samples_the_current_position_over_the_period()
        {
            _f.Lab.PowerOn = true;
            _f.Lab._GotoPosition(1f, -1f);
            var time = _f.Create<TimeScan>(TimeScan._ClassID);
            // A 1 s period sampled every 0.25 s gives samples at 0, 0.25, 0.5, 0.75 and 1 s, hence
            // a length of 5.
            time.StartTime = 0f; time.TimePeriod = 1f; time.SampleTime = 0.25f;

            Assert.Equal(CommandState.csDone, time.Execute(_f.Lab));

            var data = BlockData.TryUnpack(time.Data, null) as ScanData;
            Assert.NotNull(data);
            Assert.Equal(5, data.Length);
            Assert.Equal(I(1f, -1f), time.maxValue, 2);   // 515
            // The position stays fixed and the lamp is steady, so minimum and maximum are the same
            // reading.
            Assert.Equal(I(1f, -1f), time.minValue, 2);
        }
    }
}

/*
 * Tests the GOH worker, built from a temporary ini file, against the G2 peer with its photometer
 * at 16 and its control unit at 17. The peer's light field is 100 + 10·H + V, so each expected
 * reading follows from where the axes stand. Build writes the ini, constructs GOH on the shared
 * queues and initializes it, then sets distances, calibration and range in that order. The tests
 * go to positions, scan lines, areas and time, switch relays and lamp mux, and reach extra
 * instruments at configured addresses; a last test drives the axes interactively. GOH is closed in
 * finally, and Dispose stops the server and deletes the ini.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GPIBBus;
using Tools.General.IOAdapter;
using Tools.General;
using TORDAVAN.General;
using TORDAVAN.ZensaVik.Tests.Peers;
using Xunit;
using static TORDAVAN.General.Result;

namespace TORDAVAN.ZensaVik.Tests
{
    /// <summary>
    /// The goniometer worker of GOH, built from its configuration, with
    /// ControlUnit_G2 and PhotometerUnit_G2 on the G2 goniometer peer behind the GPIB server.
    /// </summary>
    public class GoniometerTests : IDisposable
    {
        private readonly G2Goniometer m_Gonio = new G2Goniometer();
        private readonly Bus m_Bus = new Bus();
        private readonly Queue m_In = new Queue(), m_Out = new Queue();
        private readonly Server m_Server;
        /// <summary>
        /// A new file name for each test instance keeps runs from reading each other's ini.
        /// </summary>
        private readonly string m_Ini = Path.Combine(Path.GetTempPath(), "goh_" + Guid.NewGuid().ToString("N") + ".ini");

        public GoniometerTests()
        {
            m_Bus.Attach(16, m_Gonio.Photometer);
            m_Bus.Attach(17, m_Gonio.ControlUnit);
            m_Server = new Server(m_Bus, m_Out, m_In);
            // At H 4, V 2 the light is 100 + 40 + 2 = 142; readings and scan values are checked
            // against this formula.
            m_Gonio.Light = (h, v) => 100 + 10 * h + v;
        }

        public void Dispose()
        {
            m_Server.Dispose();
            // File.Delete does not throw when a test never wrote the file.
            File.Delete(m_Ini);
        }

        /// <summary>
        /// The default ini matches the peer's attachments at 16 and 17; other tests pass their own
        /// text to add sections.
        /// </summary>
        private GOH Build(string ini = "[photometer]\naddress=16\n[controlunit]\naddress=17\n")
        {
            File.WriteAllText(m_Ini, ini);
            GOH goh = new GOH(m_In, m_Out, new Configuration(m_Ini), 10);
            Assert.True(goh._Initialize());
            goh._SetDeviceDistances(25f, 25f, 25f);
            goh._SetPhotometerCali(1, ResultUnit.Lux, 0, 16.383f, -2, 5, 0, 0);
            goh._SetPhotometerRange(2);         // exponent 2: range byte 5 - 2
            return goh;
        }

        [Fact]
        public void GoToScanAndMoveThroughTheWorker()
        {
            GOH goh = Build();
            try
            {
                // The first byte the photometer received is skipped; the next two must come from
                // Build's calibration and range calls.
                Assert.Equal(new byte[] { 16, 3 }, m_Gonio.PhotometerCommands.Skip(1).Take(2));   // head 1 in lx, range 3
                Assert.Equal(1, goh._GoTo(4f, 2f));
                Assert.InRange(m_Gonio.H, 3.9, 4.1);
                Assert.InRange(m_Gonio.V, 1.9, 2.1);
                ResultPoint at = (ResultPoint)goh._ReadXYM();
                // E is checked against the formula at the X and Y read back, not at the requested
                // 4 and 2, to zero decimal places.
                Assert.Equal(100 + 10 * at.X + at.Y, at.E, 0);

                // line scan H 0 .. 6 at V 2 in steps of 1: the values of the light on the line
                Assert.Equal(1, goh._Scan(0f, 2f, 6f, 1f, false, 5, null));
                List<float> e = (List<float>)((ResultData)goh._GetElist()).Data;
                // H 0 through 6 inclusive in steps of 1 gives seven points.
                Assert.Equal(7, e.Count);
                // Point i lies at H = i, V = 2, so its light is 100 + 10·i + 2, allowed 3 either
                // way.
                for (int i = 0; i < 7; i++)
                    Assert.InRange(e[i], 100 + 10 * i + 2 - 3, 100 + 10 * i + 2 + 3);

                Assert.Equal(1, goh._StartMoving(false, 3));
                // The 200 ms pause lets the peer report motion before _StopMoving must halt it.
                Thread.Sleep(200);
                Assert.True(m_Gonio.Moving);
                Assert.Equal(1, goh._StopMoving());
                Assert.False(m_Gonio.Moving);
            }
            finally
            {
                goh._Close();
            }
        }
        /// <summary>Without hdiff/vdiff settings the default step distances hold under a comma culture.</summary>
        [Fact]
        public void DefaultStepDistancesUnderACommaCulture()
        {
            System.Globalization.CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE the comma is the decimal separator; the culture is switched only around
            // Build, where the ini is read, and restored in finally.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            GOH goh;
            try { goh = Build(); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
            try
            {
                float[] defaults = { 0.04f, 0.08f, 0.15f, 0.3f, 0.6f, 1.2f };
                // Skip(1) drops the first Diff entry; the rest must equal the six defaults in
                // order, on both axes.
                Assert.Equal(defaults, goh.ControlUnit.m_XAxis.GD.Diff.Skip(1));
                Assert.Equal(defaults, goh.ControlUnit.m_YAxis.GD.Diff.Skip(1));
            }
            finally
            {
                goh._Close();
            }
        }
        [Fact]
        public void AreaScanRunsItsLinesSerpentineAndTimeScanRelaysMux()
        {
            GOH goh = Build();
            try
            {
                var lines = new List<Tuple<bool, float, float, List<float>>>();
                // The handler runs once for each finished line, with last true only on the final
                // one, and copies the E list so each line keeps its own values.
                goh.ProcessResultAreaScan += last =>
                {
                    goh.GetScanBounds(out float xlow, out float ylow, out float xupp, out float yupp, out float xstep, out float ystep, out bool time);
                    lines.Add(Tuple.Create(last, ylow, xstep, new List<float>((List<float>)((ResultData)goh._GetElist()).Data)));
                };
                goh._Area(0f, 0f, 4f, 2f, 1f, 1f, 5, null);
                // Up to 60000 ms are allowed for the area scan to finish before the lines are
                // checked.
                Assert.True(goh._WaitDone(60000));
                Assert.Equal(new[] { false, false, true }, lines.Select(l => l.Item1));
                // V 0..2 in steps of 1 gives three lines, at ylow 0, 1 and 2.
                Assert.Equal(new[] { 0f, 1f, 2f }, lines.Select(l => l.Item2));
                // the middle line runs back from H 4 to 0
                Assert.Equal(new[] { 1f, -1f, 1f }, lines.Select(l => Math.Sign(l.Item3) * 1f));
                // The middle line at V 1 starts at H 4, 100 + 40 + 1 = 141, and ends at H 0, 101.
                Assert.InRange(lines[1].Item4.First(), 100 + 40 + 1 - 3, 100 + 40 + 1 + 3);
                Assert.InRange(lines[1].Item4.Last(), 100 + 1 - 3, 100 + 1 + 3);
                // The third line runs forward again and ends at H 4, V 2: 142.
                Assert.InRange(lines[2].Item4.Last(), 100 + 40 + 2 - 3, 100 + 40 + 2 + 3);

                // time scan: 2 periods of 0.3 s sampled every 0.1 s where the axes stand
                double here = m_Gonio.Light(m_Gonio.H, m_Gonio.V);
                // The axes do not move during the time scan, so each sample must lie within 1 of
                // the light where they stand.
                Assert.Equal(1, goh._TimeScan(0f, 0.3f, 2, 0.1f, null));
                List<float> t = (List<float>)((ResultData)goh._GetElist()).Data;
                Assert.NotEmpty(t);
                Assert.All(t, e => Assert.InRange(e, here - 1, here + 1));

                goh._SetRelay(1, true);
                goh._SetRelay(3, true);
                // Relays 1 and 3 set bits 1 and 3: 2 + 8 = 0x0A.
                Assert.Equal(0x0A, m_Gonio.Relays);
                goh._SetLampMux(new[] { true, false, false, false, false, true, false, false }, Enumerable.Repeat(true, 8).ToArray());
                Assert.Equal(0x51, m_Gonio.Mux1);
                Assert.Equal(0x62, m_Gonio.Mux2);
            }
            finally
            {
                goh._Close();
            }
        }
        /// <summary>A control unit that does not answer at startup leaves GOH without position and scan bounds.</summary>
        [Fact]
        public void GohWithoutControlUnitHasNoPositionOrScanBounds()
        {
            // No device is attached at 25, so the control unit never answers.
            File.WriteAllText(m_Ini, "[photometer]\naddress=16\n[controlunit]\naddress=25\n");
            GOH goh = new GOH(m_In, m_Out, new Configuration(m_Ini), 10);
            // Without _Initialize and without an answering unit, position reads return null and
            // both scan-bound getters return false.
            Assert.Null(goh._GetXYM());
            Assert.False(goh.GetScanBounds(out float xlow, out float ylow, out float xupp, out float yupp, out float xstep, out float ystep, out bool time));
            Assert.Null(goh._ReadXYM());
            Assert.False(goh._GetScanBounds(out xlow, out ylow, out xupp, out yupp, out xstep, out ystep, out time));
        }
        /// <summary>FUG supply into 10 ohm: U and I set points, output on/off (F), readings N0/N1.</summary>
        private static TextDevice Fug(double[] state)
        {
            // The state array holds the voltage set point, the current limit and the output flag.
            // Into 10 ohm the output is min(set point, limit × 10), or 0 when off, computed before
            // the command is applied, so a reading reflects earlier commands only.
            return new TextDevice(c =>
            {
                double u = state[2] > 0 ? Math.Min(state[0], state[1] * 10) : 0;
                // Set points are parsed in the invariant culture, so values must arrive with a dot
                // decimal.
                if (c.StartsWith("U ")) state[0] = double.Parse(c.Substring(2), System.Globalization.CultureInfo.InvariantCulture);
                else if (c.StartsWith("I ")) state[1] = double.Parse(c.Substring(2), System.Globalization.CultureInfo.InvariantCulture);
                else if (c == "F1" || c == "F0") state[2] = c == "F1" ? 1 : 0;
                else if (c == "N0") return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.000}\r\n", u);
                else if (c == "N1") return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.000}\r\n", u / 10);
                // Setting commands return null, so they get no answer text.
                return null;
            });
        }

        [Fact]
        public void GohColourRetroAndPowerSuppliesAtTheConfiguredAddresses()
        {
            // the colour meter reports its range (field 4) and X, Y, Z (fields 8 to 10, exponent sign and two digits)
            int range = 0;
            TextDevice c1210 = new TextDevice(c => { if (c.StartsWith("R")) range = int.Parse(c.Substring(1)); return null; },
                () => "0,0,0,0," + range + ",0,0,0,1.234E+02,2.345E+02,0.456E+02\r\n");
            // This device always reads +12.50E+01, that is 125.
            TextDevice r1000 = new TextDevice(c => null, () => "+12.50E+01\n");
            double[] fug1 = new double[3], fug2 = new double[3];
            m_Bus.Attach(22, c1210);
            m_Bus.Attach(19, r1000);
            m_Bus.Attach(8, Fug(fug1));
            m_Bus.Attach(7, Fug(fug2));
            // The ini adds the colour meter, the retro meter and the second supply; no section
            // names address 8.
            GOH goh = Build("[photometer]\naddress=16\n[controlunit]\naddress=17\n[colorslow]\naddress=22\n[retro1000]\naddress=19\n[power_2]\naddress=7\n");
            try
            {
                ResultColor color = (ResultColor)goh._GetColorSlow();
                Assert.Equal(123.4f, color.XC, 1);
                // E is compared to the middle of the three values, 234.5.
                Assert.Equal(234.5f, color.E, 1);
                Assert.Equal(45.6f, color.ZC, 1);

                Assert.Equal(125f, ((ResultValue)goh._GetRetro()).E, 1);

                goh._WriteU(2, 12f);
                goh._WriteI(2, 2f);
                // With the output off the reading is 0, though 12 V and 2 A are set.
                Assert.Equal(0f, goh._ReadU(2));
                goh._SwitchON(2, true);
                Assert.Equal(12f, goh._ReadU(2), 3);
                // With the output on, min(12, 2 × 10) = 12 V, and 12 / 10 = 1.2 A.
                Assert.Equal(1.2f, goh._ReadI(2), 3);
                goh._WriteI(2, 0.5f);                            // current limited: 5 V
                Assert.Equal(5f, goh._ReadU(2), 3);
                Assert.Equal(0f, goh._ReadU(3));                  // no third supply
                Assert.Equal(0f, goh._ReadU(1));                  // supply 1 at 8 is off
            }
            finally
            {
                goh._Close();
            }
        }
        [Fact]
        public void InteractiveAxisControl()
        {
            // Each adapter gets its own QIOController over the shared queues.
            GPIBAdapter Open(short pad) { GPIBAdapter a = new GPIBAdapter(new QIOController(m_In, m_Out), pad, 0, 13, 1); Assert.True(a._Open()); return a; }
            PhotometerUnit_G2 photometer = new PhotometerUnit_G2(Open(16));
            float[] diff = { 0.04f, 0.08f, 0.15f, 0.3f, 0.6f, 1.2f };
            // Both axes use the same step table; H is limited to -190..190 and V to -100..100.
            GOHinteractive goh = new GOHinteractive(10) { ControlUnit = new ControlUnit_G2(Open(17), photometer, diff, -190, 190, diff, -100, 100) };
            double h0 = m_Gonio.H, v0 = m_Gonio.V;
            goh.H_SetSpeed(1, 3);                    // 4 degrees per second on the peer
            goh.V_SetSpeed(-1, 2);
            Thread.Sleep(300);
            goh.H_StartStop(false);
            goh.V_StartStop(false);
            Assert.False(m_Gonio.Moving);
            // About 300 ms at 4 degrees per second moves H roughly 1.2 degrees; the bounds allow
            // for timing.
            Assert.InRange(m_Gonio.H - h0, 0.5, 2);
            Assert.InRange(m_Gonio.V - v0, -1, -0.2);
            goh.SetStep(true, 2);                    // photometer trigger: Y axis, 3 minutes
            // The last photometer byte is expected as 36 plus the step index given to SetStep.
            Assert.Equal(36 + 2, m_Gonio.PhotometerCommands.Last());
            goh.SetManual(true);
            Assert.True(goh.ControlUnit.Manual);
        }
    }
}

/*
 * Exercises the device drivers over a simulated GPIB bus, where GpibSim maps addresses to
 * SimGpibDevice instances, and over a local TCP peer. GonioSim models the goniometer's two
 * devices. Bytes written to Control set each axis's direction, speed and running flag, and every
 * trigger of Unit advances the running axes one step and answers with both angles.
 * Goniometer.MoveTo therefore reaches its target only through repeated readings. The tests check
 * recorded bus events, status and relay bytes, parsing of several units' readings, timeouts, and
 * errors for absent or mismatched devices.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ZALDEDEX.IO.ELVIFEN;
using Xunit;

namespace ZALDEDEX.IO.Tests
{
    /// <summary>
    /// Goniometer hardware on the simulated bus: the control unit (speed, start/stop and relay
    /// bytes, status byte on trigger) and the goniometer unit (angles on trigger). Each reading
    /// moves a running axis by the step of its speed.
    /// </summary>
    class GonioSim
    {
        /// <summary>
        /// Pos[a] is the current angle of axis a; tests read it to see where MoveTo stopped.
        /// </summary>
        public readonly double[] Pos = { 0, 0 };
        readonly int[] dir = { 0, 0 }, speed = { 0, 0 };
        readonly bool[] running = { false, false };
        public byte Status = 0x01;        // Auto, power units on, no end switch
        public readonly List<byte> ControlBytes = new List<byte>();
        /// <summary>
        /// Indexed by speed 0 to 7. Speed 0 does not move, and speed 3 moves 0.3 per reading.
        /// </summary>
        static readonly double[] Step = { 0, 0.01, 0.05, 0.3, 0.5, 1.0, 2.0, 2.5 };
        public readonly SimGpibDevice Control, Unit;

        class Dev : SimGpibDevice
        {
            public Action<byte[]> Write;
            public Action Trigger;
            public override void OnWrite(byte[] data) => Write(data);
            public override void OnTrigger() => Trigger();
        }

        public GonioSim()
        {
            // Each trigger answers with the current Status, so a test can change Status between
            // moves.
            Control = new Dev
            {
                Write = data => { foreach (var b in data) Apply(b); },
                Trigger = () => Control.Out.Enqueue(new[] { Status })
            };
            Unit = new Dev
            {
                Write = data => { },
                Trigger = () =>
                {
                    System.Threading.Thread.Sleep(3);       // a reading takes its time
                    // Positions change only on a trigger, so a move advances once per poll of the
                    // driver.
                    for (int a = 0; a < 2; a++)
                        if (running[a]) Pos[a] += dir[a] * Step[speed[a]];
                    Unit.Answer($"  +12.345E+01,V,{Fmt(Pos[0])},{Fmt(Pos[1])}\n");
                }
            };
        }

        /// <summary>
        /// Rounds to two decimals and writes the sign plus a three-digit integer part: 10 gives
        /// "+010.00" and -5 gives "-005.00".
        /// </summary>
        static string Fmt(double v) => (v < 0 ? "-" : "+") + Math.Abs(Math.Round(v, 2)).ToString("000.00", CultureInfo.InvariantCulture);

        void Apply(byte b)
        {
            // Every byte is logged before it is decoded, including relay and unknown bytes, so
            // tests can assert the exact sequence.
            ControlBytes.Add(b);
            switch (b)
            {
                // 3 and 35 start axes 0 and 1; 0 and 32 stop them.
                case 3: running[0] = true; return;
                case 35: running[1] = true; return;
                case 0: running[0] = false; return;
                case 32: running[1] = false; return;
            }
            // Bytes 16 to 31 set speed for axis 0 and 48 to 63 for axis 1; any other byte changes
            // nothing.
            int axis = b >= 48 && b <= 63 ? 1 : b >= 16 && b <= 31 ? 0 : -1;
            if (axis < 0) return;                      // relay bytes 0x40..0x4F
            int zeroNeg = axis == 0 ? 23 : 55;
            // For axis 0, 20 gives direction -1 at speed 23 − 20 = 3, and 28 gives direction +1 at
            // speed 23 + 8 − 28 = 3. Both 23 and 31 give speed 0.
            if (b <= zeroNeg) { dir[axis] = -1; speed[axis] = zeroNeg - b; }
            else { dir[axis] = 1; speed[axis] = zeroNeg + 8 - b; }
        }
    }

    public class GpibDriverTests
    {
        /// <summary>
        /// Builds a Unit1600 of UnitType.Luminaire so it can be connected like the other units.
        /// </summary>
        class LuminaireUnit : Unit1600 { public LuminaireUnit() : base(UnitType.Luminaire) { } }

        [Fact]
        public void GenericDeviceTriggersAndReadsOnTheBus()
        {
            var d = new SimGpibDevice();
            using (new GpibSim(new Dictionary<int, SimGpibDevice> { { 9, d } }))
            {
                var dev = new GenericDevice();
                dev.Connect("GPIB0:///9");
                d.Answer("1.5\n");
                Assert.Equal("1.5\n", dev.GetData().Data);
                dev.Clear();
                dev.Local();
                dev.Remote();
                // One event per call, in call order: GetData's trigger, Clear, Local and Remote.
                Assert.Equal(new[] { "T", "C", "L", "E" }, d.Events);
                Assert.Throws<TimeoutException>(() => dev.GetData());   // triggered, nothing to read
                dev.Disconnect();

                var absent = new GenericDevice();
                absent.Connect("GPIB0:///11");
                Assert.Throws<ZALDEDEX.IOException>(() => absent.GetData());  // no listener at 11
            }
        }

        [Fact]
        public void ControlUnitStatusAndRelays()
        {
            // 0x11 is the default 0x01 plus bit 0x10, which the assertions below decode as the
            // horizontal end switch.
            var sim = new GonioSim { Status = 0x11 };
            using (new GpibSim(new Dictionary<int, SimGpibDevice> { { 5, sim.Control } }))
            {
                var cu = new ControlUnit();
                cu.Connect("GPIB0:///5");
                var st = cu.GetData();
                Assert.True(st.AutoSwitch);
                Assert.True(st.EndSwitchH);
                Assert.True(st.PowerunitXon && st.PowerunitYon);
                Assert.Equal("Auto EndswH PowerunitXon PowerunitYon", st.ToString());
                cu.RelaySet(0, true);
                cu.RelaySet(2, true);
                cu.RelaySet(0, false);
                // Each relay byte is 0x40 OR the whole relay mask. Setting relay 0 gives 0x41,
                // adding relay 2 gives 0x45, and clearing relay 0 gives 0x44, leaving mask 4.
                Assert.Equal(4u, cu.RelayStatus);
                Assert.Equal(new byte[] { 0x41, 0x45, 0x44 }, sim.ControlBytes);
                // Index 4 is rejected by the driver.
                Assert.Throws<ArgumentOutOfRangeException>(() => cu.RelaySet(4, true));
            }
        }

        [Fact]
        public void GoniometerMovesBothAxesToTarget()
        {
            var sim = new GonioSim();
            using (new GpibSim(new Dictionary<int, SimGpibDevice> { { 4, sim.Unit }, { 5, sim.Control } }))
            {
                var gonio = new Goniometer(Goniometer.GoniType.GOH1300);
                // The angle unit is at address 4 and the control unit at address 5.
                gonio.Connect("GPIB0:///4", "GPIB0:///5");
                Assert.Equal(ConnectionState.Connected, gonio.ConnectionState);
                // True is returned once readings show both targets; the simulator moves only on
                // those readings.
                Assert.True(gonio.MoveTo(10f, -5f));
                Assert.Equal(10.0, sim.Pos[0], 2);
                Assert.Equal(-5.0, sim.Pos[1], 2);
                Assert.Contains((byte)3, sim.ControlBytes);      // motors started
                Assert.Contains((byte)35, sim.ControlBytes);
                var g = (GoniometerUnit.Data)gonio.GUnit.LastDataGeneric;
                Assert.Equal((10f, -5f), (g.Angle1, g.Angle2));
                Assert.Throws<ArgumentOutOfRangeException>(() => gonio.MoveTo(200f, 0f));   // beyond the end switch

                sim.Status = 0x21;                               // vertical end switch hit
                sim.ControlBytes.Clear();
                // The driver then sends 31 and 63. Apply decodes these as 23 + 8 − 31 = 0 and 55 +
                // 8 − 63 = 0, which is speed 0 on each axis.
                Assert.Throws<Goniometer.InvalidStatusException>(() => gonio.MoveTo(20f, 5f));
                Assert.Equal(new byte[] { 31, 63 }, sim.ControlBytes.Skip(sim.ControlBytes.Count - 2));  // both axes speed 0
                gonio.Disconnect();
                Assert.Equal(ConnectionState.Disconnected, gonio.ConnectionState);
            }
        }

        [Fact]
        public void GoniometerWithA0To360EncoderMovesOnFrom190To250()
        {
            var sim = new GonioSim();
            using (new GpibSim(new Dictionary<int, SimGpibDevice> { { 4, sim.Unit }, { 5, sim.Control } }))
            {
                var gonio = new Goniometer(Goniometer.GoniType.GOFI2000);
                gonio.Connect("GPIB0:///4", "GPIB0:///5");
                // The two moves run on a task with a 20 s wait, so a move that never ends fails
                // the test instead of blocking it.
                var move = System.Threading.Tasks.Task.Run(() => gonio.MoveTo(190f, 0f) && gonio.MoveTo(250f, 0f));
                Assert.True(move.Wait(20000));
                Assert.True(move.Result);
                Assert.Equal(250.0, sim.Pos[0], 2);
                gonio.Disconnect();
            }
        }

        [Fact]
        public void MeasuringUnitsParseTheirReadings()
        {
            var i1000 = new SimGpibDevice();
            var radio = new SimGpibDevice();
            var lum = new SimGpibDevice();
            using (new GpibSim(new Dictionary<int, SimGpibDevice> { { 6, i1000 }, { 7, radio }, { 8, lum } }))
            {
                i1000.Answer("A+12.3456E-3A??,B+01.2345E-3A?\n");     // read by the connect check
                var sd = new I1000SD();
                sd.Connect("GPIB0:///6");
                i1000.Answer("A-01.5000E-3A??,B+02.0000E-6A?\n");
                var r = sd.GetData();
                // "-01.5000E-3" parses to -1.5e-3. Data is the same instance as ChannelA.
                Assert.Equal(-1.5e-3, r.ChannelA.Value, 9);
                Assert.Equal(2.0e-6, r.ChannelB.Value, 12);
                Assert.Same(r.ChannelA, r.Data);
                System.Threading.Thread.Sleep(1010);                    // longer than the 240 ms read delay
                i1000.Answer("A-01.5000E-3A??,B+02.0000E-6A?\n");
                // Only the second GetData is timed, and more than the read delay has already
                // passed since the previous reading.
                var watch = System.Diagnostics.Stopwatch.StartNew();
                sd.GetData();
                Assert.InRange(watch.ElapsedMilliseconds, 0, 150);     // no further wait

                // Queued before Connect, which stores this reading as LastDataGeneric.
                radio.Answer("+1.2345E-06A ?\n");
                var ru = new RadiometerUnit();
                ru.Connect("GPIB0:///7");
                var u = (Unit1600.Data)ru.LastDataGeneric;
                Assert.IsType<Quantities.ElectricCurrent>(u.Data);
                Assert.Equal(1.2345e-6, u.Data.Value, 10);
                Assert.Equal((Calibration.I, TimeConstancy.fast), (u.Calibration, u.TimeConstancy));
                radio.Answer("+2.0000E-06A 3\n");
                var u2 = ru.GetData();
                Assert.Equal((Calibration.III, TimeConstancy.slow), (u2.Calibration, u2.TimeConstancy));
                radio.Answer("+2.0000E+01lx?\n");                      // a luminaire unit's answer
                // A reading in lx does not parse as a radiometer's current.
                Assert.Throws<DataFormatException>(() => ru.GetData());
                lum.Answer("+1.2345E+02cd?\n");
                var lu = new LuminaireUnit();
                lu.Connect("GPIB0:///8");
                Assert.IsType<Quantities.LuminousIntensity>(((Unit1600.Data)lu.LastDataGeneric).Data);
                // No answer is queued at address 6, so the read times out.
                Assert.Throws<TimeoutException>(() => sd.GetData());
            }
        }

        /// <summary>
        /// Shared by both C1210 tests. It parses to X 123, Y 456, Z 78.9, x 0.4567, y 0.321 and
        /// Range 3.
        /// </summary>
        const string C1210Reading = "01,0,02,1,3,0,00,05,  1.23E+02,  4.56E+02,  7.89E+01,0.4567,0.3210,\n";

        [Fact]
        public void C1210OnGpib()
        {
            var c = new SimGpibDevice();
            using (new GpibSim(new Dictionary<int, SimGpibDevice> { { 8, c } }))
            {
                // Queued for Connect, which splits it into Model and Version; the newline stays in
                // Version.
                c.Answer("C1210 V1.23\n");
                var dev = new C1210();
                dev.Connect("GPIB0:///8");
                Assert.Equal(("C1210", "V1.23\n"), (dev.Model, dev.Version));
                c.Answer(C1210Reading);
                var r = dev.GetData();
                Assert.Equal((123f, 456f, 78.9f, 0.4567f, 0.321f, 3), (r.X, r.Y, r.Z, r.x, r.y, r.Range));
                // Connect writes "W:VL\n", then GetData triggers once.
                Assert.Equal(new[] { "W:VL\n", "T" }, c.Events);
            }
        }

        [Fact]
        public void C1210OnTcp()
        {
            // The peer answers "*IDN?" with an identity and "*TRG" with the reading; any other
            // line gets no reply. Log() returns the lines received, in order.
            using (var peer = Peer.Lines("\n", l => l == "*IDN?" ? "ELVIFEN,IB1ETH_C1210,V2\n" : l == "*TRG" ? C1210Reading : null))
            {
                var dev = new C1210();
                dev.Connect($"TCP://127.0.0.1:{peer.Port}?ReadTimeout=2000");
                Assert.Equal("C1210_ETH", dev.Model);
                // Connect sends one *TRG and takes Range from that reading.
                Assert.Equal(3, dev.Range);                     // first reading taken for it
                // -1 is sent as "RA" and 5 as "R5". 7 throws before anything is sent, since the
                // log has no entry for it.
                dev.Range = -1;
                dev.Range = 5;
                Assert.Throws<ArgumentOutOfRangeException>(() => dev.Range = 7);
                Assert.Equal(456f, dev.GetData().Y);
                Assert.Equal(new[] { "*IDN?", "*TRG", "RA", "R5", "*TRG" }, peer.Log());
            }
            using (var other = Peer.Lines("\n", l => "SOMETHING ELSE\n"))
            {
                // An identity reply that is not recognised makes Connect throw.
                Assert.Throws<ZALDEDEX.IOException>(() => new C1210().Connect($"TCP://127.0.0.1:{other.Port}?ReadTimeout=2000"));
            }
        }
    }
}

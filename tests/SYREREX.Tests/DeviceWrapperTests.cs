using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Xunit;

using ZALDEDEX.IO.Tests;

namespace SYREREX.Tests
{
    /// <summary>
    /// Goniometer hardware on the simulated GPIB bus (as in the 005 tests): the control unit takes
    /// speed and start/stop bytes and answers its status byte on trigger, the goniometer unit
    /// answers both angles on trigger; each reading moves a running axis by its speed's step.
    /// </summary>
    class GonioSim
    {
        /// <summary>
        /// Current angle of each axis, read back by the test after MoveTo.
        /// </summary>
        public readonly double[] Pos = { 0, 0 };
        /// <summary>
        /// Per-axis direction (−1, 0 or +1) and an index into Step, both set by speed bytes.
        /// </summary>
        readonly int[] dir = { 0, 0 }, speed = { 0, 0 };
        readonly bool[] running = { false, false };
        /// <summary>
        /// Angle added per reading at each speed index; index 0 moves nothing.
        /// </summary>
        static readonly double[] Step = { 0, 0.01, 0.05, 0.3, 0.5, 1.0, 2.0, 2.5 };
        public readonly SimGpibDevice Control, Unit;

        /// <summary>
        /// Routes the bus callbacks to lambdas, so one class serves both simulated units.
        /// </summary>
        class Dev : SimGpibDevice
        {
            public Action<byte[]> Write;
            public Action Trigger;
            public override void OnWrite(byte[] data) => Write(data);
            public override void OnTrigger() => Trigger();
        }

        public GonioSim()
        {
            // Control applies written bytes one by one in order, and on trigger queues a single
            // status byte; the lambda captures Control, which is assigned before any trigger can
            // fire.
            Control = new Dev { Write = data => { foreach (var b in data) Apply(b); }, Trigger = () => Control.Out.Enqueue(new byte[] { 0x01 }) };
            Unit = new Dev
            {
                Write = data => { },
                Trigger = () =>
                {
                    // Positions advance only when the unit is triggered, so a MoveTo that polls
                    // the unit moves the simulation one step per reading.
                    for (int a = 0; a < 2; a++)
                        if (running[a]) Pos[a] += dir[a] * Step[speed[a]];
                    // The answer holds a fixed value and flag, then both angles formatted by Fmt,
                    // and ends in a newline.
                    Unit.Answer($"  +12.345E+01,V,{Fmt(Pos[0])},{Fmt(Pos[1])}\n");
                }
            };
        }

        /// <summary>
        /// Sign first, then the magnitude rounded to two decimals with at least three integer
        /// digits: 10 becomes "+010.00" and −5 becomes "−005.00".
        /// </summary>
        static string Fmt(double v) => (v < 0 ? "-" : "+") + Math.Abs(Math.Round(v, 2)).ToString("000.00", System.Globalization.CultureInfo.InvariantCulture);

        void Apply(byte b)
        {
            // Bytes 3 and 35 start axis 0 and axis 1; bytes 0 and 32 stop them.
            switch (b)
            {
                case 3: running[0] = true; return;
                case 35: running[1] = true; return;
                case 0: running[0] = false; return;
                case 32: running[1] = false; return;
            }
            // Bytes 16..31 set the speed of axis 0 and bytes 48..63 that of axis 1; any other byte
            // is ignored.
            int axis = b >= 48 && b <= 63 ? 1 : b >= 16 && b <= 31 ? 0 : -1;
            if (axis < 0) return;
            int zeroNeg = axis == 0 ? 23 : 55;
            // E.g. b = 20 on axis 0 gives dir −1 and speed 23 − 20 = 3, so 0.3 per reading; b = 28
            // gives dir +1 and speed 23 + 8 − 28 = 3.
            if (b <= zeroNeg) { dir[axis] = -1; speed[axis] = zeroNeg - b; }
            else { dir[axis] = 1; speed[axis] = zeroNeg + 8 - b; }
        }
    }

    /// <summary>
    /// The device wrappers on 005's drivers, each against a peer on 127.0.0.1 that speaks the
    /// driver's protocol. One class, so the GPIB simulations (one bus per process) run one by one.
    /// </summary>
    public class DeviceWrapperTests
    {
        [Fact]
        public void DeviceConnectsDisconnectsAndMapsErrors()
        {
            // The peer answers no line, which is enough for connect and disconnect.
            using (var peer = Peer.Lines("\n", l => null))
            {
                ZALDEDEX.IO.IDevice generic = Device.CreateELVIFENDeviceByName("GenericDevice");
                Assert.IsType<ZALDEDEX.IO.GenericDevice>(generic);
                var dev = new Device(generic);
                dev.Connect($"TCP://127.0.0.1:{peer.Port}");
                Assert.Equal(ZALDEDEX.IO.ConnectionState.Connected, dev.GetProperty("ConnectionState"));
                dev.Disconnect();
                Assert.Equal(ZALDEDEX.IO.ConnectionState.Disconnected, dev.GetProperty("ConnectionState"));
            }
            // A port that was free a moment ago, so the connection is expected to be refused.
            int closed = WinFormsTests.FreePort();
            var absent = new Device(Device.CreateELVIFENDeviceByName("GenericDevice"));
            // the TCP adapter reports a refused connection as an IOException, not a SocketException
            Assert.ThrowsAny<Exception>(() => absent.Connect($"TCP://127.0.0.1:{closed}"));
            // A failed connect is recorded as UnknownError.
            Assert.Equal(ErrCode.UnknownError, absent.LastError);
        }

        [Fact]
        public void SensorsAndTemperatureSensor()
        {
            // The constructors check the driver name and reject a driver of the wrong kind with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => new Sensor("GenericDevice"));
            var ptc = new TemperatureSensor("TFIndustrialPTC");
            // The FNGEN address needs no peer, and its Offset is the value GetTemperature returns.
            ptc.Connect("FNGEN:?Offset=21.5");
            Assert.Equal(21.5, ptc.GetTemperature(), 3);
            Assert.Equal(0, ptc.OpenCircuit);
            ptc.Disconnect();
            Assert.ThrowsAny<Exception>(() => ptc.GetTemperature());
            // After Disconnect, a reading fails and LastError records DeviceSocket.
            Assert.Equal(ErrCode.DeviceSocket, ptc.LastError);
            Assert.Throws<ArgumentException>(() => new TemperatureSensor("GenericDevice"));
        }

        [Fact]
        public void GpibWrappers()
        {
            var generic = new SimGpibDevice();
            var i1000 = new SimGpibDevice();
            var gonio = new GonioSim();
            // Bus addresses 9, 6, 4 and 5 map to the simulated devices; disposing GpibSim takes
            // the bus down again.
            using (new GpibSim(new Dictionary<int, SimGpibDevice> { { 9, generic }, { 6, i1000 }, { 4, gonio.Unit }, { 5, gonio.Control } }))
            {
                var gd = new GenericDevice();
                gd.Connect("GPIB0:///9");
                gd.Trigger();
                gd.Clear();
                gd.Local();
                gd.Remote();
                // The four bus calls arrive as four events, in call order.
                Assert.Equal(new[] { "T", "C", "L", "E" }, generic.Events);
                gd.Disconnect();

                // The answer is queued before Connect because the connect check already takes a
                // reading.
                i1000.Answer("A+12.3456E-3A??,B+01.2345E-3A?\n");
                var sd = new I1000SD();
                sd.Connect("GPIB0:///6");
                // the reading taken by the connect check
                Assert.Equal(12.3456e-3, sd.LastA, 9);
                Assert.Equal(1.2345e-3, sd.LastB, 9);
                sd.Disconnect();

                var g = new Goniometer();
                g.Connect("GPIB0:///4", "GPIB0:///5");
                Assert.True(g.MoveTo(10f, -5f));
                // The positions are checked inside the simulation, so MoveTo must have started,
                // steered and stopped both axes through control bytes alone.
                Assert.Equal(10.0, gonio.Pos[0], 2);
                Assert.Equal(-5.0, gonio.Pos[1], 2);
                Assert.Throws<ArgumentOutOfRangeException>(() => g.MoveTo(200f, 0f));
                g.Disconnect();
            }
        }

        /// <summary>
        /// Wraps text as DLE STX, data, DLE ETX and a block check: the XOR of DLE, ETX and every
        /// data byte, without STX.
        /// </summary>
        static byte[] BisyncFrame(string text)
        {
            var d = Encoding.ASCII.GetBytes(text);
            var b = new List<byte> { 0x10, 0x02 };
            byte bcc = 0x10 ^ 0x03;
            foreach (var x in d) { b.Add(x); bcc ^= x; }
            b.Add(0x10); b.Add(0x03); b.Add(bcc);
            return b.ToArray();
        }

        [Fact]
        public void L1009OnBisync()
        {
            using (var peer = new Peer((s, p) =>
            {
                while (true)
                {
                    // Skips to the next DLE STX; a DLE followed by any other byte restarts the
                    // search.
                    while (s.ReadByte() != 0x10) { }
                    if (s.ReadByte() != 0x02) continue;
                    var data = new List<byte>();
                    int b;
                    while ((b = s.ReadByte()) != 0x10) data.Add((byte)b);
                    s.ReadByte(); s.ReadByte();                // ETX, BCC
                    string cmd = Encoding.ASCII.GetString(data.ToArray()).Trim();
                    p.Log(cmd);
                    // "v" gets an identity frame and no ACK; every other command gets ACK 0x06,
                    // and "M" also gets a value frame.
                    if (cmd == "v") { Peer.Write(s, BisyncFrame("ELVIFEN L1009 V2.1")); continue; }
                    Peer.Write(s, new byte[] { 0x06 });
                    if (cmd == "M") Peer.Write(s, BisyncFrame("123.5"));
                }
            }))
            {
                var l = new L1009();
                l.Connect($"SIMSER://127.0.0.1:{peer.Port}");
                Assert.Equal("ELVIFEN L1009", l.GetProperty("Model"));
                // The log is in arrival order: Connect sent "R1" before asking for the identity.
                Assert.Equal(new[] { "R1", "v" }, peer.Log());
                l.Disconnect();
            }
        }

        [Fact]
        public void TeleControlIdentifiesTheMcu2()
        {
            // The second peer answers every command with a different model's identity, so Connect
            // must refuse it.
            using (var peer = Peer.Lines("\r", c => c == "IDN?" ? "2 ELVIFEN-MCU2 V1.4\r" : null))
            using (var other = Peer.Lines("\r", c => "0 SOMETHING V1\r"))
            {
                var tc = new TeleControl();
                tc.Connect($"SIMSER://127.0.0.1:{peer.Port}");
                // The reply's words map as follows: the second is Model, the third is Version.
                Assert.Equal("ELVIFEN-MCU2", tc.GetProperty("Model"));
                Assert.Equal("V1.4", tc.GetProperty("Version"));
                tc.Disconnect();
                Assert.ThrowsAny<Exception>(() => new TeleControl().Connect($"SIMSER://127.0.0.1:{other.Port}"));
            }
        }

        [Fact]
        public void ThorLabsFilterWheel()
        {
            int pos = 1, count = 6;
            using (var peer = Peer.Lines("\r", c =>
            {
                // Simulates a six-position wheel; "pos=" stores the new value even when it is out
                // of range, but answers a command error when it exceeds count.
                string answer = c == "*idn?" ? "THORLABS FW102C/FW212C Filter Wheel version 1.07"
                              : c == "pos?" ? pos.ToString()
                              : c == "pcount?" ? count.ToString()
                              : c.StartsWith("pos=") ? (pos = int.Parse(c.Substring(4))) > count ? "Command error CMD_ARG_INVALID" : null
                              : "Command error CMD_NOT_DEFINED";
                // Each reply echoes the command, then adds the answer if there is one, then a "> "
                // prompt.
                return c + "\r" + (answer == null ? "" : answer + "\r") + "> ";
            }))
            {
                var fw = new ThorLabsFW();
                fw.Connect($"SIMSER://127.0.0.1:{peer.Port}");
                Assert.Equal(6, fw.StepperCount);
                fw.StepperPosition = 4;
                Assert.Equal(4, fw.StepperPosition);
                // 9 exceeds the count of 6; the peer's error text makes the setter throw
                // ArgumentException.
                Assert.Throws<ArgumentException>(() => fw.StepperPosition = 9);
                fw.BaudRate = 9600;
                Assert.Equal(9600, fw.BaudRate);
                Assert.Throws<ArgumentException>(() => fw.BaudRate = 4800);
                fw.Disconnect();
            }
        }

        [Fact]
        public void TinkerforgeDualCurrent()
        {
            using (var brickd = new Peer((s, p) =>
            {
                while (true)
                {
                    // Byte 4 of the 8-byte header is the whole packet length, so the body is that
                    // length minus 8.
                    var head = Peer.ReadExactly(s, 8);
                    var body = Peer.ReadExactly(s, head[4] - 8);
                    // The first body byte picks the channel: 0 answers 20,000,000 nA, any other
                    // value 4,000,000 nA.
                    int nA = body[0] == 0 ? 20000000 : 4000000;
                    var reply = new byte[12];
                    Array.Copy(head, reply, 8);
                    // The reply reuses the request header, with length 12 and byte 7 cleared,
                    // followed by the 32-bit value in the machine's byte order.
                    reply[4] = 12;
                    reply[7] = 0;
                    BitConverter.GetBytes(nA).CopyTo(reply, 8);
                    Peer.Write(s, reply);
                }
            }))
            {
                var tf = new TFIndustrialDual020mA();
                tf.Connect($"TF://127.0.0.1:{brickd.Port}/XYZ");
                float a = 0, b = 0;
                tf.GetCurrent(ref a, ref b);
                // GetCurrent converts nanoamperes to amperes: 20,000,000 nA gives 0.02.
                Assert.Equal(0.02f, a, 6);
                Assert.Equal(0.004f, b, 6);
                tf.Disconnect();
            }
        }

        [Fact]
        public void RelayCardSetsSingleRelays()
        {
            var frames = new List<byte[]>();
            // Four-byte frames: command, address, data, and the XOR of these three.
            byte[] Frame(byte c, byte a, byte d) => new byte[] { c, a, d, (byte)(c ^ a ^ d) };
            using (var peer = new Peer((s, p) =>
            {
                while (true)
                {
                    var f = Peer.ReadExactly(s, 4);
                    lock (frames) frames.Add(f);
                    // Any command other than setup is answered by the same frame with its command
                    // byte inverted (XOR 0xFF).
                    if (f[0] == 0x01)
                        Peer.Write(s, Frame(0xFE, 1, 11).Concat(Frame(0x01, 2, 0)).ToArray());   // one board, end of setup
                    else
                        Peer.Write(s, Frame((byte)(f[0] ^ 0xFF), f[1], f[2]));
                }
            }))
            {
                var card = new RelayCard197730();
                card.Connect($"SIMSER://127.0.0.1:{peer.Port}");
                Assert.Equal(1, card.NumberOfBoards);
                card.SetRelay(2, true);
                card.SetRelay(2, false);
                lock (frames)
                {
                    // frames[0] is the setup; relay 2 on sends command 0x06 to board 1 with data 4
                    // = 1 << 2, and off sends 0x07 with the same data.
                    Assert.Equal(new byte[] { 0x06, 1, 4, 0x06 ^ 1 ^ 4 }, frames[1]);
                    Assert.Equal(new byte[] { 0x07, 1, 4, 0x07 ^ 1 ^ 4 }, frames[2]);
                }
                // Relay index 8 is out of range for the single board found.
                Assert.Throws<ArgumentOutOfRangeException>(() => card.SetRelay(8, true));
                card.Disconnect();
            }
        }
    }
}

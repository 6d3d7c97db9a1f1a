/*
 * Tests sensor drivers against scripted peers on loopback TCP: a BiSync framer, two hex-telegram
 * inclinometer protocols, a line-based bus simulator found through the WYBUS_SIM variable, and a
 * byte-level brick daemon. Each test starts a Peer whose handler plays the device. It then
 * connects a driver by URI (SIMSER:, WYDLL:, TF:) and asserts identity plus one reading derived
 * from the peer's canned numbers. Some tests also connect through TEXT: or FNGEN: to check that
 * the same driver reads from a file or a generator.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using ZALDEDEX.IO.ELVIFEN;
using ZALDEDEX.IO.Tinkerforge;
using ZALDEDEX.IO.Wyler;
using Xunit;

namespace ZALDEDEX.IO.Tests
{
    public class BusDriverTests
    {
        const byte STX = 2, ETX = 3, ACK = 6, DLE = 0x10, NAK = 0x15;

        /// <summary>
        /// Builds DLE STX data DLE ETX bcc, where bcc XORs DLE, ETX and every data byte; for "v"
        /// that is 0x10^0x03^0x76 = 0x65. The text must not contain DLE, since the data is not
        /// byte-stuffed and the reader stops at the first DLE.
        /// </summary>
        static byte[] BisyncFrame(string text)
        {
            var d = Encoding.ASCII.GetBytes(text);
            byte bcc = DLE ^ ETX;
            foreach (var b in d) bcc ^= b;
            return new[] { DLE, STX }.Concat(d).Concat(new[] { DLE, ETX, bcc }).ToArray();
        }

        /// <summary>BiSync device: ACKs commands ("v" excepted), answers "v" with its id and "M" with a value.</summary>
        static Peer Bisync(string id, Func<string, bool> nak = null)
        {
            return new Peer((s, p) =>
            {
                while (true)
                {
                    // Skips anything before the next DLE. It then checks STX, collects data up to
                    // the next DLE, and verifies ETX and the XOR checksum the same way BisyncFrame
                    // computes it.
                    while (s.ReadByte() != DLE) { }
                    Assert.Equal(STX, s.ReadByte());
                    var data = new List<byte>();
                    int c;
                    while ((c = s.ReadByte()) != DLE) data.Add((byte)c);
                    Assert.Equal(ETX, s.ReadByte());
                    byte bcc = DLE ^ ETX;
                    foreach (var b in data) bcc ^= b;
                    Assert.Equal(bcc, s.ReadByte());
                    var cmd = Encoding.ASCII.GetString(data.ToArray());
                    p.Log(cmd);
                    // 'v' gets no ACK, only the id frame. The nak predicate is checked before ACK,
                    // so a refused command gets NAK alone. 'M' is the only command followed by a
                    // value frame.
                    if (cmd == "v") { Peer.Write(s, BisyncFrame(id)); continue; }
                    if (nak != null && nak(cmd)) { s.WriteByte(NAK); continue; }
                    s.WriteByte(ACK);
                    if (cmd == "M") Peer.Write(s, BisyncFrame(" 123.456"));
                }
            });
        }

        [Fact]
        public void BisyncDevicesFrameTheirMessages()
        {
            using (var peer = Bisync("ELVIFEN L1009 3.1", cmd => cmd == "R1"))
            {
                var l = new L1009();
                l.Connect($"SIMSER://127.0.0.1:{peer.Port}");
                // The asserted version is the last word of the id string the peer sends for 'v'.
                Assert.Equal("3.1", l.Version);
                Assert.Equal(123.456, l.GetData().Data.Value);
                Assert.Equal(new[] { "R1", "R2", "v", "M" }, peer.Log());   // R1 refused: falls back to R2
                Assert.True(Device.IsSensor(typeof(L1009)));
            }
            using (var peer = Bisync("ELVIFEN B520 1.0"))
            {
                var b = new B520();
                b.Connect($"SIMSER://127.0.0.1:{peer.Port}");
                Assert.Equal(("ELVIFEN B520", "1.0"), (b.Model, b.Version));
                Assert.Equal(123.456, ((Quantities.Quantity)b.GetValidReading().DataObj).Value);
            }
            using (var peer = Bisync("ELVIFEN B520 1.0"))
            {
                // A peer announcing B520 makes L1009.Connect fail, so the model in the id answer
                // must match the driver.
                Assert.Throws<ZALDEDEX.IOException>(() => new L1009().Connect($"SIMSER://127.0.0.1:{peer.Port}"));
            }
        }

        /// <summary>
        /// Sums the hex digit values of t ('0'..'9' as 0..9, 'A' onward as 10 upward), keeps the
        /// low byte and prints it as two uppercase hex digits; for "1A" that is 1+10 = 11, giving
        /// "0B". It is only meaningful for uppercase hex text.
        /// </summary>
        static string Hex2Sum(string t) => ((byte)t.Sum(c => c - (c <= '9' ? '0' : 'A' - 10))).ToString("X2");

        [Fact]
        public void BlueClinoTelegrams()
        {
            // Scale from degrees to the raw count the peer encodes; the angle answer is -3.25
            // times this, rounded.
            const double K = 52707178.533289135 / 180;
            int last = 1;
            using (var peer = Peer.Lines("\r", t =>
            {
                // ~~~~~~ + 10 zeros + adr(2) + "1" + opcode + data(8) + checksum(2)
                var body = t.Substring(6, t.Length - 8);
                // body drops the six leading tildes and the two checksum digits. So body[10..11]
                // is the address, body[13] the opcode and body[14..] the eight data digits, and
                // the checksum covers body only.
                Assert.Equal(Hex2Sum(body), t.Substring(t.Length - 2));
                int op = Convert.ToInt32(body.Substring(13, 1), 16);
                // A telegram whose data is 55AA55AA leaves last unchanged, so it is answered like
                // the opcode before it.
                if (body.Substring(14) != "55AA55AA") last = op;
                // ReadId answers 0x01070042, where 0x107 is 263, the asserted version.
                // ReadSnAndAddr puts 5 in the top byte above 12345. Any other opcode gets the
                // angle, masked to 28 bits, so the negative value arrives as 28-bit two's
                // complement.
                long v = last == (int)Opcode.ReadId ? 0x0107 << 16 | 0x0042
                    : last == (int)Opcode.ReadSnAndAddr ? 5L << 24 | 12345
                    : (long)Math.Round(-3.25 * K) & 0x0FFFFFFF;
                // The answer echoes the address, the '1' and the opcode, then gives v as eight hex
                // digits; it carries its own checksum after the status prefix.
                var answer = body.Substring(10, 4) + v.ToString("X8");
                return "~~~~STATUS~~" + answer + Hex2Sum(answer) + "\r";
            }))
            {
                var clino = new BlueClino();
                clino.Connect($"SIMSER://127.0.0.1:{peer.Port}");
                Assert.Equal(("A2345", "BlueClino 66 Addr.5", "263"), (clino.SerialNumber, clino.Model, clino.Version));
                // Compared to three decimals, because the raw count is rounded.
                Assert.Equal(-3.25, clino.GetData().Data.Value, 3);
            }
        }

        [Fact]
        public void ClinotronicPlusTelegrams()
        {
            using (var peer = Peer.Lines("\r", t =>
            {
                // tel is the 12 hex characters after the six-character prefix: tel[3] is the
                // opcode and tel[4..] the eight data digits. The two-digit checksum follows at
                // position 18.
                var tel = t.Substring(6, 12);
                Assert.Equal(Hex2Sum(tel), t.Substring(18, 2));
                int op = Convert.ToInt32(tel.Substring(3, 1), 16);
                int data = Convert.ToInt32(tel.Substring(4), 16);
                string d8;
                if (op == (int)Opcode.ReadId) d8 = "01070042";                    // version 0x107, type 0x042
                else if (op == (int)Opcode.ReadAngle) d8 = "0" + ((int)Math.Round(2.5 * 843314856.5326262 / 180 / 16)).ToString("X7");
                else d8 = "000000" + (data == 0 ? "07" : data == 0x0A00 ? "40" : data == 0x0B00 ? "E2" : "01");   // address 7, serial 0x01E240
                return t.Substring(1) + "\r" + "~~~~~~FF1" + op + "0" + d8 + Hex2Sum(d8) + "\r";   // echo, then the answer
            }))
            {
                var clino = new ClinotronicPLUS();
                clino.Connect($"SIMSER://127.0.0.1:{peer.Port}");
                Assert.Equal(("L3456", "Wyler Typ 66 Adr.7", "263"), (clino.SerialNumber, clino.Model, clino.Version));
                Assert.Equal(2.5, clino.GetData().Data.Value, 3);
            }
            // Every line gets a reply that is not a valid telegram, so Connect must fail.
            using (var silent = Peer.Lines("\r", t => "~~~~~GARBAGE\r"))
            {
                Assert.Throws<ZALDEDEX.IOException>(() => new ClinotronicPLUS().Connect($"SIMSER://127.0.0.1:{silent.Port}"));
            }
        }

        [Fact]
        public void ClinotronicSOnTheWyBusAndText()
        {
            // Answers 'ID 3' with the device record and every other ID probe with NONE. Any other
            // line gets 1.5 degrees in radians, in round-trip format; the asserted 1.5 shows the
            // driver converts back to degrees.
            using (var peer = Peer.Lines("\n", l =>
                l == "ID 3" ? "Clino3;ClinotronicS;S123;2.0\n" : l.StartsWith("ID ") ? "NONE\n"
                : (1.5 * Math.PI / 180).ToString("R", CultureInfo.InvariantCulture) + "\n"))
            {
                // WYDLL: reaches the bus through this variable. It is cleared afterwards so later
                // code does not find the disposed peer.
                Environment.SetEnvironmentVariable("WYBUS_SIM", "127.0.0.1:" + peer.Port);
                var s = new ClinotronicS();
                s.Connect("WYDLL:");
                Assert.Equal(("Wyler", "ClinotronicS", "S123", "2.0"), (s.Manufacturer, s.Model, s.SerialNumber, s.Version));
                Assert.Equal(1.5, s.GetData().Data.Value, 6);
                Environment.SetEnvironmentVariable("WYBUS_SIM", null);
            }
            // The TEXT adapter takes its value from a temporary file and needs no peer.
            var f = Path.GetTempFileName();
            File.WriteAllLines(f, new[] { "-0.75" });
            var t = new ClinotronicS();
            t.Connect("TEXT:?File=" + f);
            Assert.Equal(-0.75, t.GetData().Data.Value);
        }

        /// <summary>Brick daemon with three bricklets, speaking TFP.</summary>
        static Peer BrickDaemon(bool ptcConnected)
        {
            return new Peer((s, p) =>
            {
                while (true)
                {
                    // Each request is an 8-byte header followed by length-8 payload bytes, where
                    // header byte 4 holds the total length. The first four header bytes are the
                    // little-endian uid.
                    var h = Peer.ReadExactly(s, 8);
                    var payload = Peer.ReadExactly(s, h[4] - 8);
                    uint uid = BitConverter.ToUInt32(h, 0);
                    byte[] answer;
                    // Hum answers 4512 (asserted as 45.12), and Cur answers by the channel in
                    // payload[0]: 20000000 for 0, else 4000000 (asserted as 0.02 and 0.004). Any
                    // other uid answers 2150 to the temperature function, and to other functions
                    // one byte telling whether the sensor is connected.
                    if (uid == global::Tinkerforge.Device.Base58Decode("Hum")) answer = BitConverter.GetBytes((ushort)4512);
                    else if (uid == global::Tinkerforge.Device.Base58Decode("Cur")) answer = BitConverter.GetBytes(payload[0] == 0 ? 20000000 : 4000000);
                    else if (h[5] == global::Tinkerforge.BrickletIndustrialPTC.FUNCTION_GET_TEMPERATURE) answer = BitConverter.GetBytes(2150);
                    else answer = new[] { ptcConnected ? (byte)1 : (byte)0 };
                    // The reply copies the request header, so every header field except the length
                    // byte matches the request.
                    var r = new byte[8 + answer.Length];
                    Array.Copy(h, r, 8);
                    r[4] = (byte)r.Length;
                    answer.CopyTo(r, 8);
                    Peer.Write(s, r);
                }
            });
        }

        [Fact]
        public void TinkerforgeBricklets()
        {
            using (var brickd = BrickDaemon(ptcConnected: false))
            {
                var tf = $"TF://127.0.0.1:{brickd.Port}/";
                var hum = new TFHumidityV2();
                hum.Connect(tf + "Hum");
                Assert.Equal(45.12, hum.GetData().Data.Value, 2);
                var cur = new TFIndustrialDual020mA();
                cur.Connect(tf + "Cur");
                // Selects channel 1, so GetData reports the 4000000 answer; only 0 and 1 are
                // accepted, as the throw for 2 shows.
                cur.CurrentSensor = 1;
                Assert.Equal(0.004, cur.GetData().Data.Value, 6);
                cur.GetCurrent(out var c0, out var c1);
                Assert.Equal((0.02f, 0.004f), (c0, c1));
                Assert.Throws<ArgumentOutOfRangeException>(() => cur.CurrentSensor = 2);
                var ptc = new TFIndustrialPTC();
                ptc.Connect(tf + "Ptc");
                Assert.Equal(21.5, ptc.GetData().Data.Value, 2);
                // The daemon was started with ptcConnected false, which the driver reports as an
                // open circuit.
                Assert.Equal(OpenCircuitState.Yes, ptc.OpenCircuit);
            }
            var sim = new TFIndustrialPTC();
            // With zero amplitude the generator yields exactly the offset, so the reading is
            // compared without tolerance.
            sim.Connect("FNGEN:?Offset=21.5&Amplitude=0");
            Assert.Equal(21.5, sim.GetData().Data.Value);
        }
    }
}

/*
 * Tests serial and SCPI drivers against scripted peers: a line-based remote control, a binary
 * temperature controller, a chain of relay cards, a Keithley 2000 multimeter and a ThorLabs filter
 * wheel. The peers are reached through SIMSER or TCP and play each device's protocol. They keep
 * simple state such as a set point, port bytes or SCPI settings, and log what the driver sent, so
 * the tests check both answers and traffic. Several drivers are also connected through TEXT files
 * to check their file readings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ZALDEDEX.IO.BelektroniG;
using ZALDEDEX.IO.Conrad;
using ZALDEDEX.IO.ELVIFEN;
using ZALDEDEX.IO.Keithley;
using ZALDEDEX.IO.ThorLabs;
using Xunit;

namespace ZALDEDEX.IO.Tests
{
    public class SerialDriverTests
    {
        /// <summary>
        /// Writes the lines to a new temporary file and returns its path for a TEXT: URI.
        /// </summary>
        static string TextFile(params string[] lines)
        {
            var f = Path.GetTempFileName();
            File.WriteAllLines(f, lines);
            return f;
        }

        [Fact]
        public void TeleControlIdentifiesMcu2AndReadsKeyLines()
        {
            // The IDN? reply also carries a KEY line, which stays queued for the following
            // GetData.
            using (var peer = Peer.Lines("\r", l => l == "IDN?" ? "7 ELVIFEN-MCU2 2.1\rKEY 5\r" : null))
            {
                var tc = new TeleControl();
                tc.Connect($"SIMSER://127.0.0.1:{peer.Port}");
                Assert.Equal(("ELVIFEN-MCU2", "2.1"), (tc.Model, tc.Version));
                Assert.Equal("KEY 5", tc.GetData().Data);
            }
            // The peer reports another model, so Connect must fail.
            using (var peer = Peer.Lines("\r", l => "7 ELVIFEN-XYZ 2.1\r"))
            {
                Assert.Throws<ZALDEDEX.IOException>(() => new TeleControl().Connect($"SIMSER://127.0.0.1:{peer.Port}"));
            }
            var text = new TeleControl();
            text.Connect("TEXT:?File=" + TextFile("KEY 1", "KEY 2"));
            // The TEXT adapter starts over at the first line once the file is exhausted.
            Assert.Equal(new[] { "KEY 1", "KEY 2", "KEY 1" }, new[] { text.GetData().Data, text.GetData().Data, text.GetData().Data });
        }

        /// <summary>
        /// Four bytes, most significant first, the way the HAT peer sends integers.
        /// </summary>
        static byte[] Int32Msb(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        [Fact]
        public void HatControlBinaryProtocol()
        {
            int setPoint = 20000;
            using (var peer = new Peer((s, p) =>
            {
                while (true)
                {
                    // Commands are two ASCII characters: N1 to N3 return model, serial and
                    // version, T1 the temperature, S1 the set point.
                    var cmd = Encoding.ASCII.GetString(Peer.ReadExactly(s, 2));
                    p.Log(cmd);
                    switch (cmd)
                    {
                        // The model comes as four raw ASCII bytes with no terminator.
                        case "N1": Peer.Write(s, "HAT4"); break;
                        case "N2": Peer.Write(s, Int32Msb(12345)); break;
                        // 1002003 is asserted as version 01.002.003.
                        case "N3": Peer.Write(s, Int32Msb(1002003)); break;
                        // -1250 is asserted as -1.25, so temperatures travel in thousandths of a
                        // degree.
                        case "T1": Peer.Write(s, Int32Msb(-1250)); break;
                        case "S1": Peer.Write(s, Int32Msb(setPoint)); break;
                        case "s1":
                            // s1 is followed by four big-endian bytes and a terminator byte; 1 is
                            // sent back only if that byte is 13 (CR).
                            var b = Peer.ReadExactly(s, 5);
                            setPoint = b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3];
                            Peer.Write(s, new byte[] { b[4] == 13 ? (byte)1 : (byte)0 });
                            break;
                    }
                }
            }))
            {
                var hat = new HATControl();
                hat.Connect($"SIMSER://127.0.0.1:{peer.Port}");
                Assert.Equal(("HAT4", "12345", "01.002.003"), (hat.Model, hat.SerialNumber, hat.Version));
                Assert.Equal(-1.25, hat.GetData().Data.Value, 3);
                hat.SetPointTemperature = 22.25f;
                // 22.25 degrees arrive as 22250.
                Assert.Equal(22250, setPoint);
                Assert.Equal(22.25f, hat.SetPointTemperature);
            }
            var text = new HATControl();
            text.Connect("TEXT:?File=" + TextFile("23.5 °C"));
            Assert.Equal(23.5, text.GetData().Data.Value);
        }

        /// <summary>
        /// Four-byte relay frame whose last byte XORs the other three.
        /// </summary>
        static byte[] Frame(byte cmd, byte adr, byte data) => new[] { cmd, adr, data, (byte)(cmd ^ adr ^ data) };

        [Fact]
        public void RelayCardChainAndRelays()
        {
            var port = new byte[4];
            using (var peer = new Peer((s, p) =>
            {
                while (true)
                {
                    var f = Peer.ReadExactly(s, 4);
                    byte cmd = f[0], adr = f[1], data = f[2];
                    switch (cmd)
                    {
                        case 1:   // setup runs along the chain of two cards and comes back
                            // Answers with one frame per card for addresses 1 and 2, then a frame
                            // addressed 3; the test expects two boards from this.
                            Peer.Write(s, Frame(0xFE, 1, 11).Concat(Frame(0xFE, 2, 11)).Concat(Frame(1, 3, 0)).ToArray());
                            continue;
                        // 3 sets a card's port byte, 6 sets bits in it, 7 clears bits.
                        case 3: port[adr] = data; break;
                        case 6: port[adr] |= data; break;
                        case 7: port[adr] &= (byte)~data; break;
                    }
                    // Every command other than setup is answered with the complemented command,
                    // the address and that card's port byte.
                    Peer.Write(s, Frame((byte)(cmd ^ 0xFF), adr, port[adr]));
                }
            }))
            {
                var card = new RelayCard1977x0();
                card.Connect($"SIMSER://127.0.0.1:{peer.Port}");
                Assert.Equal(2, card.NumberOfBoards);
                Assert.Equal(16, card.RelayCount);
                // The low byte goes to card 1 and the high byte to card 2: 0x0201 gives port[1] =
                // 1 and port[2] = 2.
                card.RelayStatus = 0x0201;
                Assert.Equal((1, 2), (port[1], port[2]));
                // Relay 10 is bit 2 of card 2, which makes port[2] 0x06; clearing relay 0 makes
                // port[1] 0, so the status reads 0x0600.
                card.RelaySet(10, true);
                card.RelaySet(0, false);
                Assert.Equal(0x0600u, card.RelayStatus);
                // Two cards give relays 0 to 15, so 16 is out of range.
                Assert.Throws<ArgumentOutOfRangeException>(() => card.RelaySet(16, true));
            }
        }

        /// <summary>SCPI peer of a Keithley 2000 on TCP.</summary>
        static Peer Keithley2000()
        {
            // Settings the peer reports for queries with no fixed answer; writes update them.
            var state = new Dictionary<string, string>
            {
                { ":SENSe:FUNCtion", "VOLT:DC" },
                { ":VOLTage:DC:RANGe:AUTO", "1" }, { ":VOLTage:DC:RANGe", "+1.000000E+01" },
                { ":CURRent:DC:RANGe:AUTO", "1" }, { ":CURRent:DC:RANGe", "+1.000000E+00" },
            };
            return Peer.Lines("\n", l =>
            {
                switch (l)
                {
                    case "*IDN?": return "KEITHLEY INSTRUMENTS INC.,MODEL 2000,1234567,A19 /A02\n";
                    case ":SYSTem:VERSion?": return "1999.0\n";
                    case ":MEASure:VOLTage:DC?": return "+1.23456789E+00\n";
                    case ":MEASure:CURRent:DC?": return "-2.50000000E-03\n";
                    case ":SENSe:FUNCtion?": return "\"" + state[":SENSe:FUNCtion"] + "\"\n";
                }
                // Any other query returns the stored value for its key without the '?'; a key that
                // was never stored throws inside the handler.
                if (l.EndsWith("?")) return state[l.TrimEnd('?')] + "\n";
                int n = l.IndexOf(' ');
                if (n > 0)
                {
                    var v = l.Substring(n + 1).Trim('\'');
                    // Writes store the value with single quotes trimmed. For the function,
                    // lower-case letters are also dropped, so 'CURRent:DC' is stored as CURR:DC,
                    // the short form the function query returns.
                    state[l.Substring(0, n)] = l.StartsWith(":SENSe:FUNCtion") ? new string(v.Where(c => !char.IsLower(c)).ToArray()) : v;
                }
                return null;
            });
        }

        [Fact]
        public void Keithley2000MeasuresAndConfigures()
        {
            using (var peer = Keithley2000())
            {
                var dmm = new KeithleyModel2000();
                dmm.Connect($"TCP://127.0.0.1:{peer.Port}?ReadTimeout=2000");
                Assert.Equal(("KEITHLEY INSTRUMENTS INC.", "MODEL 2000", "1234567"), (dmm.Manufacturer, dmm.Model, dmm.SerialNumber));
                SoLiTInterfaces.IMultimeterUnit mm = dmm;
                Assert.True(mm._Open() && mm._Initialize());
                Assert.Equal(1.23456789f, mm._MeasureU());
                Assert.Equal(-2.5e-3f, mm._MeasureI());
                mm.ShuntResistance = 10;
                Assert.Equal(0.123456789f, mm._MeasureI(), 4);           // voltage over the shunt divided by it
                // GetData gives the voltage as text with six decimals.
                Assert.Equal("1.234568", dmm.GetData().Data);

                Assert.Equal(DmmFunctionEnum.DmmFunctionDCVolts, dmm.Function);
                // The range is parsed from +1.000000E+01 in the peer's state.
                Assert.Equal(10.0, dmm.Range);
                dmm.Function = DmmFunctionEnum.DmmFunctionDCCurrent;
                Assert.Equal(DmmFunctionEnum.DmmFunctionDCCurrent, dmm.Function);
                dmm.Range = 3;
                Assert.Equal(3.0, dmm.Range);
                // Setting a fixed range turns auto range off, as the logged AUTO 0 shows.
                Assert.False(dmm.AutoRange);
                Assert.Contains(":SENSe:FUNCtion 'CURRent:DC'", peer.Log());
                Assert.Contains(":CURRent:DC:RANGe:AUTO 0", peer.Log());
                Assert.Contains(":CURRent:DC:RANGe 3.000", peer.Log());

                dmm.Disconnect();
                Assert.False(mm._Initialize());
                // The peer thread logs the commands Disconnect sends, so the test waits for the
                // last one before reading the log.
                var log = peer.LogEndingWith(":CALCulate:STATe 0");
                // Disconnect aborts, waits, re-enables continuous triggering, restores DC volts
                // and finally switches CALCulate off.
                Assert.Equal(new[] { ":ABORt", "*WAI", ":INITiate:CONTinuous 1" }, log.SkipWhile(x => x != ":ABORt").Take(3));
                Assert.Contains(":SENSe:FUNCtion 'VOLTage:DC'", log);
                Assert.Equal(":CALCulate:STATe 0", log.Last());
            }
        }

        [Fact]
        public void ThorLabsFilterWheel()
        {
            int pos = 1;
            using (var peer = new Peer((s, p) =>
            {
                while (true)
                {
                    var cmd = Peer.ReadTo(s, "\r");
                    string answer = null;
                    if (cmd == "*idn?") answer = "THORLABS FW102C/FW212C Filter Wheel version 1.07";
                    else if (cmd == "pos?") answer = pos.ToString();
                    else if (cmd == "pcount?") answer = "6";
                    else if (cmd.StartsWith("pos=") && int.TryParse(cmd.Substring(4), out var n) && n >= 1 && n <= 6) pos = n;
                    else answer = "Command error CMD_ARG_INVALID";
                    // Echoes each command and its answer, each ending in CR, then a '> ' prompt. A
                    // valid pos= (1 to 6) answers nothing, and anything unknown or out of range
                    // gets an error line.
                    Peer.Write(s, cmd + "\r" + (answer == null ? "" : answer + "\r") + "> ");
                }
            }))
            {
                var fw = new ThorLabsFW();
                fw.Connect($"SIMSER://127.0.0.1:{peer.Port}");
                Assert.Equal(("THORLABS FW102C/FW212C Filter Wheel", "1.07"), (fw.Model, fw.Version));
                Assert.Equal(6, fw.StepperCount);
                fw.StepperPosition = 4;
                Assert.Equal(4, fw.StepperPosition);
                // Position 9 is beyond the six slots and throws, and the baud rate 4800 is
                // refused.
                Assert.Throws<ArgumentException>(() => fw.StepperPosition = 9);
                Assert.Throws<ArgumentException>(() => fw.BaudRate = 4800);
            }
            var sim = new ThorLabsFW();
            // With the TEXT file the driver reports 12 slots starting at position 1 and reads back
            // a position it was set to.
            sim.Connect("TEXT:?File=" + TextFile("-"));
            Assert.Equal((12, 1), (sim.StepperCount, sim.StepperPosition));
            sim.StepperPosition = 5;
            Assert.Equal(5, sim.StepperPosition);
        }
    }
}

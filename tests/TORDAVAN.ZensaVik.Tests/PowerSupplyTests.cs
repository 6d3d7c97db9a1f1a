/*
 * Tests the power-supply units against simulated instruments on an in-process GPIB bus. Each test
 * attaches a peer at a bus address, usually a Supply wrapped in a TextDevice, and then creates the
 * unit under test with a GPIBAdapter whose QIOController shares the test's two queues with the
 * Server. The Supply models a source driving a 10 ohm load and keeps every command it receives
 * along with its own error queue. Tests check the unit's readings against that model, or the
 * recorded commands against an expected sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using GPIBBus;
using Tools.General.IOAdapter;
using TORDAVAN.ZensaVik.Tests.Peers;
using Xunit;

namespace TORDAVAN.ZensaVik.Tests
{
    /// <summary>
    /// Power supplies on the GPIB bus, each against a supply peer that drives a 10 ohm
    /// load: set points written, output switched, voltage and current read back.
    /// </summary>
    public class PowerSupplyTests : IDisposable
    {
        private readonly Bus m_Bus = new Bus();
        /// <summary>
        /// The Server receives these queues as (m_Out, m_In) and every QIOController receives them
        /// as (m_In, m_Out), so the two sides get them in swapped order.
        /// </summary>
        private readonly Queue m_In = new Queue(), m_Out = new Queue();
        private readonly Server m_Server;

        public PowerSupplyTests()
        {
            m_Server = new Server(m_Bus, m_Out, m_In);
        }

        /// <summary>
        /// xUnit builds a fresh instance for each test and disposes it afterwards, so every test
        /// gets its own Server, bus and queues.
        /// </summary>
        public void Dispose() => m_Server.Dispose();

        /// <summary>
        /// A supply into 10 ohm; set points and output switch in the commands of several makers,
        /// voltage and current answered as plain numbers.
        /// </summary>
        private class Supply
        {
            /// <summary>
            /// These hold the set voltage, the current limit and the output state, where any value
            /// above 0 counts as on. On is public so a test can start a supply that is already on.
            /// </summary>
            public double U, I, On;
            public readonly List<string> Commands = new List<string>();
            /// <summary>Without the pulse option "VOLT:MODE PULS" is an error in SYST:ERR?.</summary>
            public bool NoPulseOption;
            /// <summary>Every SYST:ERR? reads an error.</summary>
            public bool ErrorsForever;
            /// <summary>
            /// Commands queue errors here, and SYST:ERR? hands them out one at a time in order.
            /// </summary>
            private readonly Queue<string> m_Errors = new Queue<string>();

            public string Answer(string c)
            {
                // Every command is recorded before it is parsed, as sent minus the trailing CR/LF,
                // so recorded strings keep any trailing spaces.
                lock (Commands) Commands.Add(c);
                string[] w = c.Split(' ');
                // The load draws U/10 A, so the current limit caps the voltage at I*10. With U=12
                // and I=2 this gives min(12, 20) = 12 V and 1.2 A; with I=0.5 it gives min(12, 5)
                // = 5 V. The value is computed before the switch, so a query reports the state
                // left by earlier commands.
                double out_u = On > 0 ? Math.Min(U, I * 10) : 0;
                switch (w[0])
                {
                    case "VSET": case "VOLT": case "U": case "SOURCE:VOLT": U = double.Parse(w[1], CultureInfo.InvariantCulture); return null;
                    case "ISET": case "CURR": case "I": case "SOURCE:CURR": I = double.Parse(w[1], CultureInfo.InvariantCulture); return null;
                    // The when clauses test the argument, so OUTP or OUTP:STAT with any other
                    // argument falls through to the final return null.
                    case "F1": case "OUTP" when w[1] == "ON": case "OUTP:STAT" when w[1] == "1": On = 1; return null;
                    case "F0": case "OUTP" when w[1] == "OFF": case "OUTP:STAT" when w[1] == "0": On = 0; return null;
                    case "VOUT?": case "MEAS:VOLT:AC?": case "MEAS:VOLT?": case "N0": return Number(out_u);
                    case "IOUT?": case "MEAS:CURR:AC?": case "MEAS:CURR?": case "N1": return Number(out_u / 10);
                    // This command only queues -241; the unit learns of the error through its next
                    // SYST:ERR?.
                    case "VOLT:MODE" when w[1] == "PULS" && NoPulseOption: m_Errors.Enqueue("-241,\"Hardware missing\"\n"); return null;
                    case "*IDN?": return "Agilent Technologies,6813C,0,A.01\n";
                    // With ErrorsForever set, the answer never becomes "+0", so a unit that reads
                    // errors until the queue is empty would not stop by itself.
                    case "SYST:ERR?": return ErrorsForever ? "-100,\"Command error\"\n" : m_Errors.Count > 0 ? m_Errors.Dequeue() : "+0,\"No error\"\n";
                    case ">M0?": return "M0:" + Number(out_u);
                    case ">M1?": return "M1:" + Number(out_u / 10);
                    case "MEAS:POW:AC?": return Number(out_u * out_u / 10);
                    case "MEAS:FREQ?": return Number(50);
                    case "MEAS:POW:AC:PFAC?": return Number(1);
                }
                return null;
            }

            /// <summary>
            /// Numbers are formatted with three decimals in invariant culture plus a newline, so
            /// 1.2 becomes "1.200\n"; the &gt;M0? and &gt;M1? answers put their tag in front of
            /// this.
            /// </summary>
            private static string Number(double v) => v.ToString("0.000", CultureInfo.InvariantCulture) + "\n";
        }

        /// <summary>
        /// The bool says whether the unit switches its output. Non-switchable supplies start with
        /// On = 1 and keep delivering power after _SwitchON(false).
        /// </summary>
        public static IEnumerable<object[]> Supplies()
        {
            // the CHROMA supplies have no output switch: their output is always on
            yield return new object[] { typeof(PowerUnit_FUG), true };
            yield return new object[] { typeof(PowerUnit_FUG2), true };
            yield return new object[] { typeof(PowerUnit_CHROMA_61XX), false };
            yield return new object[] { typeof(PowerUnit_CHROMA_64XX), false };
            yield return new object[] { typeof(PowerUnit_HP6803), true };
            yield return new object[] { typeof(PowerUnit_HP6038A), false };
            yield return new object[] { typeof(PowerUnit_TDK_Lambda), true };
        }

        /// <summary>A supply peer at GPIB address 5 and a unit of the given type on it.</summary>
        private PowerUnit Attach(Type type, Supply supply)
        {
            m_Bus.Attach(5, new TextDevice(supply.Answer));
            // Each unit gets its own QIOController on the shared queues, so every listed type
            // needs a constructor that takes one GPIBAdapter.
            return (PowerUnit)Activator.CreateInstance(type, new GPIBAdapter(new QIOController(m_In, m_Out), 5, 0, 13, 1));
        }

        [Theory]
        [MemberData(nameof(Supplies))]
        public void SupplySetsSwitchesAndReads(Type type, bool switchable)
        {
            Supply supply = new Supply { On = switchable ? 0 : 1 };
            PowerUnit unit = Attach(type, supply);
            Assert.True(unit._Open());
            unit._WriteU(12);
            unit._WriteI(2);
            unit._SwitchON(true);
            Assert.Equal(12f, unit._ReadU(), 3);
            Assert.Equal(1.2f, unit._ReadI(), 3);
            // Lowering the limit to 0.5 A caps the output into 10 ohm at 0.5 * 10 = 5 V.
            unit._WriteI(0.5);                           // current limit: 5 V into 10 ohm
            Assert.Equal(5f, unit._ReadU(), 3);
            unit._SwitchON(false);
            // A switchable supply reads 0 V once it is off; the others still read 5 V.
            Assert.Equal(switchable ? 0f : 5f, unit._ReadU(), 3);
        }
        public static IEnumerable<object[]> Jaegers()
        {
            yield return new object[] { typeof(PowerUnitJaegerSng600) };
            yield return new object[] { typeof(PowerUnitJaegerSng1000) };
            yield return new object[] { typeof(PowerUnitJaegerMlng6X120) };
        }

        /// <summary>
        /// Jaeger supplies take integer set points ("Ug 120000", "u1 12000", "idg 5000") and read
        /// them back as "Uig=120000": what is written must read back as the same volts and amps.
        /// </summary>
        [Theory]
        [MemberData(nameof(Jaegers))]
        public void JaegerReadsBackWhatItSet(Type type)
        {
            Dictionary<char, string> set = new Dictionary<char, string> { { 'u', "0" }, { 'i', "0" } };
            m_Bus.Attach(6, new TextDevice(c =>
            {
                string lower = c.ToLowerInvariant();
                // A query longer than three characters that starts with u or i echoes its name
                // without the '?', followed by "=" and the stored text. Any other query is
                // answered with JAEGER.
                if (lower.EndsWith("?"))
                    return lower.Length > 3 && (lower[0] == 'u' || lower[0] == 'i') ? c.TrimEnd('?') + "=" + set[lower[0]] + "\r\n" : "JAEGER\r\n";
                string[] w = lower.Split(' ');
                // Only two-word set commands whose first word is ug, ig, idg, u1..u6 or id1..id6
                // are stored, keyed by their first letter, so "idg 5000" lands under 'i'.
                if (w.Length == 2 && (w[0] == "ug" || w[0] == "ig" || w[0] == "idg" || System.Text.RegularExpressions.Regex.IsMatch(w[0], "^(u|id)[1-6]$")))
                    set[w[0][0]] = w[1];
                return null;
            }));
            PowerUnit unit = (PowerUnit)Activator.CreateInstance(type, new GPIBAdapter(new QIOController(m_In, m_Out), 6, 0, 13, 1));
            Assert.True(unit._Open());
            unit._SetUnitNr(2);
            unit._WriteU(12.5);
            unit._WriteI(1.25);
            // The peer hands back the integer text exactly as written, so 12.5 V and 1.25 A read
            // back only if the unit's read scaling undoes its write scaling.
            Assert.Equal(12.5f, unit._ReadU(), 3);
            Assert.Equal(1.25f, unit._ReadI(), 3);
        }
        [Fact]
        public void BlinkerTogglesTheOutputRelay()
        {
            // The supply starts off with On = 0. R0 and R1 are not modelled, only recorded.
            Supply supply = new Supply();
            m_Bus.Attach(5, new TextDevice(supply.Answer));
            PowerUnit_FUG unit = new PowerUnit_FUG(new GPIBAdapter(new QIOController(m_In, m_Out), 5, 0, 13, 1));
            Assert.True(unit._Open());
            unit._SwitchON(true);                        // output on, then its relay
            Assert.True(unit._StartBlinker(40, 60));
            System.Threading.Thread.Sleep(600);
            Assert.True(unit._StopBlinker());
            List<string> relay;
            lock (supply.Commands) relay = supply.Commands.FindAll(c => c == "R0" || c == "R1");
            // The count range is wide enough to absorb timer jitter over the 600 ms sleep; the
            // loop below then requires strict alternation starting with R1.
            Assert.InRange(relay.Count, 5, 14);
            for (int i = 0; i < relay.Count; i++)
                Assert.Equal(i % 2 == 0 ? "R1" : "R0", relay[i]);   // R1 of the switch, then off/on
        }
        /// <summary>When the AC supply stops answering, each read gives its own last value.</summary>
        [Theory]
        [InlineData(typeof(PowerUnit_HP6812B))]
        [InlineData(typeof(PowerUnit_KEYSIGHT6813C))]
        public void MissedReadGivesItsOwnLastValue(Type type)
        {
            Supply supply = new Supply();
            PowerUnit unit = Attach(type, supply);
            Assert.True(unit._Open());
            unit._WriteU(12);
            unit._WriteI(2);
            unit._SwitchON(true);
            // The five quantities are read in a fixed order. With U=12 and I=2 the model gives 12
            // V, 12*12/10 = 14.4 W, power factor 1, 50 Hz and 1.2 A.
            float[] read() => new[] { unit._ReadU(), unit._ReadP(0), unit._ReadPF(0), ((IACPowerUnit)unit)._ReadFreq(), unit._ReadI() };
            Assert.Equal(new[] { 12f, 14.4f, 1f, 50f, 1.2f }, read());
            // Once the peer is detached, no read gets an answer, so each quantity must fall back
            // to its own earlier value rather than to whatever another read returned last.
            m_Bus.Attach(5, null);                        // the supply no longer answers
            Assert.Equal(new[] { 12f, 14.4f, 1f, 50f, 1.2f }, read());
        }
        [Theory]
        [InlineData(typeof(PowerUnit_HP6812B))]
        [InlineData(typeof(PowerUnit_KEYSIGHT6813C))]
        public void VoltagePulseTrainIsSetUp(Type type)
        {
            Supply supply = new Supply();
            PowerUnit unit = Attach(type, supply);
            IVoltagePulse pulses = (IVoltagePulse)unit;
            Assert.True(unit._Open());
            Assert.True(pulses._SetVoltagePulse(12f, 14f, 0.5f, 20f, 0));
            List<string> pulse;
            // Dropping SYST:ERR? and *IDN? leaves only the setup commands, which are compared in
            // order and character for character.
            lock (supply.Commands) pulse = supply.Commands.FindAll(c => c != "SYST:ERR?" && c != "*IDN?");
            Assert.Equal(new[] { "VOLT 12.0000", "VOLT:MODE PULS", "VOLT:TRIG 14.0000", "PULS:COUN INF", "PULS:HOLD DCYC ", "PULS:PER 0.50000",
                "PULS:DCYC 20.00000", "INIT:IMM:SEQ1", "TRIG:SEQ1:IMM" }, pulse);

            // VOLT:MODE PULS now queues -241, the next SYST:ERR? returns it, and the setup must
            // report failure.
            supply.NoPulseOption = true;                   // the device reports the error
            Assert.False(pulses._SetVoltagePulse(12f, 14f, 0.5f, 20f, 3));

            supply.ErrorsForever = true;                   // the error queue never empties
            // The call runs on a task so that a unit that keeps polling the never-empty error
            // queue fails the 30 s wait instead of hanging the test run.
            System.Threading.Tasks.Task<bool> set = System.Threading.Tasks.Task.Run(() => pulses._SetVoltagePulse(12f, 14f, 0f, 0f, 0));
            Assert.True(set.Wait(30000));
            Assert.False(set.Result);
        }
    }
}

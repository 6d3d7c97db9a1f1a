/*
 * Controls an AC power source over an IOAdapter with SCPI-style commands and reads its AC
 * measurements with retrying query loops. Each read prompts, cuts trailing non-digit bytes, parses
 * the rest and caches the value in an m_Last* field, which is returned when the adapter gives no
 * reply. Every setpoint write is logged and followed by one _CheckError call whose result is only
 * logged. _SetVoltagePulse chains mode, pulse and trigger commands and stops at the first error
 * read back from the queue. _Open logs the identification string after the base open succeeds, and
 * _SwitchON also drives the relay.
 */
using log4net;
using System.Threading;
using Tools.General;
using Tools.General.IOAdapter;

namespace TORDAVAN.ZensaVik
{
    public class PowerUnit_KEYSIGHT6813C : PowerUnit, IACPowerUnit, IVoltagePulse
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Cached frequency for _ReadFreq; stays 0 until the first successful read.
        /// </summary>
        protected float m_LastFrequency;

        /// <summary>
        /// Bounds every retry loop here, including the error-queue drain in _SetVoltagePulse, which
        /// can therefore send up to 10 × 10 = 100 error queries.
        /// </summary>
        private const int maxLoopCount = 10;

        public PowerUnit_KEYSIGHT6813C(IOAdapter adapter)
            : base(adapter)
        {
            // Makes _SwitchON follow each output change with a 200 ms pause and a relay switch.
            m_PowerRelay = true;
        }

        /// <summary>
        /// Stops at the first reply that parses. If every attempt fails, the result is 0 when
        /// TryParse failed at least once, or the previous cached current when no attempt had any
        /// digits.
        /// </summary>
        public override float _ReadI()
        {
            int count = 0;
            while (count < maxLoopCount)
            {
                count++;
                // read Current
                SB.Length = 0;
                SB.Append("MEAS:CURR:AC?");
                var query = System.Text.Encoding.ASCII.GetBytes(SB.ToString());
                byte[] raw;
                int count2 = m_Adapter._PromptRead(query, out raw, 2000);
                // A null reply ends the read and returns the stored current.
                if (raw == null) return m_LastCurrent;
                while ((0 < count2) && ((raw[count2 - 1] < (byte)'0') || (((byte)'9') < raw[count2 - 1]))) count2--;
                // A reply like "+2.000E+00\n" arrives with 11 bytes and is cut to the 10 bytes
                // that end in a digit before parsing.
                if (0 < count2)
                {
                    string asciiStr = System.Text.Encoding.ASCII.GetString(raw, 0, count2);
                    if (float.TryParse(asciiStr, System.Globalization.NumberStyles.Float, Util.nfi_us, out m_LastCurrent)) break;
                }
            }
            return m_LastCurrent;
        }

        /// <summary>
        /// AC voltage in the same pattern, cached in m_LastVoltage.
        /// </summary>
        public override float _ReadU()
        {
            int count = 0;
            while (count < maxLoopCount)
            {
                count++;
                // read voltage
                SB.Length = 0;
                SB.Append("MEAS:VOLT:AC?");
                var query = System.Text.Encoding.ASCII.GetBytes(SB.ToString());
                byte[] raw;
                int count2 = m_Adapter._PromptRead(query, out raw, 2000);
                if (raw == null) return m_LastVoltage;
                while ((0 < count2) && ((raw[count2 - 1] < (byte)'0') || (((byte)'9') < raw[count2 - 1]))) count2--;
                if (0 < count2)
                {
                    string asciiStr = System.Text.Encoding.ASCII.GetString(raw, 0, count2);
                    if (float.TryParse(asciiStr, System.Globalization.NumberStyles.Float, Util.nfi_us, out m_LastVoltage)) break;
                }
            }
            return m_LastVoltage;
        }

        /// <summary>
        /// When the counter ends at maxLoopCount the caller's default is returned instead of
        /// m_LastPower; a null reply returns m_LastPower at once.
        /// </summary>
        public override float _ReadP(float defaultpower)
        {
            int count = 0;
            while (count < maxLoopCount)
            {
                count++;
                //read Power
                SB.Length = 0;
                SB.Append("MEAS:POW:AC?");
                var query = System.Text.Encoding.ASCII.GetBytes(SB.ToString());
                byte[] raw;
                int count2 = m_Adapter._PromptRead(query, out raw, 2000);
                if (raw == null) return m_LastPower;
                while ((0 < count2) && ((raw[count2 - 1] < (byte)'0') || (((byte)'9') < raw[count2 - 1]))) count2--;
                if (0 < count2)
                {
                    string asciiStr = System.Text.Encoding.ASCII.GetString(raw, 0, count2);
                    if (float.TryParse(asciiStr, System.Globalization.NumberStyles.Float, Util.nfi_us, out m_LastPower)) break;
                }
            }
            if (count >= maxLoopCount)
                return defaultpower;
            return m_LastPower;
        }

        /// <summary>
        /// Power factor in the same pattern; defaultpowerfactor replaces the result once the
        /// counter reaches maxLoopCount.
        /// </summary>
        public override float _ReadPF(float defaultpowerfactor)
        {
            int count = 0;
            while (count < maxLoopCount)
            {
                count++;
                //read Power Factor
                SB.Length = 0;
                SB.Append("MEAS:POW:AC:PFAC?");
                var query = System.Text.Encoding.ASCII.GetBytes(SB.ToString());
                byte[] raw;
                int count2 = m_Adapter._PromptRead(query, out raw, 2000);
                if (raw == null) return m_LastPowerFactor;
                while ((0 < count2) && ((raw[count2 - 1] < (byte)'0') || (((byte)'9') < raw[count2 - 1]))) count2--;
                if (0 < count2)
                {
                    string asciiStr = System.Text.Encoding.ASCII.GetString(raw, 0, count2);
                    if (float.TryParse(asciiStr, System.Globalization.NumberStyles.Float, Util.nfi_us, out m_LastPowerFactor)) break;
                }
            }
            if (count >= maxLoopCount)
                return defaultpowerfactor;
            return m_LastPowerFactor;
        }

        /// <summary>
        /// Frequency read in the same pattern, caching into m_LastFrequency.
        /// </summary>
        public float _ReadFreq()
        {
            int count = 0;
            while (count < maxLoopCount)
            {
                count++;
                //read Frequency
                SB.Length = 0;
                SB.Append("MEAS:FREQ?");
                var query = System.Text.Encoding.ASCII.GetBytes(SB.ToString());
                byte[] raw;
                int count2 = m_Adapter._PromptRead(query, out raw, 2000);
                if (raw == null) return m_LastFrequency;
                while ((0 < count2) && ((raw[count2 - 1] < (byte)'0') || (((byte)'9') < raw[count2 - 1]))) count2--;
                if (0 < count2)
                {
                    string asciiStr = System.Text.Encoding.ASCII.GetString(raw, 0, count2);
                    if (float.TryParse(asciiStr, System.Globalization.NumberStyles.Float, Util.nfi_us, out m_LastFrequency)) break;
                }
            }
            return m_LastFrequency;
        }
        /// <summary>
        /// Sends the setpoint with four decimals, e.g. 230 as "VOLT 230.0000". The following
        /// _CheckError reads one error-queue entry and only logs it, so the caller gets no failure
        /// signal.
        /// </summary>
        public override void _WriteU(double volt)
        {
            string str = "VOLT " + volt.ToString("0.0000", Util.nfi_us);
            Log.Debug(str);
            m_Adapter._WriteAsciiString(str);
            _CheckError();
        }
        public override void _WriteI(double amps)
        {
            string str = "CURR " + amps.ToString("0.0000", Util.nfi_us);
            Log.Debug(str);
            m_Adapter._WriteAsciiString(str);
            _CheckError();
        }
        /// <summary>
        /// One decimal only: 60 is sent as "FREQ 60.0".
        /// </summary>
        public void _WriteF(double frequency)
        {
            string str = "FREQ " + frequency.ToString("0.0", Util.nfi_us);
            Log.Debug(str);
            m_Adapter._WriteAsciiString(str);
            _CheckError();
        }

        /// <summary>
        /// Returns false at the first step whose error check fails and otherwise the result of a
        /// final check, so true means the last error query read "+0,".
        /// </summary>
        public bool _SetVoltagePulse(float voltage, float pulseVoltage, float periodSeconds, float dutyCyclePercent, int count)
        {
#pragma warning disable CS0168
            // Empties the error queue first, one entry per call; stays in the loop while errors
            // are read or the device does not answer, for at most maxLoopCount calls.
            int loopCount = 0;
            do { loopCount++; } while (_CheckError() && loopCount < maxLoopCount);
#pragma warning restore CS0168

            // _WriteU already reads one queue entry and only logs it; the next check reads a
            // further entry and decides whether to go on.
            _WriteU(voltage);
            if (_CheckError()) return false;
            // A zero or negative period selects fixed mode and sends the voltage again, with
            // neither command checked until the final query.
            if (periodSeconds <= 0)
            {
                m_Adapter._WriteAsciiString("VOLT:MODE FIX");
                m_Adapter._WriteAsciiString("VOLT " + voltage.ToString("0.0000", Tools.General.Util.nfi_us));
            }
            else
            {
                m_Adapter._WriteAsciiString("VOLT:MODE PULS");
                if (_CheckError()) return false;
                m_Adapter._WriteAsciiString("VOLT:TRIG " + pulseVoltage.ToString("0.0000", Tools.General.Util.nfi_us));
                if (_CheckError()) return false;
                // Zero or less sends "INF", so pulsing does not stop; 3 sends "PULS:COUN 3".
                m_Adapter._WriteAsciiString("PULS:COUN " + ((count <= 0) ? "INF" : count.ToString()));
                if (_CheckError()) return false;
                m_Adapter._WriteAsciiString("PULS:HOLD DCYC ");
                if (_CheckError()) return false;
                // For example, 0.02 s and 50 % go out as "PULS:PER 0.02000" and "PULS:DCYC
                // 50.00000".
                m_Adapter._WriteAsciiString("PULS:PER " + periodSeconds.ToString("0.00000", Tools.General.Util.nfi_us));
                if (_CheckError()) return false;
                m_Adapter._WriteAsciiString("PULS:DCYC " + dutyCyclePercent.ToString("0.00000", Tools.General.Util.nfi_us));
                if (_CheckError()) return false;
                // Initiates and then triggers sequence 1; only the check after the branch covers
                // these two commands.
                m_Adapter._WriteAsciiString("INIT:IMM:SEQ1");
                m_Adapter._WriteAsciiString("TRIG:SEQ1:IMM");
            }
            return !_CheckError();
        }

        /// <summary>
        /// One query per attempt, and the first non-empty reply decides: "+0," means no error
        /// (false), anything else is logged as an error (true). Null or empty replies retry; after
        /// maxLoopCount of them the failure is logged and true is returned, so no answer counts as
        /// an error.
        /// </summary>
        public bool _CheckError()
        {
            int count = 0;
            while (count < maxLoopCount)
            {
                count++;
                //read CheckError
                SB.Length = 0;
                SB.Append("SYST:ERR?");
                var query = System.Text.Encoding.ASCII.GetBytes(SB.ToString());
                byte[] raw;
                int count2 = m_Adapter._PromptRead(query, out raw, 2000);
                if ((raw != null) && (count2 > 0))
                {
                    string error = System.Text.Encoding.ASCII.GetString(raw, 0, count2);
                    if (!error.StartsWith("+0,"))
                    {
                        Log.Warn("Keysight 6813C Error: " + error);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            Log.Warn("CheckError failed.");
            return true;
        }
        /// <summary>
        /// Returns the first non-empty identification reply untrimmed, or an empty string when the
        /// adapter gives null or every attempt comes back empty.
        /// </summary>
        public string _ReadIDN()
        {
            byte[] raw = null;
            int count = 0;
            while (count < maxLoopCount)
            {
                count++;
                SB.Length = 0;
                SB.Append("*IDN?");
                var query = System.Text.Encoding.ASCII.GetBytes(SB.ToString());
                int count2 = m_Adapter._PromptRead(query, out raw, 2000);
                if (raw == null)
                    return "";
                if (0 < count2)
                {
                    string asciiStr = System.Text.Encoding.ASCII.GetString(raw, 0, count2);
                    return asciiStr;
                }
            }
            return "";
        }
        /// <summary>
        /// Changes the output only when OnOff differs from m_SwitchedON; otherwise it just logs the
        /// unchanged state. The new state is stored after the command and the relay switch.
        /// </summary>
        public override void _SwitchON(bool OnOff)
        {
            if (OnOff != m_SwitchedON)
            {
                SB.Length = 0;
                if (OnOff)
                {
                    SB.Append("OUTP ON");
                }
                else
                {
                    SB.Append("OUTP OFF");
                }

                Log.Info(string.Format("Switching power on = {0}. Sending: {1}", OnOff, SB.ToString()));

                // The terminator is appended after logging, so the log shows the bare command.
                SB.Append(_commandClose);
                m_Adapter._WriteAsciiString(SB.ToString());

                if (m_PowerRelay)
                {
                    Thread.Sleep(200);
                    _RelayON(OnOff);
                }
                m_SwitchedON = OnOff;
            }
            else
            {
                Log.Debug("Power state not changed. Power is " + (OnOff ? "on" : "off") + ". ");
            }
        }

        /// <summary>
        /// The identification string is read and logged only after the base open succeeded, and its
        /// content does not affect the result.
        /// </summary>
        public override bool _Open()
        {
            if (!base._Open())
                return false;
            Log.Info(_ReadIDN());
            return true;
        }
    }
}

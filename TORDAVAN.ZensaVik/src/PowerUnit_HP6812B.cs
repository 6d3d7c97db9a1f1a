/*
 * Drives an AC power source over an IOAdapter with SCPI-style text commands. It reads current,
 * voltage, power, power factor and frequency, writes voltage, current and frequency setpoints, and
 * switches the output together with the power relay. Each read sends its query through
 * _PromptRead, cuts trailing non-digit bytes, parses the rest and retries up to maxLoopCount
 * times. The result is cached in an m_Last* field, and that cached value is returned when the
 * adapter gives no reply. _SetVoltagePulse sets fixed or pulsed output and calls _CheckError after
 * each step. All commands are built in the shared SB builder, so concurrent calls on one instance
 * would mix their command text.
 */
using log4net;
using System;
using System.Linq;
using System.Text;
using System.Threading;
using Tools.General;
using Tools.General.IOAdapter;

namespace TORDAVAN.ZensaVik
{
    public class PowerUnit_HP6812B : PowerUnit, IACPowerUnit, IVoltagePulse
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Last parsed frequency, returned by _ReadFreq when the adapter gives no reply; starts at
        /// 0.
        /// </summary>
        protected float m_LastFrequency;

        /// <summary>
        /// Retry bound for every query loop here and for the error-queue drain in _SetVoltagePulse,
        /// which can therefore send up to 10 × 10 = 100 error queries.
        /// </summary>
        private const int maxLoopCount = 10;

        public PowerUnit_HP6812B(IOAdapter myAdapter)
            : base(myAdapter)
        {
            // With this set, _SwitchON waits 200 ms after the output command and then switches the
            // relay to the same state.
            m_PowerRelay = true;
            m_LastFrequency = 0;
        }

        /// <summary>
        /// Stops at the first reply that parses. If every attempt fails, the result is whatever
        /// TryParse left behind: 0 if any attempt had digits that failed to parse, otherwise the
        /// current cached before the call.
        /// </summary>
        public override float _ReadI()
        {
            int count = 0;
            while (count < maxLoopCount)
            {
                count++;
                //read Current
                SB.Length = 0;
                SB.Append("MEAS:CURR:AC?");
                var query = System.Text.Encoding.ASCII.GetBytes(SB.ToString());
                byte[] raw;
                int count2 = m_Adapter._PromptRead(query, out raw, 2000);
                // A null reply returns the stored current.
                if (raw == null) return m_LastCurrent;
                while ((0 < count2) && ((raw[count2 - 1] < (byte)'0') || (((byte)'9') < raw[count2 - 1]))) count2--;
                // Trailing non-digit bytes such as a line end are already cut here: a 12-byte
                // reply "+1.2345E-01\n" keeps 11 bytes and parses as 0.12345.
                if (0 < count2)
                {
                    String asciiStr = System.Text.Encoding.ASCII.GetString(raw, 0, count2);
                    // NumberStyles.Float accepts a sign, a decimal point and an exponent, so
                    // scientific-notation replies parse directly.
                    if (Single.TryParse(asciiStr, System.Globalization.NumberStyles.Float, Util.nfi_us, out m_LastCurrent)) break;
                }
            }
            return m_LastCurrent;
        }

        /// <summary>
        /// Same query, trim and parse loop as _ReadI, for AC voltage cached in m_LastVoltage.
        /// </summary>
        public override float _ReadU()
        {
            int count = 0;
            while (count < maxLoopCount)
            {
                count++;
                //read Voltage
                SB.Length = 0;
                SB.Append("MEAS:VOLT:AC?");
                var query = System.Text.Encoding.ASCII.GetBytes(SB.ToString());
                byte[] raw;
                int count2 = m_Adapter._PromptRead(query, out raw, 2000);
                if (raw == null) return m_LastVoltage;
                while ((0 < count2) && ((raw[count2 - 1] < (byte)'0') || (((byte)'9') < raw[count2 - 1]))) count2--;
                if (0 < count2)
                {
                    String asciiStr = System.Text.Encoding.ASCII.GetString(raw, 0, count2);
                    if (Single.TryParse(asciiStr, System.Globalization.NumberStyles.Float, Util.nfi_us, out m_LastVoltage)) break;
                }
            }
            return m_LastVoltage;
        }

        /// <summary>
        /// Like _ReadI for AC power, except that once the counter has reached maxLoopCount the
        /// caller's defaultpower is returned instead of the cached value. A null reply still
        /// returns m_LastPower at once.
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
                    String asciiStr = System.Text.Encoding.ASCII.GetString(raw, 0, count2);
                    if (Single.TryParse(asciiStr, System.Globalization.NumberStyles.Float, Util.nfi_us, out m_LastPower)) break;
                }
            }
            if (count >= maxLoopCount)
                return defaultpower;
            return m_LastPower;
        }

        /// <summary>
        /// Power-factor read: defaultpowerfactor replaces the result once the counter reaches
        /// maxLoopCount, and a null reply returns m_LastPowerFactor.
        /// </summary>
        public override float _ReadPF(float defaultpowerfactor)
        {
            int count = 0;
            while (count < maxLoopCount)
            {
                count++;
                SB.Length = 0;
                SB.Append("MEAS:POW:AC:PFAC?");
                var query = System.Text.Encoding.ASCII.GetBytes(SB.ToString());
                byte[] raw;
                int count2 = m_Adapter._PromptRead(query, out raw, 2000);
                if (raw == null) return m_LastPowerFactor;
                while ((0 < count2) && ((raw[count2 - 1] < (byte)'0') || (((byte)'9') < raw[count2 - 1]))) count2--;
                if (0 < count2)
                {
                    String asciiStr = System.Text.Encoding.ASCII.GetString(raw, 0, count2);
                    if (Single.TryParse(asciiStr, System.Globalization.NumberStyles.Float, Util.nfi_us, out m_LastPowerFactor)) break;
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
                    String asciiStr = System.Text.Encoding.ASCII.GetString(raw, 0, count2);
                    if (Single.TryParse(asciiStr, System.Globalization.NumberStyles.Float, Util.nfi_us, out m_LastFrequency)) break;
                }
            }
            return m_LastFrequency;
        }
        /// <summary>
        /// Sends the setpoint with four decimals, e.g. 12.3 becomes "VOLT 12.3000"; no reply is
        /// read and no error check follows.
        /// </summary>
        public override void _WriteU(double volt)
        {
            SB.Length = 0;
            SB.Append("VOLT ");
            SB.Append(volt.ToString("0.0000", Util.nfi_us));
            m_Adapter._Write(System.Text.Encoding.ASCII.GetBytes(SB.ToString()), 0, SB.Length);
        }
        public override void _WriteI(double amps)
        {
            SB.Length = 0;
            SB.Append("CURR ");
            SB.Append(amps.ToString("0.0000", Util.nfi_us));
            m_Adapter._Write(System.Text.Encoding.ASCII.GetBytes(SB.ToString()), 0, SB.Length);
        }
        /// <summary>
        /// Only one decimal is sent, so 49.96 goes out as "FREQ 50.0".
        /// </summary>
        public void _WriteF(double frequency)
        {
            SB.Length = 0;
            SB.Append("FREQ ");
            SB.Append(frequency.ToString("0.0", Util.nfi_us));
            m_Adapter._Write(System.Text.Encoding.ASCII.GetBytes(SB.ToString()), 0, SB.Length);
        }

        /// <summary>
        /// Returns false at the first failed error check and otherwise the result of a final check,
        /// so true means the last error query read "+0,".
        /// </summary>
        public bool _SetVoltagePulse(float voltage, float pulseVoltage, float periodSeconds, float dutyCyclePercent, int count)
        {
#pragma warning disable CS0168
            // Drains the device error queue so that later checks only see errors caused by this
            // call; loops for as long as _CheckError reports true, for at most maxLoopCount calls.
            int loopCount = 0;
            do { loopCount++; } while (_CheckError() && loopCount < maxLoopCount);
#pragma warning restore CS0168
            // The base voltage is written and checked before the mode is chosen; an error here
            // aborts with false.
            _WriteU(voltage);
            if (_CheckError()) return false;
            // A period of zero or less selects fixed output. Its two commands are not checked in
            // between, so only the final check covers them.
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
                // A count of zero or less sends "PULS:COUN INF"; 5 sends "PULS:COUN 5".
                m_Adapter._WriteAsciiString("PULS:COUN " + ((count <= 0) ? "INF" : count.ToString()));
                if (_CheckError()) return false;
                m_Adapter._WriteAsciiString("PULS:HOLD DCYC ");
                if (_CheckError()) return false;
                // Five decimals each, e.g. 0.5 s and 25 % go out as "PULS:PER 0.50000" and
                // "PULS:DCYC 25.00000".
                m_Adapter._WriteAsciiString("PULS:PER " + periodSeconds.ToString("0.00000", Tools.General.Util.nfi_us));
                if (_CheckError()) return false;
                m_Adapter._WriteAsciiString("PULS:DCYC " + dutyCyclePercent.ToString("0.00000", Tools.General.Util.nfi_us));
                if (_CheckError()) return false;
                // Initiates and then triggers the pulse sequence; this pair is covered only by the
                // final error query.
                m_Adapter._WriteAsciiString("INIT:IMM:SEQ1");
                m_Adapter._WriteAsciiString("TRIG:SEQ1:IMM");

            }
            return !_CheckError();
        }

        /// <summary>
        /// Reads one entry from the error queue. A reply beginning with "+0," means no error and
        /// gives false, while any other non-empty reply is logged and gives true. Null or empty
        /// replies are retried, and after maxLoopCount of them the method also returns true, so a
        /// silent device counts as an error.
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
        /// Acts only on a state change, so repeated calls with the same value send nothing.
        /// m_SwitchedON is set only after the command and relay switching, so if _RelayON throws,
        /// it keeps its old value.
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
                m_Adapter._Write(System.Text.Encoding.ASCII.GetBytes(SB.ToString()), 0, SB.Length);

                if (m_PowerRelay)
                {
                    // 200 ms pause between the output command and the relay switch.
                    Thread.Sleep(200);
                    _RelayON(OnOff);
                }
                m_SwitchedON = OnOff;
            }
        }
    }
}

/*
 * Drives a power supply with SCPI-style commands and paces traffic around writes. Writes and
 * output switching stamp _timeStampWrite with the current time. Each read calls
 * DelayReadAfterWrite before its first query and stamps the time again when it ends. Reads retry
 * up to 10 times with _minDelayAfterWrite milliseconds between attempts, and strip leading zeros
 * from fixed-width replies before parsing.
 */
using log4net;
using System;
using Tools.General;
using Tools.General.IOAdapter;

namespace TORDAVAN.ZensaVik
{

    public class PowerUnit_TDK_Lambda : PowerUnit
    {
        static readonly new ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public PowerUnit_TDK_Lambda(IOAdapter myAdapter) :
            base(myAdapter)
        {
            m_PowerRelay = true;
            // 25 ms: the pause between read retries and the value DelayReadAfterWrite is given to
            // work with.
            _minDelayAfterWrite = 25;
        }
        /// <summary>
        /// Starts from 0, so 10 failed attempts return 0 rather than an older value. A null reply
        /// counts as a failed attempt and is retried.
        /// </summary>
        public override float _ReadI()
        {
            m_LastCurrent = 0;
            bool succeeded = false;
            int count = 0;
            DelayReadAfterWrite();
            while (!succeeded && (count < 10))
            {
                if (0 < count)
                {
                    System.Threading.Thread.Sleep(_minDelayAfterWrite);
                }
                count++;
                //read Current , String format 00000.100
                SB.Length = 0;
                SB.Append("MEAS:CURR?");
                var query = System.Text.Encoding.ASCII.GetBytes(SB.ToString());
                byte[] raw;
                int count2 = m_Adapter._PromptRead(query, out raw, 2000);
                if (raw == null) continue;
                while ((0 < count2) && ((raw[count2 - 1] < (byte)'0') || (((byte)'9') < raw[count2 - 1]))) count2--;
                if (0 < count2)
                {
                    int pos;
                    // Skips each zero that is followed by another digit, keeping the one before
                    // the point. "00000.100" starts at index 4 and parses "0.100" as 0.1, while
                    // "00012" becomes "12".
                    for (pos = 0; pos < count2 - 1; pos++)
                    {
                        if (((byte)'0') != raw[pos]) break;
                        if (raw[pos + 1] < ((byte)'0')) break;
                        if (((byte)'9') < raw[pos + 1]) break;
                    }
                    // Commas become points, so replies with a comma decimal separator parse too.
                    String asciiStr = System.Text.Encoding.ASCII.GetString(raw, pos, count2 - pos).Replace(',', '.');
                    succeeded = Single.TryParse(asciiStr, System.Globalization.NumberStyles.Float, Util.nfi_us, out m_LastCurrent);
                }
            }
            // The read counts as traffic too: _timeStampWrite is set to now, just as after a
            // write.
            _timeStampWrite = DateTime.Now;
            return m_LastCurrent;
        }
        /// <summary>
        /// Voltage read in the same pattern as _ReadI, starting from 0.
        /// </summary>
        public override float _ReadU()
        {
            m_LastVoltage = 0;
            bool succeeded = false;
            int count = 0;
            DelayReadAfterWrite();
            while (!succeeded && (10 > count))
            {
                if (0 < count)
                {
                    System.Threading.Thread.Sleep(_minDelayAfterWrite);
                }
                count++;
                //read Voltage
                SB.Length = 0;
                SB.Append("MEAS:VOLT?");
                var query = System.Text.Encoding.ASCII.GetBytes(SB.ToString());
                byte[] raw;
                int count2 = m_Adapter._PromptRead(query, out raw, 2000);
                if (raw == null) continue;
                while ((0 < count2) && ((raw[count2 - 1] < (byte)'0') || (((byte)'9') < raw[count2 - 1]))) count2--;
                if (0 < count2)
                {
                    int pos;
                    for (pos = 0; pos < count2 - 1; pos++)
                    {
                        if (((byte)'0') != raw[pos]) break;
                        if (raw[pos + 1] < ((byte)'0')) break;
                        if (((byte)'9') < raw[pos + 1]) break;
                    }
                    String asciiStr = System.Text.Encoding.ASCII.GetString(raw, pos, count2 - pos).Replace(',', '.');
                    succeeded = Single.TryParse(asciiStr, System.Globalization.NumberStyles.Float, Util.nfi_us, out m_LastVoltage);
                }
            }
            _timeStampWrite = DateTime.Now;
            return m_LastVoltage;
        }
        /// <summary>
        /// For example, 12 V goes out as "SOURCE:VOLT 12.0000" plus terminator, and the write time
        /// is stored for the next read's delay.
        /// </summary>
        public override void _WriteU(double volt)
        {
            SB.Length = 0;
            SB.Append("SOURCE:VOLT ");
            SB.Append(volt.ToString("0.0000", Util.nfi_us));
            SB.Append(_commandClose);
            m_Adapter._Write(System.Text.Encoding.ASCII.GetBytes(SB.ToString()), 0, SB.Length);
            _timeStampWrite = DateTime.Now;
        }
        public override void _WriteI(double amps)
        {
            SB.Length = 0;
            SB.Append("SOURCE:CURR ");
            SB.Append(amps.ToString("0.0000", Util.nfi_us));
            SB.Append(_commandClose);
            m_Adapter._Write(System.Text.Encoding.ASCII.GetBytes(SB.ToString()), 0, SB.Length);
            _timeStampWrite = DateTime.Now;
        }
        /// <summary>
        /// Sends "OUTP:STAT 1" or "OUTP:STAT 0" only on a state change and then stores the state;
        /// this override sends no relay command.
        /// </summary>
        public override void _SwitchON(bool OnOff)
        {
            if (OnOff != m_SwitchedON)
            {
                SB.Length = 0;
                if (OnOff)
                {
                    SB.Append("OUTP:STAT 1");
                }
                else
                {
                    SB.Append("OUTP:STAT 0");
                }
                SB.Append(_commandClose);
                m_Adapter._Write(System.Text.Encoding.ASCII.GetBytes(SB.ToString()), 0, SB.Length);
                _timeStampWrite = DateTime.Now;
                m_SwitchedON = OnOff;
            }
        }

    }

}

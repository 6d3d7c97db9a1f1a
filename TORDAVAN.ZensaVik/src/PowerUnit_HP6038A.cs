/*
 * Drives a power unit with ASCII commands: VSET and ISET set voltage and current, and VOUT? and
 * IOUT? read them back. Each read prompts the adapter up to ten times until a number parses. The
 * reply is trimmed of trailing bytes that are not digits, and its last space-separated word is
 * parsed with the US number format. The parsed values are also kept in m_LastCurrent and
 * m_LastVoltage.
 */
namespace TORDAVAN.ZensaVik
{
    using System;
    using System.Globalization;
    using System.Text;

    using Tools.General.IOAdapter;

    using Util = Tools.General.Util;

    /// <summary>
    /// Set/Read the voltage and current of the HP 6038A. The objective is to provide a constant current to the UUT,
    /// regardless any load transients between UUT turn-ON and turn-OFF. The power unit operates in constant-current
    /// mode. Any load variations due to the UUT turn-ON and turn-OFF are automatically compensated by increasing or
    /// decreasing the voltage on the UUT leads, thus maintaining a constant current through the UUT.
    /// </summary>
    public class PowerUnit_HP6038A : PowerUnit
    {
        #region Constructor

        public PowerUnit_HP6038A(IOAdapter myAdapter)
            : base(myAdapter)
        {
            m_PowerRelay = true;
        }

        #endregion

        /// <summary>
        /// Returns 0 if the adapter gives no buffer or if all ten attempts fail to parse.
        /// </summary>
        public override float _ReadI()
        {
            m_LastCurrent = 0f;
            bool ok = false;
            int _counter = 0;
            while (!ok && _counter < 10)
            {
                _counter++;
                SB.Length = 0;
                SB.Append("IOUT?");
                byte[] buffer;
                int _l = m_Adapter._PromptRead(Encoding.ASCII.GetBytes(SB.ToString()), out buffer);
                if (buffer is null)
                {
                    return m_LastCurrent;
                }
                // Strips trailing bytes outside '0'..'9', e.g. "1.25\r\n" becomes "1.25"; a reply
                // with no digits shrinks to length 0 and triggers another attempt.
                while (0 < _l && (buffer[_l - 1] < 0x30 || 0x39 < buffer[_l - 1]))
                {
                    _l--;
                }
                if (0 < _l)
                {
                    string svalue = Encoding.ASCII.GetString(buffer, 0, _l);
                    if (!String.IsNullOrEmpty(svalue))
                    {
                        string[] wo = svalue.Split(' ');
                        // Split always returns at least one element, so the last word is always
                        // taken; "X 1.25" yields "1.25".
                        if (0 < wo.Length)
                        {
                            svalue = wo[wo.Length - 1];
                        }
                        // A failed parse sets m_LastCurrent to 0 and leaves ok false, so the loop
                        // prompts again.
                        ok = Single.TryParse(svalue, NumberStyles.Float, Util.nfi_us, out m_LastCurrent);
                    }
                }
            }
            return m_LastCurrent;
        }

        /// <summary>
        /// Same retry, trimming and parsing as _ReadI, applied to the voltage readback.
        /// </summary>
        public override float _ReadU()
        {
            m_LastVoltage = 0f;
            bool ok = false;
            int _counter = 0;
            while (!ok && _counter < 10)
            {
                _counter++;
                SB.Length = 0;
                SB.Append("VOUT?");
                byte[] buffer;
                int _l = m_Adapter._PromptRead(Encoding.ASCII.GetBytes(SB.ToString()), out buffer);
                if (buffer is null)
                {
                    return m_LastVoltage;
                }
                while (0 < _l && (buffer[_l - 1] < 0x30 || 0x39 < buffer[_l - 1]))
                {
                    _l--;
                }
                if (0 < _l)
                {
                    string svalue = Encoding.ASCII.GetString(buffer, 0, _l);
                    if (!String.IsNullOrEmpty(svalue))
                    {
                        string[] wo = svalue.Split(' ');
                        if (0 < wo.Length)
                        {
                            svalue = wo[wo.Length - 1];
                        }
                        ok = Single.TryParse(svalue, NumberStyles.Float, Util.nfi_us, out m_LastVoltage);
                    }
                }
            }
            return m_LastVoltage;
        }


        public override void _WriteU(double volt)
        {
            SB.Length = 0;
            SB.Append("VSET ");
            // Four decimals in US format: 12.5 V is sent as "VSET 12.5000"; this method appends no
            // terminator.
            SB.Append(volt.ToString("0.0000", Util.nfi_us));
            m_Adapter._Write(Encoding.ASCII.GetBytes(SB.ToString()), 0, SB.Length);
        }

        public override void _WriteI(double amps)
        {
            SB.Length = 0;
            SB.Append("ISET ");
            // Four decimals in US format: 0.25 A is sent as "ISET 0.2500".
            SB.Append(amps.ToString("0.0000", Util.nfi_us));
            m_Adapter._Write(Encoding.ASCII.GetBytes(SB.ToString()), 0, SB.Length);
        }
    }
}

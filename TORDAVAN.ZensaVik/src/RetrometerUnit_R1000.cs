namespace TORDAVAN.ZensaVik
{
    using System;
    using System.Globalization;
    using System.Reflection;
    using System.Text;

    using log4net;

    using TORDAVAN.General;

    using Tools.General;
    using Tools.General.IOAdapter;

    /// <summary>
    /// At the moment we have 2 types of retrometers
    /// One with 3 heads only usable in photometer mode and one "universal" retrometer with lamp and 
    /// motor driven optic. This motorized retrometer is usable in photometer mode
    /// and in retrometer mode checking retroreflecting materials for cars and warning signs.
    /// The real difference here is only in the cabling! because both retrometers
    /// use the same parameter setting commandset because both types of retrometers are 
    /// always start into photometer mode with the core parameters: HeadNr, LampON, Aperture, Filter, Exponent(Range), Motor
    /// </summary>
    public class RetrometerUnit_R1000 : RetrometerUnit
    {
        /// <summary>
        /// A command byte is built from the range code (0 to 3) plus the head bit (0x10 or 0x20)
        /// plus the lamp-off bit (0x40); e.g. range 2, head 3, lamp off gives 0x62.
        /// </summary>
        protected const byte RetrometerUnit1000_Head1 = 0;
        protected const byte RetrometerUnit1000_Head2 = 0x10;
        protected const byte RetrometerUnit1000_Head3 = 0x20;

        protected const byte RetrometerUnit1000_LampON = 0;
        protected const byte RetrometerUnit1000_LampOff = 0x40;

        /// <summary>
        /// The R1000 uses always a range, measure resolution down to 0.01
        /// </summary>
        protected override float DefaultMaxMantisse => 199.9f;

        public RetrometerUnit_R1000(IOAdapter adapter)
            : base(adapter)
        {
            // Head 1 is the default until _SetCali selects another.
            m_HeadNr = 1;       // the RetrometerUnit McCP must be switched always to the 1st head.
        }
        #region get Result

        /// <summary>
        /// Result will return a floatingpoint value including a potential offset and taking the photometers scale factor into consideration
        /// </summary>
        /// <returns></returns>
        public override Tools.General.Result _GetResult(MeasureParameter measureParameter = null)
        {
            _SetElapsedMilliseconds();

            // Results: E=sff.fffEsrrr\r
            // It's allways terminated with the LF charakter. This LF character is the EndOfMessage-Char from the ELVIFEN
            // and terminated the read.
            m_RecvLength = m_Adapter._ReadintoBuffer(m_RecvBuffer, 128);
            if (m_DoWriteLog)
            {
                Log.DebugFormat("Retro H:{0} L:{1}", m_HeadNr, m_RecvLength.ToString());
            }

            if (0 < m_RecvLength)
            {
                var svalue = Encoding.ASCII.GetString(m_RecvBuffer, 0, m_RecvLength);
                if (m_DoWriteLog)
                {
                    Log.DebugFormat("Retro >>{0}<<", svalue);
                }
                var ind = svalue.IndexOf('E');
                // The 'E' must not be the first character, so a reply without a mantissa yields
                // null.
                if (0 < ind)
                {
                    // Parse failures are ignored and leave a value of 0. At most three characters
                    // (sign plus two digits) are taken as the exponent.
                    Single.TryParse(svalue.Substring(0, ind), NumberStyles.Float, Util.nfi_us, out var mantisse);
                    ind++;  // jump over code position
                    Int32.TryParse(svalue.Substring(ind, Math.Min(3, svalue.Length - ind)), NumberStyles.Integer, Util.nfi_us, out var exponent);
                    m_Eval = _m_CheckValue(mantisse, exponent);
                    return new ResultValue(1, ResultDistance, m_ResultUnit, m_Eval, m_InvalidE);
                }
                return null;
            }

            return new ResultValue(28, ResultDistance, m_ResultUnit, 0, false);
        }
        #endregion

        public override void _SetCali(int head,
            TORDAVAN.General.Result.ResultUnit unit,
            int speed,
            int waitAfterLampONsecs)
        {
            base._SetCali(head, unit, speed, waitAfterLampONsecs);
            WaitAfterLampONsecs = waitAfterLampONsecs;

            // Heads outside 1 to 3 fall back to head 1.
            if (0 < head && head <= 3)
            {
                m_HeadNr = head;
            }
            else
            {
                m_HeadNr = 1;
            }
        }

        #region switch on/off lamp and Head
        /// <summary>
        /// Sends one byte only when the lamp state changes, keeping the last range and head so
        /// those settings stay as they are. The last lamp state is updated only if a byte was
        /// actually written.
        /// </summary>
        protected override bool _SwitchLamp(bool lampON)
        {
            m_LampON = lampON;
            if (m_LampON != m_LastLampON)
            {
                byte bcode;
                switch (m_LastRange)
                {
                    default:
                        bcode = RetrometerUnit_MB0;
                        break;
                    case 1:
                        bcode = RetrometerUnit_MB1;
                        break;
                    case 2:
                        bcode = RetrometerUnit_MB2;
                        break;
                    case 3:
                        bcode = RetrometerUnit_MB3;
                        break;
                }
                switch (m_LastHeadNr)
                {
                    case 2:
                        bcode += RetrometerUnit1000_Head2;
                        break;
                    case 3:
                        bcode += RetrometerUnit1000_Head3;
                        break;
                }
                if (m_LampON)
                {
                    bcode += RetrometerUnit1000_LampON;
                }
                else
                {
                    bcode += RetrometerUnit1000_LampOff;
                }
                bytarr0[0] = bcode;

                if (m_Adapter != null)
                {
                    m_Adapter._Write(bytarr0, 0, 1);
                    m_LastLampON = m_LampON;
                }
                return true;
            }

            return false;
        }
        #endregion

        #region device specific methods

        protected override bool _SetDeviceRange(int exponent)
        {
            // The range counts down from the highest exponent, so range 0 corresponds to
            // m_MaxExponent and only four ranges (0 to 3) are valid.
            int range = m_MaxExponent - exponent;

            if (range < 0 || 3 < range)
            {
                return false;
            }

            // Nothing is sent when head, lamp and range already match the last command byte.
            if ((m_LastHeadNr == m_HeadNr) && (m_LampON == m_LastLampON) && (range == m_LastRange))
            {
                return true;
            }

            byte bcode;
            switch (range)
            {
                default:
                    bcode = RetrometerUnit_MB0;
                    break;
                case 1:
                    bcode = RetrometerUnit_MB1;
                    break;
                case 2:
                    bcode = RetrometerUnit_MB2;
                    break;
                case 3:
                    bcode = RetrometerUnit_MB3;
                    break;
            }
            switch (m_HeadNr)
            {
                case 2:
                    bcode += RetrometerUnit1000_Head2;
                    break;
                case 3:
                    bcode += RetrometerUnit1000_Head3;
                    break;
            }
            if (m_LampON)
            {
                bcode += RetrometerUnit1000_LampON;
            }
            else
            {
                bcode += RetrometerUnit1000_LampOff;
            }
            bytarr0[0] = bcode;

            m_Adapter?._Write(bytarr0, 0, 1);

            m_LastRange = range;
            m_LastLampON = m_LampON;
            m_LastHeadNr = m_HeadNr;

            // The base class is updated only after the device byte is sent and the cached state is
            // stored.
            base._SetDeviceRange(exponent);
            return true;
        }
        #endregion

        #region logging
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
    }
}

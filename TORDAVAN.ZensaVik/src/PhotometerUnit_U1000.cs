/*
 * Reads a measurement value together with an optional temperature and returns both in one result.
 * Sets the measuring range as a single byte (0..7), plus 16 when the attenuator is on.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using log4net;
using Tools.General;
using Tools.General.IOAdapter;
using TORDAVAN.General;
using static TORDAVAN.General.Result;

namespace TORDAVAN.ZensaVik
{
    public class PhotometerUnit_U1000 : PhotometerUnit
    {
        /// <summary>
        /// Range-change waits below are 500 for a normal change and 1500 for the lowest range, the
        /// same for fast and slow speed.
        /// </summary>
        protected override float DefaultMaxMantisse
        {
            get { return 1.9999f; }
        }

        //make splitter available in const function
        private char[] Splitter = { ',', '\0' };

        public PhotometerUnit_U1000(Tools.General.IOAdapter.IOAdapter myAdapter) : base(myAdapter)
        {
        }

        protected override float DefaultWaitAfterNormalRangeChangeFast
        {
            get { return 500.0f; }
        }

        protected override float DefaultWaitAfterLowestRangeChangeFast
        {
            get { return 1500.0f; }
        }

        protected override float DefaultWaitAfterNormalRangeChangeSlow
        {
            get { return 500.0f; }
        }

        protected override float DefaultWaitAfterLowestRangeChangeSlow
        {
            get { return 1500.0f; }
        }

        /// <summary>
        /// Does a single read. Field 0 holds "mantissaEexponent" and field 1 an optional
        /// temperature ending in 'C'. Returns PHT_SENSORERROR when nothing arrived and null when
        /// field 0 has no 'E' after its first character.
        /// </summary>
        public override Result _GetResult(MeasureParameter measureParameter = null)
        {
            _SetElapsedMilliseconds();
            m_RecvLength = m_Adapter._ReadintoBuffer(m_RecvBuffer, 128);
            if (0 < m_RecvLength)
            {
                string answer = Encoding.ASCII.GetString(m_RecvBuffer, 0, m_RecvLength);
                string[] charr = answer.Split(Splitter, 5);

                int indexE = charr[0].IndexOf('E');
                if (0 < indexE)
                {
                    float mantissa;
                    float.TryParse(charr[0].Substring(0, indexE), System.Globalization.NumberStyles.Float, Tools.General.Util.nfi_us, out mantissa);
                    indexE++;

                    int exponent;
                    // The exponent is the rest of field 0. For "1.2345E3" the mantissa is 1.2345
                    // and the exponent 3; a failed parse leaves 0.
                    int.TryParse(charr[0].Substring(indexE, charr[0].Length - indexE), System.Globalization.NumberStyles.Integer, Tools.General.Util.nfi_us, out exponent);
                    float temp = 0.0f;

                    // A second field such as "25.3C" gives 25.3. When the field or its 'C' is
                    // missing, the temperature stays 0.
                    if (1 < charr.Length)
                    {
                        int indC = charr[1].IndexOf('C');
                        if (0 <= indC)
                            float.TryParse(charr[1].Substring(0, indC), System.Globalization.NumberStyles.Float, Tools.General.Util.nfi_us, out temp);
                    }

                    // The value goes through _m_CheckValue only; unlike the S1000 and S1600
                    // readers, it is not passed to _m_CalibrateValue.
                    m_Eval = _m_CheckValue(mantissa, exponent);
                    int status = (int)ProtocolConstants.Status.PHT_MEASUREMENT_OK;
                    return new ResultLumenTemp(status, ResultDistance, m_ResultUnit,
                                               m_Eval, temp);
                }
                return null;
            }

            return new ResultLumenTemp((int)ProtocolConstants.Status.PHT_SENSORERROR, ResultDistance, m_ResultUnit, 0, 0);
        }

        protected override bool _SetDeviceRange(int exponent)
        {
            // With m_MaxExponent 4, an exponent of 1 gives range 3, sent as 19 when m_Attenuator
            // is set. Ranges outside 0..7 return false.
            int range = m_MaxExponent - exponent;
            if ((range < 0) || (7 < range))
                return false;

            // no change required?
            if (range == m_LastRange)
                return true;

            byte code = (byte)range;

            if (m_Attenuator)
                code += 16;

            bytarr0[0] = code;
            if (m_Adapter != null)
                m_Adapter._Write(bytarr0, 0, 1);
            m_LastRange = range;
            base._SetDeviceRange(exponent);
            return true;
        }
    }
}

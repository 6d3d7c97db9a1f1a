/*
 * Reads value-only "mantissaEexponent" messages and returns value results, or point results when
 * the caller supplies the angles. Settings go out as one command byte that combines unit, head and
 * speed bits in headByte with the range in rangeByte. Either setter therefore resends the other's
 * part unchanged.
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
    public class PhotometerUnit_S1000 : PhotometerUnit
    {
        private const byte PhotometerUnit_Cal_1 = 16;
        private const byte PhotometerUnit_Cal_2 = 17;
        private const byte PhotometerUnit_Cal_3 = 18;
        private const byte PhotometerUnit_Cal_4 = 19;
        private const byte PhotometerUnit_Cal_5 = 20;
        private const byte PhotometerUnit_Cal_6 = 21;

        /// <summary>
        /// The two parts never overlap: rangeByte is 0..7, and headByte uses only the bits 16, 32
        /// and 128. Adding them is the same as combining the bits.
        /// </summary>
        private byte headByte;
        private byte rangeByte;

        public PhotometerUnit_S1000(Tools.General.IOAdapter.IOAdapter myAdapter) : base(myAdapter)
        {
        }

        /// <summary>
        /// Does a single read. Returns PHT_SENSORERROR when no adapter is set or nothing arrived,
        /// and null when the text has no 'E' after its first character.
        /// </summary>
        public override Result _GetResult(MeasureParameter measureParameter = null)
        {
            _SetElapsedMilliseconds();

            m_RecvLength = 0;
            if (m_Adapter != null)
                m_RecvLength = m_Adapter._ReadintoBuffer(m_RecvBuffer, 128);
            float mantisse;
            if (0 < m_RecvLength)
            {
                string answer = Encoding.ASCII.GetString(m_RecvBuffer, 0, m_RecvLength);
                int indexE = answer.IndexOf('E');

                if (0 < indexE)
                {
                    string strMant = answer.Substring(0, indexE);
                    indexE++;
                    // The exponent is taken as at most three characters after 'E'.
                    string strCode = answer.Substring(indexE, Math.Min(3, answer.Length - indexE));

                    int exponent;
                    // For "1.234E-02\r" the exponent text is "-02", giving -2. A failed parse
                    // leaves 0 in the mantissa or exponent.
                    float.TryParse(strMant, System.Globalization.NumberStyles.Float, Tools.General.Util.nfi_us, out mantisse);
                    int.TryParse(strCode, System.Globalization.NumberStyles.Integer, Tools.General.Util.nfi_us, out exponent);

                    m_Eval = _m_CheckValue(mantisse, exponent);
                    m_Eval = _m_CalibrateValue(m_Eval);

                    return new ResultValue((int)ProtocolConstants.Status.PHT_MEASUREMENT_OK, ResultDistance, m_ResultUnit, m_Eval, m_InvalidE);
                }

                return null;
            }

            return new ResultValue((int)ProtocolConstants.Status.PHT_SENSORERROR, ResultDistance, m_ResultUnit, 0, false);
        }

        /// <summary>
        /// Wraps the value result in a point at the caller's positions and sends it to _SetScanData
        /// with InvalidE as the second argument and 0 as the time. Null from an undecodable message
        /// is passed on.
        /// </summary>
        public override Result _GetResult(float hpos, float vpos)
        {
            ResultValue rv0 = _GetResult() as ResultValue;

            if (rv0 == null)
                return null;
            ResultPoint rp = new ResultPoint(rv0.Status, rv0.Distance, rv0.Unit, hpos, vpos, rv0.E, rv0.InvalidE);

            _SetScanData(rp, rv0.InvalidE, 0);

            return rp;
        }


        public override void _SetCali(int head, TORDAVAN.General.Result.ResultUnit unit, int speed, int waitAfterLampONsecs)
        {
            base._SetCali(head, unit, speed, waitAfterLampONsecs);

            // Rebuilt from zero on every call. For example, cd/m² (16), head 2 (32) and speed 1
            // (128) give 176, and the current rangeByte is added when sending.
            headByte = 0;
            //set code
            if (unit == ResultUnit.RU_CD_M2)
                headByte += 0b_0001_0000;

            if (head == 2)
                headByte += 0b_0010_0000;

            // LxEco Speed
            if (speed == 1)
                headByte += 0b_1000_0000;

            bytarr0[0] = (byte)(headByte + rangeByte);
            if (m_Adapter != null)
                m_Adapter._Write(bytarr0, 0, 1);
            m_LastHeadNr = head;
        }

        protected override bool _SetDeviceRange(int exponent)
        {
            // With m_MaxExponent 6, an exponent of 4 gives range 2, sent as headByte + 2. Ranges
            // outside 0..7 return false and change nothing.
            int range = m_MaxExponent - exponent;
            if ((range < 0) || (7 < range))
                return false;

            // no change required?
            if (range == m_LastRange)
                return true;

            rangeByte = (byte)range;
            bytarr0[0] = (byte)(headByte + rangeByte);
            if (m_Adapter != null)
                m_Adapter._Write(bytarr0, 0, 1);
            m_LastRange = range;

            base._SetDeviceRange(exponent);
            return true;
        }
    }
}

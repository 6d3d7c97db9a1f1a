/*
 * Reads comma-separated measurement messages, decodes only the value in the first field, and
 * reports it as a point at 0,0 with an overload flag for the scan data. The command byte packs the
 * unit (16), the head number 1..4 as (head - 1) << 5, the speed (128) and the range 0..7. The two
 * halves are kept in m_Code_UnitChannelSpeed and m_Code_Range, so _SetCali and _SetDeviceRange
 * each resend the other's part.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using log4net;
using TORDAVAN.General;
using Tools.General;
using Tools.General.IOAdapter;

using static TORDAVAN.General.Result;

/*
#--------------------------------------------------------------------
Code Modus Head Trigger range           
byt
#--------------------------------------------------------------------
 0      Msg_Send                             128
 1      Msg_S                                128

#--------------------------------------------------------------------

16      Lv                       212
32      x                        212
48      x                        212
64      x                        212
80      x                        212

144     Lv               slow   1000    
160     x                slow   1000
176     x                slow   1000 
192     x                slow   1000
208     x                slow   1000

#--------------------------------------------------------------------
Measuring Range:
0
Example    Code: 160  7
#--------------------------------------------------------------------
*/
namespace TORDAVAN.ZensaVik
{
    public class PhotometerUnit_S1600 : PhotometerUnit
    {
        //constants to read and write to the device
        private const byte PhotometerS1600_Unit = 0b_0001_0000;
        private const byte PhotometerS1600_Head  = 0b_0010_0000;
        private const byte PhotometerS1600_Speed = 0b_1000_0000;
        /// <summary>
        /// Both halves start at 0, so a range set before any calibration goes out with no unit,
        /// head or speed bits.
        /// </summary>
        private byte m_Code_Range;
        private byte m_Code_UnitChannelSpeed;

        /// <summary>
        /// 16383 / 1000 = 16.383, the limit above which _GetResult flags an overload.
        /// </summary>
        protected override float DefaultMaxMantisse
        {
            get { return 16383.0f / 1000.0f; }
        }
        //make splitter available in const function
        private char[] Splitter = { ',', '\0' };

        public PhotometerUnit_S1600(Tools.General.IOAdapter.IOAdapter myAdapter) : base(myAdapter)
        {
            m_Code_Range = 0;
            m_Code_UnitChannelSpeed = 0;
        }

        public override Result _GetResult(MeasureParameter measureParameter = null)
        {
            // Data could be -89.5,-92.4,   0.0,   0.0,  1
            //                 -36.0,-61.1,-70.4,+ 3.75,-35.142,0, 9

            bool overloadMantisse = false;
            m_RecvLength = 0;

            int loop = 0;
            _SetElapsedMilliseconds();
            // Up to three reads, appended, until at least 14 bytes arrive; fewer bytes are still
            // decoded.
            byte[] chunk = new byte[128];
            // Unlike PhotometerUnit_G2, these reads accumulate. Each chunk is appended after the
            // bytes already held, and the read size shrinks to 128 - m_RecvLength, so the total
            // stays within 128.
            while (m_RecvLength < 14 && loop < 3)
            {
                int n = m_Adapter._ReadintoBuffer(chunk, 128 - m_RecvLength);
                if (0 < n)
                {
                    Array.Copy(chunk, 0, m_RecvBuffer, m_RecvLength, n);
                    m_RecvLength += n;
                }
                loop++;
            }

            if (0 < m_RecvLength)
            {
                // remove trailing control characters
                while (0 < m_RecvLength && m_RecvBuffer[m_RecvLength - 1] < ' ')
                    m_RecvLength--;

                string answer = Encoding.ASCII.GetString(m_RecvBuffer, 0, m_RecvLength);

                // split answer into head and tail
                string[] charr = answer.Split(Splitter, 5);

                // process only the first part
                int indexE = charr[0].IndexOf('E');
                // Missing 'E', or an 'E' at the start, returns null. Any other fields in the
                // message are ignored.
                if (0 < indexE)
                {
                    string strMant = charr[0].Substring(0, indexE);
                    // The exponent is taken as at most three characters after 'E'.
                    string strCode = charr[0].Substring(indexE + 1, Math.Min(3, charr[0].Length - indexE - 1));

                    float mantissa;
                    int exponent;
                    // For "1.5E+02" the mantissa is 1.5 and the exponent text "+02" gives 2.
                    // Failed parses leave 0.
                    float.TryParse(strMant, System.Globalization.NumberStyles.Float, Tools.General.Util.nfi_us, out mantissa);
                    int.TryParse(strCode, System.Globalization.NumberStyles.Integer, Tools.General.Util.nfi_us, out exponent);

                    m_Eval = _m_CheckValue(mantissa, exponent);
                    m_Eval = _m_CalibrateValue(m_Eval);
                    // The overload test is a plain comparison with the maximum; there is no offset
                    // marker here.
                    overloadMantisse = (m_MaxMantisse < mantissa);

                    // This device reports no angles, so the point is always at 0,0 and the scan
                    // time passed on is 0.
                    ResultPoint rp = new ResultPoint((int)ProtocolConstants.Status.PHT_MEASUREMENT_OK,
                                                     ResultDistance, m_ResultUnit,
                                                     0, 0, m_Eval, m_InvalidE);

                    _SetScanData(rp, overloadMantisse, 0);
                    return rp;
                }
                return null;
            }

            // Nothing was read: the error point carries the previous m_Eval.
            return new ResultPoint((int)ProtocolConstants.Status.PHT_SENSORERROR,
                               ResultDistance, m_ResultUnit, 0, 0, m_Eval, false);
        }

        /// <summary>
        /// For head 3 in cd/m² at speed 1 the code is 16 + (2 &lt;&lt; 5) + 128 = 208, plus the
        /// stored range. A head outside 1..4 adds no head bits and leaves m_LastHeadNr unchanged,
        /// and only speed 1 sets the speed bit.
        /// </summary>
        public override void _SetCali(int head, TORDAVAN.General.Result.ResultUnit unit, int speed, int waitAfterLampONsecs)
        {
            base._SetCali(head, unit, speed, waitAfterLampONsecs);

            //set byte code
            byte code = 0;
            if (unit == ResultUnit.RU_CD_M2)
                code += PhotometerS1600_Unit;

            if (0 < head && head <= 4)
            {
                byte head_cod = (byte)(((head - 1)) << 5);
                code += head_cod;
                m_LastHeadNr = head;
            }

            // Speed
            if (speed == 1)
                code += PhotometerS1600_Speed;

            // Stored without the range so that _SetDeviceRange can add a new range to it later.
            m_Code_UnitChannelSpeed = code;

            code += m_Code_Range;
            bytarr0[0] = code;
            m_Adapter._Write(bytarr0, 0, 1);
        }

        protected override bool _SetDeviceRange(int exponent)
        {
            // With m_MaxExponent 5, an exponent of 2 gives range 3; after calibrating head 1 in Lx
            // at speed 1, the byte sent is 128 + 3 = 131. Ranges outside 0..7 return false and
            // nothing is sent.
            int range = m_MaxExponent - exponent;
            if ((range < 0) || (7 < range))
                return false;

            // no change required?
            if (range == m_LastRange)
                return true;

            byte code = (byte)range;

            m_Code_Range = code;

            code += m_Code_UnitChannelSpeed;
            bytarr0[0] = code;

            if (m_Adapter != null)
                m_Adapter._Write(bytarr0, 0, 1);
            m_LastRange = range;

            base._SetDeviceRange(exponent);
            return true;
        }
    }
}

/*
 * Reads measurement messages from a photometer through an IO adapter and turns each one into a
 * positioned result. It also sends single command bytes that select calibration, trigger step and
 * measuring range. _GetResult reads until at least 29 bytes arrive (at most three reads) and
 * strips trailing control characters. _Decode then parses a mantissa/exponent value and two angle
 * fields, maps the angles by the configured sensor type and inversion, and hands the point to the
 * base scan-data handling. _SetCali, _SetStep and _SetDeviceRange each write one byte through the
 * shared bytarr0 buffer. _SetStep and _SetDeviceRange skip the write when their stored step/axis
 * or range already matches, so those fields must mirror what the device last received.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Reflection;

using log4net;

using Tools.General;
using Tools.General.IOAdapter;

using TORDAVAN.General;
using static TORDAVAN.General.Result;

namespace TORDAVAN.ZensaVik
{
    public class PhotometerUnit_G2 : PhotometerUnit
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        //constants to read and write to the device
        private const byte PhotometerUnit_SpeedSlow = 8;
        /// <summary>
        /// Calibration command bytes. _SetCali picks one by head and unit, then adds
        /// PhotometerUnit_SpeedSlow (8) for slow speed, so Cal_1 in slow mode goes out as 16 + 8 =
        /// 24.
        /// </summary>
        private const byte PhotometerUnit_Cal_1 = 16;
        private const byte PhotometerUnit_Cal_2 = 17;
        private const byte PhotometerUnit_Cal_3 = 18;
        private const byte PhotometerUnit_Cal_4 = 19;
        private const byte PhotometerUnit_Cal_5 = 20;
        private const byte PhotometerUnit_Cal_6 = 21;
        /// <summary>
        /// Trigger codes are a base (32 for X, 36 for Y) plus one of the two-bit step values below.
        /// For example, Y with dyn0.05 is 36 + 2 = 38, so X codes stay within 32..35 and Y codes
        /// within 36..39.
        /// </summary>
        private const byte PhotometerUnit_Trigger_X_CodeBase = 32;
        private const byte PhotometerUnit_Trigger_Y_CodeBase = 36;
        private const byte PhotometerUnit_Trigger_static = 0b_0;
        private const byte PhotometerUnit_Trigger_dyn025 = 0b_1;
        private const byte PhotometerUnit_Trigger_dyn005 = 0b_10;
        private const byte PhotometerUnit_Trigger_dyn001 = 0b_11;
        //attribut in header for the overload indicator
        private const float OverloadMantisse = 40.0f;
        //the header of a correct result message is as least 29 bytes long
        private const float MinMessageLength = 29f;

        //for automatic detection of full angle
        private bool Hover270 = false;
        /// <summary>
        /// Per-axis state for the Automatic sensor type. It is set when a reading exceeds 270,
        /// cleared when a reading drops below 90, and kept in between, so a reading of 200 is
        /// shifted by -360 only if that axis last came from above 270.
        /// </summary>
        private bool Vover270 = false;

        /// <summary>
        /// _Decode treats only Automatic and P0P360 specially; PM360, PM180 and ASdefault leave the
        /// parsed angles unchanged. ASdefault is 0, which the constructor uses to skip logging.
        /// </summary>
        public enum AngleSensorType
        {
            ASdefault = 0,
            Automatic,
            PM360,
            PM180,
            P0P360
        }


        /// <summary>
        /// Applied in _Decode after the sensor-type mapping, negating the final angle. Set through
        /// _SetInvertXY.
        /// </summary>
        protected bool m_InvertX = false;
        protected bool m_InvertY = false;
        protected AngleSensorType m_AngleSensor = AngleSensorType.PM360;

        /// <summary>
        /// Last step size and axis written by _SetStep. They start at 0 and horizontal, so a first
        /// call of _SetStep(false, 0) sends nothing.
        /// </summary>
        private int m_ActiveStepSize = 0;
        private bool m_ActiveVertical = false;

        /// <summary>
        /// 16383 / 1000 = 16.383. _Decode treats a mantissa of 40 or more as an overload marker
        /// only while MaxMantisse stays below 40.
        /// </summary>
        protected override float DefaultMaxMantisse
        {
            get { return 16383.0f / 1000.0f; }
        }

        //make splitter available in const function
        private char[] Splitter = { ',', '\0' };

        public PhotometerUnit_G2(Tools.General.IOAdapter.IOAdapter myAdapter, AngleSensorType anglesensor = AngleSensorType.PM360) :
            base(myAdapter)
        {
            m_ActiveStepSize = 0;
            Hover270 = false;
            Vover270 = false;

            m_AngleSensor = anglesensor;
            // m_AngleSensor compares as its enum value, so only ASdefault (0) is not logged.
            if (0 < m_AngleSensor)
                Log.InfoFormat("AngleSensor Type={0}", m_AngleSensor);
        }

        /// <summary>
        /// Returns a PHT_MEASUREMENT_OK point from _Decode, null when the text can't be decoded, or
        /// a PHT_SENSORERROR point when no byte was read.
        /// </summary>
        public override Result _GetResult(MeasureParameter measureParameter = null)
        {
            // Reset so the read loop below always runs at least once.
            m_RecvLength = 0;

            int loop = 0;
            _SetElapsedMilliseconds();
            int elapsedMilliseconds = 0;
            // Time since the scan timer started, or 0 without a timer. In time scans _Decode uses
            // it as the x position, and it is also passed on with the scan data.
            if (scanTimer != null)
                elapsedMilliseconds = (int)scanTimer.ElapsedMilliseconds;

            // Each pass reads into the start of m_RecvBuffer and m_RecvLength takes that call's
            // count instead of adding to it, so after three short reads the last count is decoded.
            while (m_RecvLength < MinMessageLength && loop < 3)
            {
                m_RecvLength = m_Adapter._ReadintoBuffer(m_RecvBuffer, 128);
                loop++;
            }

            if (0 < m_RecvLength) // data received
            {
                // remove trailing control characters
                while (0 < m_RecvLength && m_RecvBuffer[m_RecvLength - 1] < ' ')
                    m_RecvLength--;

                // Trailing CR, LF and other bytes below space were dropped above, so the last
                // field ends with its digits.
                string answer = Encoding.ASCII.GetString(m_RecvBuffer, 0, m_RecvLength);
                return _Decode(answer, elapsedMilliseconds);
            }

            // Nothing arrived: the error point sits at 0,0 and carries the previous m_Eval.
            return new ResultPoint((int)ProtocolConstants.Status.PHT_SENSORERROR,
                                   ResultDistance, m_ResultUnit,
                                   0f, 0f, m_Eval, false);
        }

        /// <summary>
        /// Expects comma- or NUL-separated fields: field 0 is "mantissaEexponent" and fields 2 and
        /// 3 are the horizontal and vertical angles; field 1 is not read. Splitting into at most
        /// five keeps any further text inside field 4. For example, "1.250E-2,x,-12.34,5.00" gives
        /// value 1.25 with exponent -2, x = -12.34 and y = 5.
        /// </summary>
        private Result _Decode(string recvStr, int elapsedMsecs)
        {
            if (string.IsNullOrEmpty(recvStr))
                return null;

            float xpos = 0;
            float ypos = 0;

            // split answer into head and tail
            string[] charr = recvStr.Split(Splitter, 5);

            // indexE <= 0 rejects both a missing 'E' and an 'E' with no mantissa before it, and
            // fewer than four fields also returns null.
            int indexE = charr[0].IndexOf('E');
            if (indexE <= 0 || charr.Length < 4)
                //code is not complete and code cannot be extracted
            {
                // invalid result
                return null;
            }

            // decode result
            float mantisse;
            int exponent;
            bool hposNeg = false;
            bool vposNeg = false;
            bool overloadOffset = false;

            // If the mantissa doesn't parse it stays 0. With MaxMantisse 16.383, a mantissa of
            // 41.250 is read as the overload marker and becomes 1.250 with overloadOffset set.
            if (float.TryParse(charr[0].Substring(0, indexE), System.Globalization.NumberStyles.Float, Tools.General.Util.nfi_us, out mantisse))
            {
                // Overload check
                if (MaxMantisse < OverloadMantisse && OverloadMantisse <= mantisse)
                {
                    overloadOffset = true;
                    mantisse -= OverloadMantisse;
                }
            }

            // Skip past 'E'; the exponent is the rest of field 0, and an unparseable exponent
            // leaves 0.
            indexE++;
            int.TryParse(charr[0].Substring(indexE, charr[0].Length - indexE), System.Globalization.NumberStyles.Integer, Tools.General.Util.nfi_us, out exponent);

            // The raw mantissa/exponent pair goes through _m_CheckValue first, and its result
            // through _m_CalibrateValue. The mantissa used for the overload test below is the one
            // after the 40 offset was removed.
            m_Eval = _m_CheckValue(mantisse, exponent);
            m_Eval = _m_CalibrateValue(m_Eval);
            // An overload is flagged when the device marked it with the offset, or when the
            // mantissa after removing the offset is above the maximum.
            bool overloadMantisse = overloadOffset || m_MaxMantisse < mantisse;

            // In a time scan, x is the elapsed time at read time, y is 0, and the angle fields are
            // not parsed.
            if (m_TimeScan)
            {
                xpos = elapsedMsecs; // x is time
                ypos = 0;
            }
            else
            {
                // Norm values are -90° .. +90°
                // Full values are -180° .. + 180°
                // Divided values are 0 .. 360°
                //
                // I need an angle sensor that return signed position values in a full +/-180' range
                //
                if (charr[2][0] == '-')
                    hposNeg = true;
                // Signs are read from the text because a field such as "-0.00" parses to 0. The
                // exact-position lookup below still needs to know which side of zero the reading
                // came from.
                if (charr[3][0] == '-')
                    vposNeg = true;

                float.TryParse(charr[2], System.Globalization.NumberStyles.Float, Tools.General.Util.nfi_us, out xpos);
                float.TryParse(charr[3], System.Globalization.NumberStyles.Float, Tools.General.Util.nfi_us, out ypos);

                // In a sweep such as 300 followed by 200, the first reading sets the flag, so they
                // map to -60 and -160 and stay continuous across 180.
                if (m_AngleSensor == AngleSensorType.Automatic)
                {
                    if (xpos < 90.0f)
                    {
                        Hover270 = false;
                    }
                    else if(270 < xpos)
                    {
                        Hover270 = true;
                    }

                    if (Hover270 == true)
                        xpos -= 360.0f;

                    if (ypos < 90.0f)
                    {
                        Vover270 = false;
                    }
                    else if (270 < ypos)
                    {
                        Vover270 = true;
                    }

                    if (Vover270 == true)
                        ypos -= 360.0f;

                }
                else if (m_AngleSensor == AngleSensorType.P0P360)
                {
                    // Angles above 180 are shifted down by 360, so 200 becomes -160 while 180
                    // stays 180.
                    if (180.0 < xpos)
                        xpos -= 360;

                    if (180.0 < ypos)
                        ypos -= 360;
                }

                // Inversion runs after the range mapping, so an Automatic reading of 350 first
                // becomes -10 and then 10.
                if (m_InvertX)
                    xpos = -xpos;

                if (m_InvertY)
                    ypos = -ypos;
            }

            // in case of an overflow, position value could be wrong
            // trust measurement value which dominates
            ResultPoint rp = new ResultPoint((int)ProtocolConstants.Status.PHT_MEASUREMENT_OK,
                                             ResultDistance, m_ResultUnit,
                                             xpos, ypos, m_Eval, m_InvalidE);

            // Only for angle scans with exact positioning. The scanned axis (y when ScanVertical,
            // otherwise x) is rounded to two decimals and replaced by an entry from
            // AngleSensorLookupPos or AngleSensorLookupNeg. The other axis is just rounded.
            if (ScanExactPosition && !m_TimeScan)
            {
                double hpos;
                double vpos;
                double orgpos;
                bool negative;

                if (ScanVertical)
                {
                    vpos = Math.Round(xpos, 2);
                    hpos = orgpos = Math.Round(ypos, 2);
                    negative = vposNeg;
                }
                else
                {
                    hpos = orgpos = Math.Round(xpos, 2);
                    vpos = Math.Round(ypos, 2);
                    negative = hposNeg;
                }

                // The table index is the angle in hundredths, so 12.34 gives 1234 and -0.05 gives
                // -5.
                int _nIndex = (int)Math.Round((hpos * 100));

                // Exactly zero: the text sign and the scan direction choose between
                // AngleSensorLookupPos[0], AngleSensorLookupPos[1] and AngleSensorLookupNeg[0].
                if (_nIndex == 0)
                {
                    if (ScanDirection < 0)
                        if (negative)
                            hpos = AngleSensorLookupPos[0];
                        else
                            hpos = AngleSensorLookupPos[1];
                    else if (negative)
                        hpos = AngleSensorLookupNeg[0];
                    else
                        hpos = AngleSensorLookupPos[0];

                }
                else
                {
                    // For negative angles the index is made positive and moved one step toward
                    // zero when ScanDirection is negative, so -0.05 reads AngleSensorLookupNeg[4]
                    // in that direction and AngleSensorLookupNeg[5] otherwise.
                    if (_nIndex < 0)
                    {
                        _nIndex = -_nIndex;
                        if (ScanDirection < 0)
                            _nIndex--;
                        hpos = AngleSensorLookupNeg[_nIndex];
                    }
                    else
                    {
                        // For positive angles a negative ScanDirection moves the index one step
                        // up, so 0.05 reads AngleSensorLookupPos[6] instead of [5].
                        if (ScanDirection < 0)
                            _nIndex++;
                        hpos = AngleSensorLookupPos[_nIndex];
                    }
                }

                // A table value 0.01 or more away from the rounded reading is only logged; the
                // table value is still used.
                if (0.01 <= Math.Abs(hpos - orgpos))
                {
                    Log.Error($"Possible wrong position value from lookup table {orgpos} -> {_nIndex} -> {hpos}");
                }

                // ResultPointDouble takes x before y, so in vertical scans the corrected value
                // goes back into the y slot, matching the unswapped point.
                ResultPointDouble rp2;
                if (ScanVertical)
                    rp2 = new ResultPointDouble((int)ProtocolConstants.Status.PHT_MEASUREMENT_OK,
                                                ResultDistance, m_ResultUnit,
                                                vpos, hpos, m_Eval, m_InvalidE);
                else
                    rp2 = new ResultPointDouble((int)ProtocolConstants.Status.PHT_MEASUREMENT_OK,
                                                ResultDistance, m_ResultUnit,
                                                hpos, vpos, m_Eval, m_InvalidE);

                // The corrected double point goes only to _SetScanDataDouble. The method still
                // returns rp, built from the unrounded float positions.
                _SetScanDataDouble(rp2, overloadMantisse, elapsedMsecs);
            }
            else
            {
                _SetScanData(rp, overloadMantisse, elapsedMsecs);
            }


            return rp;
        }

        //invert H and V axis
        public virtual void _SetInvertXY(bool invertX, bool invertY)
        {
            m_InvertX = invertX;
            m_InvertY = invertY;
        }
        //select trigger depending on selected stepsize from gui and define the related code byte
        public virtual void _SetStep(bool vertical, int stepsize)
        {
            // The trigger byte is sent only when the step size or the axis changes.
            if (m_ActiveStepSize != stepsize || m_ActiveVertical != vertical)
            {
                byte stepCode;

                if (vertical)
                {
                    stepCode = PhotometerUnit_Trigger_Y_CodeBase;
                }
                else
                {
                    stepCode = PhotometerUnit_Trigger_X_CodeBase;
                }

                // Step sizes 1, 2 and 3 select dyn0.01 (+3), dyn0.05 (+2) and dyn0.25 (+1). Step
                // size 0 or any other value sends the static base code, so horizontal with step
                // size 1 sends 35.
                switch (stepsize)
                {
                    case 0:
                        break;
                    case 1:
                        stepCode += PhotometerUnit_Trigger_dyn001;
                        break;
                    case 2:
                        stepCode += PhotometerUnit_Trigger_dyn005;
                        break;
                    case 3:
                        stepCode += PhotometerUnit_Trigger_dyn025;
                        break;
                    default:
                        break;
                }
                // The stored step and axis are updated only after the write, and the next call
                // compares against them.
                bytarr0[0] = stepCode;
                m_Adapter._Write(bytarr0, 0, 1);

                m_ActiveStepSize = stepsize;
                m_ActiveVertical = vertical;
            }
        }


        /// <summary>
        /// Calls the base first, then sends one code. Head 2 uses Cal_4 (19) for cd/m² and Cal_3
        /// (18) otherwise. Head 3 uses Cal_5 (20). Every other head uses Cal_2 (17) for cd/m² and
        /// Cal_1 (16) otherwise. Any speed above 0 adds 8, so head 2 in cd/m² with speed 1 sends
        /// 27. Without an adapter nothing is sent and m_LastHeadNr is left unchanged.
        /// </summary>
        public override void _SetCali(int head, TORDAVAN.General.Result.ResultUnit unit, int speed, int waitAfterLampONsecs)
        {
            base._SetCali(head, unit, speed, waitAfterLampONsecs);
            if (m_Adapter == null)
                return;

            //set byte code
            byte code = 0;
            switch (head)
            {
                case 2: // Lv
                    {
                        if (unit == ResultUnit.RU_CD_M2)
                            code += PhotometerUnit_Cal_4;
                        else
                            code += PhotometerUnit_Cal_3;
                    }
                    break;
                // Only head 3 assigns _ConvertResultFromLxToCd here. It sets it true for cd/m² and
                // false for any other unit.
                case 3: // Lvabs
                        // the device makes a conversion from Lx to cd/m²,
                        // have to convert back again to Lx to get the original value
                    _ConvertResultFromLxToCd = (unit == ResultUnit.RU_CD_M2);
                    code += PhotometerUnit_Cal_5;
                    break;
                default:
                    {
                        if (unit == ResultUnit.RU_CD_M2)
                            code += PhotometerUnit_Cal_2;
                        else // Lx
                            code += PhotometerUnit_Cal_1;
                    }
                    break;
            }

            // Speed
            if (0 < speed)
                code += PhotometerUnit_SpeedSlow;

            bytarr0[0] = code;
            m_Adapter._Write(bytarr0, 0, 1);
            m_LastHeadNr = head;
        }

        /// <summary>
        /// The device range is counted down from m_MaxExponent, so with m_MaxExponent 5 an exponent
        /// of 3 sends byte 2. Ranges outside 0..7 return false without writing or storing anything.
        /// </summary>
        protected override bool _SetDeviceRange(int exponent)
        {
            int range = m_MaxExponent - exponent;
            if ((range < 0) || (7 < range))
                return false;

            // no change required?
            if (range == m_LastRange)
                return true;

            bytarr0[0] = (byte)range;
            if (m_Adapter != null)
                m_Adapter._Write(bytarr0, 0, 1);
            // Stored even when there is no adapter, so a later call with the same exponent is
            // treated as already set.
            m_LastRange = range;
            // The base is told only when a new range was taken; an unchanged range returns earlier
            // without calling it.
            base._SetDeviceRange(exponent);
            return true;
        }

        /*
        #--------------------------------------------------------------
        Code  Modus  Head      Trigger range    Speed   Margin
        byt
        ##--------------------------------------------------------------
        0     Msg_Send      Measurement data transmission
        1     Msg_S         Meter-Head data transmission

        ##--------------------------------------------------------------
        ###--------------------------------------------------------------
        16     Cal1           L  , 120 mm                      1       212
        17     Cal2           E  , 120 mm                      1       212
        18     Cal4           L  , 200 mm                      1       212
        19     Cal5           E  , 200 mm                      1       212
        20     Cal6       Lvabs  , 120 mm                      1       212

        24     Cal1              L  , 120 mm        slow;        8     1000
        25     Cal2              E  , 120 mm        slow;        8     1000
        26     Cal4              L  , 200 mm        slow;        8     1000
        27     Cal5              E  , 200 mm        slow;        8     1000
        28     Cal6          Lvabs  , 120 mm        slow;        8     1000

        ####--------------------------------------------------------------
        32     Trigger  X  static            1      slow:         8
        33     Trigger  X  dyn0.25           G      slow:         8
        34     Trigger  X  dyn0.05           L      slow:         8
        35     Trigger  X  dyn0.01           P      slow:         8

        36     Trigger  Y  static            1      slow:         8
        37     Trigger  Y  dyn0.25           H      slow:         8
        38     Trigger  Y  dyn0.05           K      slow:         8
        39     Trigger  Y  dyn0.01           O      slow     8

        ##--------------------------------------------------------------
        ###--------------------------------------------------------------
        ####--------------------------------------------------------------
        Measuring Range:
        from 0 = 7 ( Mess-Bereich )
        0
        Example  Code: 8  6
        ####--------------------------------------------------------------
        ###--------------------------------------------------------------
        ##--------------------------------------------------------------

        */
    }
}

#pragma warning disable IDE1006 // Naming Styles
using System;
using System.Linq;
using System.Text;
using TORDAVAN.General;
using System.Threading;
using TORDAVAN.ZensaVik;
using Tools.General.IOAdapter;
using Tools.General;
using log4net;
using System.Reflection;
using System.Windows.Forms.VisualStyles;
using System.Windows.Forms;
using System.Runtime.ExceptionServices;

namespace TORDAVAN.ZensaVik
{
    /// <summary>
    /// Class represents a robot control unit that receives movement commands
    /// on a send adapter and reports its position on a receive adapter.
    /// </summary>
    public class ControlUnit_Roboter: ControlUnit
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const byte CtrlUnit_Ok       = 1;     //Control unit code for 'OK'

        private const byte CtrlUnit_CodeBase = 0;     //Base of code values

        private float m_Speed = 6.0f;    //movement speed
        private float m_Acceleration = 1.0f;  // Beschleunigung für die rampe

        /// <summary>
        /// x position on screen in degrees
        /// </summary>
        private float m_X_pos;   //

        /// <summary>
        /// y position on screen in degrees
        /// </summary>
        private float m_Y_pos;   //
 
        /// <summary>
        /// Epsilon
        /// </summary>
        private const float epsilon = 0.01f;

        /// <summary>
        /// Epsilon when not moving
        /// </summary>
        private const float epsilonNotMoving = 0.001f;

        private long m_LastTimeStamp = 0;

        private IOAdapter m_SendAdapter;

        private char[] Splitter = {',','\0'};


        //--- Constructor -----------------------------------------------------

        /// <summary>
        /// Constructor of class ControlUnit_Roboter.
        /// </summary>
        /// <param name="sndAdapter">IO adapter used to send movement commands.</param>
        /// <param name="rcvAdapter">IO adapter used to receive positions.</param>
        /// <param name="photometerunit">Photometer unit delivering the measured values.</param>
        public ControlUnit_Roboter( IOAdapter sndAdapter, IOAdapter rcvAdapter, PhotometerUnit photometerunit) : base(rcvAdapter, photometerunit)
        {
            this.m_Speed = 6.0f;
            this.m_Acceleration = 1.0f;
            this.m_SendAdapter = sndAdapter;
            this.m_LastTimeStamp = 0;
        }

        /// <summary>
        /// Reads measured result from photometer.
        /// Result parameters were stored in property Eval.
        /// </summary>
        /// <returns>Status code of the result, 99 if no result value was available.</returns>
        public override int _ReadDeviceResult()
        {
            _m_ReadPosition();
            object resultobj = m_photometerUnit._GetResult(null);
            if (resultobj is ResultValue)
            {
                ResultValue result = (ResultValue)resultobj;
                if (result.Status == 1)
                {
                    this.Eval = result.E;
                    this.m_photometerUnit._SetScanData(new ResultPoint(result.Status,result.Distance,result.Unit,this.m_X_pos,this.m_Y_pos,result.E,false),false);
                }
                return result.Status;
            }
            else
            {
                Eval = 0.0f;
                return 99;
            }
        }

        public override int _GoTo(float x, float y)
        {
            // PARAMETERS
            // - x:     Degree in horizontal direction
            // - y:		Degree in vertical direction
            //
            // BEHAVIOUR
            // - The screen moves to the position defined by x und y.

            Running = true;
            PositionDone.Reset();

            _m_moveCGamma(x, y, m_Speed, m_Acceleration);

            // Sentinels far outside any real angle, so the first good reading never counts as
            // unchanged and always goes through the target check below.
            float lastX = 100000000000.0f;
            float lastY = 100000000000.0f;
            bool stable = false;
            int result = 999;
            int cnt = 0;
            while (!stable)
            {
                Thread.Sleep(100);
                result = _m_ReadPosition();
                if(result == 1)
                {
                    // Settled means the reported position changed by less than epsilonNotMoving
                    // since the last change. More than ten such polls in a row (about 1.1 s at 100
                    // ms each) end the wait even if the target was not reached.
                    if((Math.Abs(lastX-m_X_pos)< epsilonNotMoving) && (Math.Abs(lastY-m_Y_pos)< epsilonNotMoving))
                    {
                        cnt++;
                        if(10 < cnt)
                        {
                            stable = true;
                        }
                    }
                    else
                    {
                        cnt=0;
                        lastX = m_X_pos;
                        lastY = m_Y_pos;
                        // A moving reading ends the wait at once if it lies within epsilon (0.01
                        // degree) of the target on both axes.
                        stable = (Math.Abs(x-m_X_pos)<epsilon) && (Math.Abs(y-m_Y_pos)<epsilon);
                    }
                }
                else
                {
                    // Failed reads share the same counter, so more than ten of them in a row end
                    // the wait and the failed status is returned. Any moving reading resets the
                    // count.
                    cnt++;
                    if(10 < cnt)
                    {
                        stable = true;
                    }
                    else
                    {
                        stable = false;
                    }
                }
            }

            // Point data is prepared only from a good final reading. Otherwise the caller gets the
            // failing status.
            if (result == 1)
                _m_PreparePointData();

            Running = false;
            // Waiters on PositionDone are released only after Running is cleared and the point
            // data is prepared.
            PositionDone.Set();
            return result;

        } //_GoTo

        public override int _Scan(float h, float v, float to, float step, bool vertical, int speed, IScanDevice measuredevice)
        {
            /*
            * PARAMETERS
            * - h:     Degree in horizontal direction
            * - v:     Degree in vertical direction
            * - to:    Stop position in degree
            * - step:  Step size in degree
            * - vertical: Scan direction
            *   - false: horizontal scan
            *   - true: vertical scan
            * - speed: Move speed
            */

            int status = _CheckCtrlUnit();
            if (status == 1)
            {
                this.Hstart = h;
                this.Vstart = v;
                this.Vertical = vertical;
                if (this.Vertical)
                {
                    this.ScanStart = v;
                }
                else
                {
                    this.ScanStart = h;
                }
                this.ScanStop = to;
                this.ScanStep = Math.Abs(step);

                float start = this.ScanStart;
                float stop = this.ScanStop;
                if (start < stop)
                {
                    this.Direction = 1;
                }
                else
                {
                    this.Direction = -1;
                }
                float dr = 1.0f;
                // The ramp length comes from HRamp indexed by speed. Out of range speeds fall back
                // to 1 degree.
                if((0 <= speed) && (speed < this.HRamp.Length))
                {
                    dr = this.HRamp[speed];
                }
                // Start and stop are widened by the ramp length against the scan direction, so the
                // robot moves at full speed across the requested range. Example: start 0, stop 10,
                // ramp 2 gives a move from -2 to 12.
                start = start - this.Direction * dr;
                stop = stop + this.Direction * dr;
                this.PositionDone.Reset();

                if (vertical)
                {
                    // _GoTo sets PositionDone when it ends, even though it was reset just above.
                    this._GoTo(h,start);
                }
                else
                {
                    this._GoTo(start,v);
                }
                IScanDevice scandevice;
                if (measuredevice != null)
                {
                    scandevice = measuredevice;
                }
                else
                {
                    scandevice = this.m_photometerUnit;
                }

                if (scandevice != null)
                {
                    scandevice._SetScan(true);
                }
                this.Running = true;
                // Always false here, so the loop runs at least once. Another thread clearing
                // Running lets the loop end at the next good reading.
                bool stop_scan = !this.Running;
                if(this.m_photometerUnit != null)
                {
                    if (vertical)
                    {
                        // The scan move is sent only when a photometer unit is present. Without
                        // one, the loop waits for a position the robot was never told to reach.
                        this._m_moveCGamma(h, stop, speed, m_Acceleration);
                    }
                    else
                    {
                        this._m_moveCGamma(stop, v, speed, m_Acceleration);
                    }
                }
                while(!stop_scan)
                {
                    status = _m_ReadPosition();
                    if(status == 1)
                    {
                        if (scandevice != null)
                        {
                            object resultobj = ((IMeasureDevice)scandevice)._GetResult(null);
                            if (resultobj is ResultValue)
                            {
                                ResultValue result = (ResultValue)resultobj;
                                scandevice._SetScanData(new ResultPoint(result.Status, result.Distance, result.Unit, this.m_X_pos, this.m_Y_pos, result.E, false), false);
                            }
                        }
                        // A good reading ends the scan unless it is still running and the scan
                        // axis is more than epsilon from the widened stop.
                        stop_scan = true;
                        if (this.Running)
                        {
                            if (vertical)
                            {
                                // maybe the roboter haven't reach the destination yet, so wait
                                if(epsilon < Math.Abs(stop-this.m_Y_pos))
                                {
                                    stop_scan = false;
                                }
                            }
                            else
                            {
                                if(epsilon < Math.Abs(stop-this.m_X_pos))
                                {
                                    stop_scan = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Failed reads end the loop only when an abort was requested, so a robot
                        // that stops answering keeps the scan waiting until then.
                        stop_scan = (status == -1);
                    }
                }

                if ((this.m_photometerUnit != null) && (scandevice != null))
                {
                    scandevice._SetScan(false);
                }
                if (status == 1)
                {
                    if (scandevice != null)
                    {
                        // The requested h, v, to and step are passed on, not the widened start and
                        // stop.
                        this.Elist = _m_PrepareScanData(h, v, to, step, vertical, speed, scandevice);
                    }
                    this.ScanDataOK = (this.Elist != null);
                }

                Running = false;
                // Running is cleared before PositionDone is set, so a waiter woken by the event
                // sees the scan as finished.
                PositionDone.Set(); // do not change order of this statement.
            }
            return status;
        } // _Scan

        private int _m_ReadPosition()
        {
            if (!_DoAbort())
            {
                int cnt = 0;
                // Blocks until one read returns at least 35 bytes or an abort is requested. A
                // shorter read is discarded, not appended.
                while (cnt < 35)
                {
                    if (_DoAbort())
                    {
                        return -1;
                    }
                    cnt = m_Adapter._ReadintoBuffer(this.RecvBuffer, 36);
                }
                if (35 <= cnt)
                {
                    String str = Encoding.ASCII.GetString(this.RecvBuffer, 0, cnt);
                    // A frame needs at least three fields: x, y and a hex status. A timestamp
                    // field is also needed before a status is returned.
                    String[] parts = str.Split(Splitter);
                    if (2 < parts.Length)
                    {
                        int no = 0;
                        float r;
                        if ((no < parts.Length) && float.TryParse(parts[no], System.Globalization.NumberStyles.Float, Tools.General.Util.nfi_us, out r))
                        {
                            // Folds angles into -180..180. Example: 270 becomes -90. Only one turn
                            // is removed, so 600 becomes 240.
                            if (180 < r)
                            {
                                r = r - 360;
                            }
                            if (r < -180)
                            {
                                r = r + 360;
                            }
                            this.m_X_pos = r;
                        }
                        else
                        {
                            // An unparsable angle is stored as 0 rather than keeping the previous
                            // position.
                            this.m_X_pos = 0;
                        }
                        no++;
                        if ((no < parts.Length) && float.TryParse(parts[no], System.Globalization.NumberStyles.Float, Tools.General.Util.nfi_us, out r))
                        {
                            if (180 < r)
                            {
                                r = r - 360;
                            }
                            if (r < -180)
                            {
                                r = r + 360;
                            }
                            this.m_Y_pos = r;
                        }
                        else
                        {
                            this.m_Y_pos = 0;
                        }
                        no++;
                        if ((no < parts.Length) && (5 < parts[no].Length) && (parts[no].Substring(0, 2).ToUpper().Equals("0X")))
                        {
                            int stat;
                            // Status is the four hex digits after "0x". Any further characters are
                            // ignored.
                            if (int.TryParse(parts[no].Substring(2, 4).ToUpper(), System.Globalization.NumberStyles.HexNumber, Tools.General.Util.nfi_us, out stat))
                            {
                                no++;
                                if ((no < parts.Length) && (9 < parts[no].Length) && (parts[no].Substring(0, 2).ToUpper().Equals("0X")))
                                {
                                    long timestamp;
                                    // Exactly eight hex digits are read, so a shorter field is
                                    // treated as malformed.
                                    if (long.TryParse(parts[no].Substring(2, 8).ToUpper(), System.Globalization.NumberStyles.HexNumber, Tools.General.Util.nfi_us, out timestamp))
                                    {
                                        long timedelta = timestamp - this.m_LastTimeStamp;
                                        this.m_LastTimeStamp = timestamp;
                                        Console.WriteLine("Time;{0};{1}",timestamp.ToString(),timedelta.ToString());
                                        // The status code is discarded by _CheckCtrlUnit, so every
                                        // complete frame counts as OK.
                                        return this._CheckCtrlUnit(stat);
                                    }
                                }
                            }
                        }
                    }
                }
                // 18 is returned for any short or malformed frame. -1 means an abort was requested
                // and nothing was read.
                return 18;
            }
            else
            {
                return -1;
            }
        } // _m_ReadPosition


        /// <summary>
        /// Retrieves the actual horizontal and vertical position as well as a measured value.
        /// </summary>
        /// <returns>Actual values of horizontal and vertical position and measured value.</returns>
        public override Tools.General.Result _ActualXYM()
        {
            // Uses the last stored position and value without reading the device.
            return new ResultPoint(this.m_Status, this.m_photometerUnit.ScreenDistance, TORDAVAN.General.Result.ResultUnit.RU_Unknown, this.m_X_pos, this.m_Y_pos, this.m_photometerUnit.Eval);
        }


        /// <summary>
        /// Retrieves the actual horizontal and vertical position as well as a measured value.
        /// </summary>
        /// <returns>Actual values of horizontal and vertical position and measured value.</returns>
        public override Tools.General.Result _ReadXYM()
        {
            if(this._ReadDeviceResult() == 1)
            {
                return new ResultPoint(this.m_Status, this.m_photometerUnit.ScreenDistance, TORDAVAN.General.Result.ResultUnit.RU_Unknown, this.m_X_pos,this.m_Y_pos,this.m_photometerUnit.Eval);
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Check control unit state.
        /// </summary>
        /// <returns>Always 1 (OK).</returns>
        public override int _CheckCtrlUnit(int statuscode)
        {
            return 1;
        }


        /// <summary>
        /// Sends "moveCGamma c g s a" with two decimals and a US number format, ending in a
        /// newline. Example: 12.345 becomes "12.35".
        /// </summary>
        private void _m_moveCGamma(float c, float g, float s, float a)
        {
            StringBuilder s_cmd = new StringBuilder();
            s_cmd.Append("moveCGamma");
            s_cmd.Append(" ");
            s_cmd.Append(c.ToString("0.00", Tools.General.Util.nfi_us));
            s_cmd.Append(" ");
            s_cmd.Append(g.ToString("0.00", Tools.General.Util.nfi_us));
            s_cmd.Append(" ");
            s_cmd.Append(s.ToString("0.00", Tools.General.Util.nfi_us));
            s_cmd.Append(" ");
            s_cmd.Append(a.ToString("0.00", Tools.General.Util.nfi_us));
            s_cmd.Append("\n");
            // The acceleration sent is kept; it does not change from one command to the next.
            this.m_Acceleration = a;
            // s_cmd.Length is used as the byte count. This matches only because the command is
            // ASCII and one byte per character.
            this.m_SendAdapter._Write(Encoding.ASCII.GetBytes(s_cmd.ToString()), 0, s_cmd.Length);
            Console.WriteLine("CURcmd>{0}<",s_cmd.ToString());
        }
    } //class ControlUnit_Roboter
}

#pragma warning restore IDE1006 // Naming Styles

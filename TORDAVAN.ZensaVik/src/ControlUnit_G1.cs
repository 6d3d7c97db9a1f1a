/*
 * Drives a two-axis goniometer controller over a text link in which only one axis, tracked in
 * m_ActiveAxis, reports at a time. ReadPosition parses a reply made of a status byte, a comma and
 * an angle. It stores the angle on the active axis and maps the status byte to an IOAdapter status
 * through _CheckCtrlUnit. The move methods switch the active axis and poll ReadPosition and Moveto
 * until Moveto returns false, Running is cleared or a read fails, then set PositionDone. _Scan
 * adds a run-up and run-out around the scan span, stores a photometer reading on every poll and
 * finally has the scan data prepared.
 */
using System;
using System.Text;
using System.Threading;
using System.Globalization;

using log4net;

using Tools.General;
using Tools.General.IOAdapter;

using TORDAVAN.General;

namespace TORDAVAN.ZensaVik
  {
  public class ControlUnit_G1 : ControlUnit
    {
    private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    // Feedback Unit
    private const byte CtrlUnit_Ok         = 49; // '1' -- ControlUnit_Ok
    private const byte CtrlUnit_AutoEndFlag= 48; // '0' -- End of position or null
    private const byte CtrlUnit_Manual      = 50; // '2' -- ControlUnit = manual active
    private const byte CtrlUnit_ManualEndFlag= 51; // '3' -- End of position or null
    private const byte CtrlUnit_Error1		   = 52; // '4' -- Pulsoverload PRIME
    private const byte CtrlUnit_Error2		   = 53; // '5' -- no reset (nicht referenziert)
    private const byte CtrlUnit_Error3		   = 54; // '6'
    private const byte CtrlUnit_Error4		   = 55; // '7' -- Command parameter error !!!

    private const byte CtrlUnit_CodeBase   =  0; // to fit to other feedback units

    /// <summary>
    /// Axis whose position ReadPosition stores and whose end flags _CheckCtrlUnit reports.
    /// </summary>
    private GonioAxis.Orientation m_ActiveAxis;

    public ControlUnit_G1(IOAdapter myAdapter, PhotometerUnit photometerunit, float[] Xdiff, float Xmin, float Xmax, float[] Ydiff, float Ymin, float Ymax)
      : base(myAdapter, photometerunit)
      {
      m_XAxis = new GonioAxisG1("X", this, CtrlUnit_CodeBase, GonioAxis.Orientation.X, Xdiff, Xmin, Xmax);
      m_YAxis = new GonioAxisG1("Y", this, CtrlUnit_CodeBase, GonioAxis.Orientation.Y, Ydiff, Ymin, Ymax);
      m_ActiveAxis = GonioAxis.Orientation.None;
      // An initial read fills both axis positions.
      _ReadDeviceResult();
      }

    public override int _ReadDeviceResult()
      {
      // Reads both axes, the active one first, and leaves the other one active. From None, the
      // first pass only activates X and next-- repeats it, so X is read, then Y, and Y stays
      // active.
      for (int next = 0; next < 2; next++)
        {
        switch (m_ActiveAxis)
          {
          case GonioAxis.Orientation.None:
            {
            m_ActiveAxis = m_XAxis.SetActive();
            next--;
            break;
            }
          case GonioAxis.Orientation.X:
            {
            ReadPosition();
            if (next == 0)
              m_ActiveAxis = m_YAxis.SetActive();
            break;
            }
          case GonioAxis.Orientation.Y:
            {
            ReadPosition();
            if (next == 0)
              m_ActiveAxis = m_XAxis.SetActive();
            break;
            }
          }
        }
      // Returns the photometer's status, or 99 with Eval zeroed when no ResultValue comes back.
      ResultValue result = m_photometerUnit._GetResult() as ResultValue;
      if (result != null)
        {
        if (result.Status == IOAdapter.Status.Ok)
          {
          Eval = result.E;
          m_photometerUnit._SetScanData(new ResultPoint(result.Status, result.Distance, result.Unit, m_XAxis.Position, m_YAxis.Position, result.E), false);
          }
        return result.Status;
        }
      else
        {
        Eval = 0.0f;
        return 99;
        }
      }

    /// <summary>
    /// PositionDone is reset for the whole move and set again at the end, even when the move
    /// failed.
    /// </summary>
    public override int _GoToX(float x)
      {
      Running = true;
      PositionDone.Reset();

      int ret;
      bool done = false;
        {
        m_ActiveAxis = m_XAxis.SetActive();
        done = false;
        // The loop ends as soon as a read fails, Running is cleared or Moveto returns false; a
        // failed read is not retried here.
        while (!done)
          {
          done = true;
          if (ReadPosition() == IOAdapter.Status.Ok)
            {
            if (Running)
              {
              if (m_XAxis.Moveto(x))
                {
                done = false;
                Thread.Sleep(10); // give up slice to FF for user to control
                }
              }
            }
          } // while
        // A FullStop request is answered with a smooth stop and then cleared.
        if (FullStop)
          {
          m_XAxis.StopSmooth();
          FullStop = false;
          }
        }
      // Point data is prepared only when the controller status is Ok.
      ret = _CheckCtrlUnit();
      if (ret == IOAdapter.Status.Ok)
        {
        _m_PreparePointData();
        }
      Running = false;
      PositionDone.Set();
      return ret;
      }
    
    /// <summary>
    /// Same sequence as _GoToX, applied to the Y axis.
    /// </summary>
    public override int _GoToY(float y)
      {
      Running = true;
      PositionDone.Reset();
      int ret;
      bool done = false;
        {
        m_ActiveAxis = m_YAxis.SetActive();
        done = false;
        while (!done)
          {
          done = true;
          if (ReadPosition() == IOAdapter.Status.Ok)
            {
            if (Running)
              {
              if (m_YAxis.Moveto(y))
                {
                done = false;
                Thread.Sleep(10); // give up slice to FF for user to control
                }
              }
            }
          } // while
        if (FullStop)
          {
          m_YAxis.StopSmooth();
          FullStop = false;
          }
        }
      ret = _CheckCtrlUnit();
      if (ret == IOAdapter.Status.Ok)
        {
        _m_PreparePointData();
        }
      Running = false;
      PositionDone.Set();
      return ret;
      }

    public override int _GoTo(float x, float y)
      {
      Running = true;
      PositionDone.Reset();
      int ret;
      // Two passes move both axes, and the inactive axis is moved first. With X active, Y moves
      // and then X; with Y or None active, X moves and then Y.
      for (int next = 0; next < 2; next++)
        {
        bool done = false;
        switch (m_ActiveAxis)
          {
          case GonioAxis.Orientation.Y:
          case GonioAxis.Orientation.None:
            {
            m_ActiveAxis = m_XAxis.SetActive();
            done = false;
            while (!done)
              {
              done = true;
              if (ReadPosition() == IOAdapter.Status.Ok)
                {
                if (Running)
                  {
                  if (m_XAxis.Moveto(x))
                    {
                    done = false;
                    Thread.Sleep(10); // give up slice to FF for user to control
                    }
                  }
                }
              } // while
              if (FullStop)
              {
                m_XAxis.StopSmooth();
                FullStop = false;
              }
              break;
            }
          case GonioAxis.Orientation.X:
            {
            m_ActiveAxis = m_YAxis.SetActive();
            done = false;
            while (!done)
              {
              done = true;
              if (ReadPosition() == IOAdapter.Status.Ok)
                {
                if (Running)
                  {
                  if (m_YAxis.Moveto(y))
                    {
                    done = false;
                    Thread.Sleep(10); // give up slice to FF for user to control
                    }
                  }
                }
              } // while
              if (FullStop)
              {
                m_YAxis.StopSmooth();
                FullStop = false;
              }
              break;
            }
          }
        }// for
      ret = _CheckCtrlUnit();
      if (ret == IOAdapter.Status.Ok)
        _m_PreparePointData();
      Running = false;
      PositionDone.Set();
      return ret;
      }

    /// <summary>
    /// Returns the control unit status; nothing moves when the first check fails.
    /// </summary>
    public override int _Scan(float h, float v, float to, float step, bool vertical, int speed, IScanDevice measuredevice )
      {
      float to2, to3;
      int ret = _CheckCtrlUnit();
      if (ret == IOAdapter.Status.Ok)
        {
        Hstart = h;
        Vstart = v;
        Vertical = vertical;

        if (Vertical)  // goniophotometer, scanner
          ScanStart = v;
        else
          ScanStart = h;
        ScanStop = to;
        ScanStep = Math.Abs(step);
        to2 = ScanStart;
        to3 = ScanStop;
        // Direction is +1 when the start lies below the stop and -1 otherwise, including when the
        // two are equal.
        if (to2 < to3)
          Direction = 1;
        else
          Direction = -1;
        // speedup is HRamp[speed] for a valid speed and 1 otherwise. Example: start 10, stop 50
        // and speedup 2 give a run from 8 to 52, so the speedup distance lies outside the measured
        // span.
        float speedup = 1;
        if (0 <= speed && speed < HRamp.Length) // use the speed in acceleration space for computation of speedup distance
          speedup = HRamp[speed];
        to2 -= Direction*(float)(speedup);
        to3 += Direction*(float)(speedup);

        PositionDone.Reset();
        if (vertical)
          _GoTo(h, to2);
        else
          _GoTo(to2, v);
        // start measure along the scan
        if (measuredevice != null)
          measuredevice._SetScan(true);
        else
          m_photometerUnit._SetScan(true);  // scanning active
        Thread.Sleep(100);
        if (vertical)
          {
          m_ActiveAxis = GonioAxis.Orientation.Y;
          m_YAxis.SetMaxSpeed(speed);
          m_YAxis.StartFast(to3);
          m_YAxis.SetStep(ScanStep);
          }
        else
          {
          m_ActiveAxis = GonioAxis.Orientation.X;
          m_XAxis.SetMaxSpeed(speed);
          m_XAxis.StartFast(to3);
          m_XAxis.SetStep(ScanStep);
          }
        Running = true;
        // done starts false, so at least one reading is taken.
        bool done = !Running;
        while (!done)
          {
          // Each poll stores one reading with both current axis positions. The loop continues only
          // while Running is set and MovetoFast returns true.
          ReadPosition();
          ResultValue result = m_photometerUnit._GetResult() as ResultValue;
          if (result != null)
            {
            m_photometerUnit._SetScanData(new ResultPoint(result.Status, result.Distance, result.Unit, m_XAxis.Position, m_YAxis.Position, result.E), false);
            }
          done = true;
          if (Running)
            {
            if (vertical)
              {
              if (m_YAxis.MovetoFast(to3))
                done = false;
              }
            else
              {
              if (m_XAxis.MovetoFast(to3))
                done = false;
              }
            }
          } // !done
        if (measuredevice != null)
          measuredevice._SetScan(false);
        else
          m_photometerUnit._SetScan(false);
        // If Running is still set, the loop ended because MovetoFast returned false, so after a
        // pause a smooth stop is forced. If Running was cleared, a pending FullStop is still
        // honoured.
        if (Running)
          {
          Thread.Sleep(100);        // time to end voltage ramp
          FullStop = true;
          }
        if (FullStop)
          {
          if (vertical)
            m_YAxis.StopSmooth();
          else
            m_XAxis.StopSmooth();
          FullStop = false;
          }
        ret = _CheckCtrlUnit();
        // Scan data is built only when the check returns 1, and ScanDataOK is set along with it.
        if (ret == 1)
          {
          Elist = _m_PrepareScanData(h, v, to, step, vertical, speed, measuredevice ?? m_photometerUnit);
          ScanDataOK = true;
          }
        Running = false;
        PositionDone.Set();
        }
      return ret;
      }
    public override int _SpeedTest()
      {
      // t holds one value per speed, indexed by speed minus one: speed 7 uses 15 and speed 1 uses
      // 0.5.
      float[] t = { 0.5f, 1, 2, 4, 7, 12, 15 };
      int ret = _CheckCtrlUnit();
      Console.WriteLine("---- Speed Test started ----");
      if (ret == IOAdapter.Status.Ok)
        {
        // Speeds 7 down to 1 are each run forward and back. _SpeedScan's return value is not kept,
        // so only an abort, which sets ret to -1, ends the loop early.
        for (int speed = 7; (ret == IOAdapter.Status.Ok) && (0 < speed); speed--)
          {
          if (!_DoAbort())
            _SpeedScan(speed, 1, t[speed-1], false);
          else
            ret = -1;
          if (!_DoAbort())
            _SpeedScan(speed, -1, t[speed-1], false);
          else
            ret = -1;
          }
        }
      Console.WriteLine("---- Speed Test finished ----");
      return ret;
      }

    /// <summary>
    /// Returns 18, with no position stored, when the reply is shorter than eight bytes, byte 1 is
    /// not a comma (44) or the angle does not parse.
    /// </summary>
    private int ReadPosition()
      {
      int count = m_Adapter._ReadintoBuffer(RecvBuffer, 9);
      if ((7 < count) && (RecvBuffer[1] == 44))
        {
        string resultMessage = Encoding.ASCII.GetString(RecvBuffer, 0, count);
        float value;
        if (Single.TryParse(resultMessage.Substring(2, count - 2), NumberStyles.Float, Util.nfi_us, out value))
          {
          // Angles above 180 are wrapped into the negative half before any axis inversion, so 270
          // becomes -90.
          if (180 < value)
            value -= 360;
          // With no active axis the angle is dropped, but the status byte is still checked.
          switch (m_ActiveAxis)
            {
            case GonioAxis.Orientation.X:
              if (m_InvertX)
                value = -value;
              m_XAxis.Position = value;
              break;
            case GonioAxis.Orientation.Y:
              if (m_InvertY)
                value = -value;
              m_YAxis.Position = value;
              break;
            }
          return _CheckCtrlUnit(RecvBuffer[0]);
          }
        }
      return 18;
      }

    /// <summary>
    /// Only the low byte is compared against the ASCII digit constants. '1' is Ok; every other code
    /// is logged and mapped to an IOAdapter status, with 999 for codes not listed.
    /// </summary>
    public override int _CheckCtrlUnit(int statuscode)
      {
      byte status = (byte)(statuscode & 0xff);
      if (status != CtrlUnit_Ok)
        {
        string text = "???";
        int ret;
        if (status == CtrlUnit_Error1)		    // '4' -- Pulsoverload PRIME
          {
          ret = IOAdapter.Status.ErrorModule; //14;
          text = "Error 1";
          }
        else
          if (status == CtrlUnit_Error2)		// '5' -- no reset (nicht referenziert)
          {
          ret = IOAdapter.Status.ErrorReference; //15; 
          text = "Error 2";
          }
        else
          if (status == CtrlUnit_Error3)		// '6'
          {
          ret = IOAdapter.Status.ErrorMotorDrive; //16;
          text = "Error 3";
          }
        else
          if (status == CtrlUnit_Error4)	  // '7'  -- Command parameter error !!!
          {
          ret = IOAdapter.Status.ErrorSetOut; //17;
          text = "Error 4";
          }
        else
          if (status == CtrlUnit_AutoEndFlag)// '0'  -- End of position or null
          {
          // End flags take their axis from m_ActiveAxis, and anything other than X, including
          // None, is reported as Y.
          if (m_ActiveAxis == GonioAxis.Orientation.X)
            {
            ret = IOAdapter.Status.ErrorEndAngleX; //12;
            text = "Auto Endflag X";
            }
          else
            {
            ret = IOAdapter.Status.ErrorEndAngleY;//11;
            text = "Auto Endflag Y";
            }
          }
        else
          if (status == CtrlUnit_ManualEndFlag)	// '3'  -- End of position or null
          {
          if (m_ActiveAxis == GonioAxis.Orientation.X)
            {
            ret = IOAdapter.Status.ErrorEndAngleX;//12;
            text = "Manual Endflag X";
            }
          else
            {
            ret = IOAdapter.Status.ErrorEndAngleY;//11;
            text = "Manual Endflag Y";
            }
          }
        else
          if (status == CtrlUnit_Manual)		    // '2' -- ControlUnit = manual active
          {
          ret = IOAdapter.Status.ManualActive; //10;
          text = "Switch set to Manual";
          }
        else
          {
          ret = 999;
          text = "Unknown Error";
          }

        if ((ret != 0) && (text != null) && (0 < text.Length))
          Log.Error(string.Format("ControlUnit G1: [code={0}, rtnValue={1}]==#{2} !!!", status.ToString("X2"), ret, text));

        return ret;
        }
      return IOAdapter.Status.Ok;
      }

    /// <summary>
    /// No power switch is checked; this always reports true.
    /// </summary>
    public override bool _CheckPowerSwitch()
      {
      return true;
      }
    }
  }

/*
 * Adds colour handling to the photometer base. Scan data is kept in a ScanDataColor, and incoming
 * ResultColor readings are either appended during a scan or set as the single current value.
 * _PrepareScanData samples the stored scan back into a flat list of X, Y, Z triples at evenly
 * spaced positions along the scan axis.
 */
using System;
using System.Collections.Generic;
using Tools.General;
using Tools.General.IOAdapter;
using TORDAVAN.General;

using log4net;

namespace TORDAVAN.ZensaVik
  {
  public class ColormeterUnit : PhotometerUnit
    {
    private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    public ColormeterUnit(IOAdapter adapter) : base(adapter)
      { }

    protected override void _InitScanData()
      {
      // Created with 48000 as its constructor argument; _PrepareScanData casts m_ScanData back to
      // ScanDataColor.
      m_ScanData = new ScanDataColor(48000);
      }

    /// <summary>
    /// Results that are not ResultColor are ignored. While scanning, a point is also flagged as
    /// overrange when m_RangeChange is non-zero, so readings taken during a range change are
    /// marked.
    /// </summary>
    public override void _SetScanData(Result result, bool overrange, int elapsedMilliseconds = 0)
      {
      ResultColor rColor = result as ResultColor;
      if (rColor == null)
        return;

      if (Scanning)
        m_ScanData.Add(rColor, m_NextExponent, overrange || m_RangeChange != 0, elapsedMilliseconds);
      else
        m_ScanData.Set(rColor, m_NextExponent, elapsedMilliseconds, 0);
      }
    
    /// <summary>
    /// Returns 3 × nsteps floats when Reset succeeds and an empty list otherwise; the time value
    /// from each lookup is dropped.
    /// </summary>
    public override List<float> _PrepareScanData(float xs, float ys, float to, float step
                                              , int nsteps, int speed
                                              , float xshiftHighRange, float yshiftHighRange, float xshiftLowestRange, float yshiftLowestRange
                                              , bool vertical)
      {
      _SetXYShift(xshiftHighRange, yshiftHighRange, xshiftLowestRange, yshiftLowestRange);
      List<float> list = new List<float>(nsteps*3);
      ScanDataColor scanData = m_ScanData as ScanDataColor;
      
      float xx = xs, yy = ys;
      if (m_ScanData.Reset())
        {
        m_ScanData.Reverse(m_DoWriteLog); // Colormeter has one direction, so file must be reverted for forth/back scan
        float x, y, z, t;
        int n = 0;
        if (vertical)
          {
          // The shift is applied in the scan direction: added for a positive step and subtracted
          // otherwise.
          if (0 < step)
            yy += _Yshift;
          else
            yy -= _Yshift;
          // Stepping yields nsteps - 1 points. With nsteps 0 or 1 it yields none, yet the final
          // point below is still added.
          while (n < nsteps-1)
            {
            scanData._Get_XYZT(xx, yy, out x, out y, out z, out t);
            list.Add(x); list.Add(y); list.Add(z);
            yy += step;
            n++;
            }
          // The last point is placed at to plus the shift instead of one more step, so it lands on
          // the end even when step does not divide the span. Example: ys 0, step 2, nsteps 3,
          // shift 0.5 and to 5 give points 0.5, 2.5 and then 5.5.
          if (0 < step)
            yy = to + _Yshift;
          else
            yy = to - _Yshift;
          scanData._Get_XYZT(xx, yy, out x, out y, out z, out t);
          list.Add(x); list.Add(y); list.Add(z);
          }
        else
          {
          if (0 < step)
            xx += _Xshift;
          else
            xx -= _Xshift;
          while (n < nsteps-1)
            {
            scanData._Get_XYZT(xx, yy, out x, out y, out z, out t);
            list.Add(x); list.Add(y); list.Add(z);
            xx += step;
            n++;
            }
          if (0 < step)
            xx = to + _Xshift;
          else
            xx = to - _Xshift;
          scanData._Get_XYZT(xx, yy, out x, out y, out z, out t);
          list.Add(x); list.Add(y); list.Add(z);
          }
        }
      return list;
      }
    }
  }

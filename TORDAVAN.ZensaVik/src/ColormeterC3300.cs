/*
 * Reads a colour meter whose replies are four comma-separated fields: X, Y and Z mantissas
 * followed by a decimal exponent. These are turned into calibrated values in a ResultColor.
 * _GetResult resets m_OverloadFactor to 1 on each call and raises it to 5 when the largest
 * mantissa is above 39.9, and the base reads that value through OverloadFactor. Range changes are
 * sent as single bytes taken from a six-entry table, with m_LastRange holding the table index
 * rather than an exponent. The overload of _GetResult that takes positions wraps the plain one and
 * stamps the result with the given coordinates.
 */
using System;
using System.Globalization;
using System.Text;

using log4net;

using Tools.General;
using Tools.General.IOAdapter;

using TORDAVAN.General;

namespace TORDAVAN.ZensaVik
  {
  public class ColormeterC3300 : ColormeterUnit
    {
    private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Command bytes chosen by range ID 0 to 5 in _SetDeviceRange; the exponent in each name falls
    /// as the byte value rises.
    /// </summary>
    private const byte ColormeterC3300Exponent5 = 2;
    private const byte ColormeterC3300Exponent4 = 3;
    private const byte ColormeterC3300Exponent3 = 4;
    private const byte ColormeterC3300Exponent2 = 5;
    private const byte ColormeterC3300Exponent1 = 6;
    private const byte ColormeterC3300Exponent0 = 7;

    private float m_OverloadFactor;

    public override float MaxMantisse { get { return 39.999f; } }
    protected override float DefaultMaxMantisse { get { return 32.76f; } }
    protected override float OverloadFactor { get { return m_OverloadFactor; } }
    protected override float DefaultWaitAfterNormalRangeChangeFast  { get { return 30.0f; } }
    protected override float DefaultWaitAfterLowestRangeChangeFast  { get { return 60.0f; } }
    protected override float DefaultWaitAfterNormalRangeChangeSlow  { get { return 30.0f; } }
    protected override float DefaultWaitAfterLowestRangeChangeSlow  { get { return 60.0f; } }

    public ColormeterC3300(IOAdapter adapter) : base(adapter)
      {
      }

    public override Result _GetResult(MeasureParameter measureParameter = null)
      {
      // Reset on every call so that an overload from an earlier reading does not carry over.
      m_OverloadFactor = 1f;

      bool status = false;
      float[] CIE = new float[3];
      m_RecvLength = 0;
      int count = 0;
      _SetElapsedMilliseconds();
      // The scan time is taken before reading, so the result's X is the time the read started
      // rather than when it finished.
      int eTmp = 0;
      if (scanTimer != null)
        eTmp = (int)scanTimer.ElapsedMilliseconds;
      // Up to three reads are tried. Empty reads count too, so this loop ends even when no
      // data arrives.
      while (!status && count < 3)
        {
        m_RecvLength = m_Adapter._ReadintoBuffer(m_RecvBuffer, 128);
        if (0 < m_RecvLength)
          {
          for (int i = 0; i < 3; i++)
            CIE[i] = 0.0f;
          // status starts true and each field check can only clear it; once it is false, the later
          // checks are skipped.
          status = true;
          // Only the m_RecvLength bytes just received are decoded. Only the first four
          // fields are parsed, so anything left over in the tail is ignored.
          string s = Encoding.ASCII.GetString(m_RecvBuffer, 0, m_RecvLength);
          string[] strings = s.Split(',');
          int pos = 0;
          if (status && pos < strings.Length)
            {
            float value;
            if (float.TryParse(strings[pos], NumberStyles.Float, Util.nfi_us, out value))
              CIE[0] = value;
            else
              status = false;
            }
          else
            status = false;
          pos++;
          if (status && pos < strings.Length)
            {
            float value;
            if (float.TryParse(strings[pos], NumberStyles.Float, Util.nfi_us, out value))
              CIE[1] = value;
            else
              status = false;
            }
          else
            status = false;
          pos++;
          if (status && pos < strings.Length)
            {
            float value;
            if (float.TryParse(strings[pos], NumberStyles.Float, Util.nfi_us, out value))
              CIE[2] = value;
            else
              status = false;
            }
          else
            status = false;
          pos++;
          if (status && pos < strings.Length)
            {
            int exponent;
            if (int.TryParse(strings[pos], out exponent))
              {
              // A value below -0.999 marks the whole reading invalid. The range check and scaling
              // still run for it, and then status is cleared so the loop retries.
              bool FoundNegativ = false;
              for (int i = 0; i < 3; i++)
                {
                if (CIE[i] < -0.999)
                  {
                  FoundNegativ = true;
                  break;
                  }
                }
              float max = CIE[0];
              for (int i = 1; i < 3; i++)
                {
                if (max < CIE[i])
                  max = CIE[i];
                }

              // Above 39.9 the overload factor becomes 5 for the rest of this call.
              if (39.9f < max)
                m_OverloadFactor = 5;

              _m_CheckValue(max, exponent); // check m_recorder ranges

              for (int i = 0; i < 3; i++)
                {
                // Example: 12.5 with exponent 2 gives 1250 before calibration.
                float value = CIE[i] * (float)Math.Pow(10, exponent);
                CIE[i] = _m_CalibrateValue(value);                
                }
              if (FoundNegativ)
                {
                Log.Warn("Warning: C3300 negative number !!");
                status = false;
                }
              }
            else
              status = false;
            }
          else
            status = false;
          }
        count++;
        }
      // If all three tries fail, the method returns null.
      if (!status)
        return null;

      ResultColor result = new ResultColor(IOAdapter.Status.Ok, ResultDistance, m_ResultUnit, 0.0f, 0.0f, CIE[0], CIE[1], CIE[2], 0.0f, m_InvalidE);
      if (scanTimer != null)
        {
        result.X = eTmp;
        _SetScanData(result, m_InvalidE);
        }
      return result;
      }

    /// <summary>
    /// Returns null when the plain read fails. Otherwise X and Y are replaced by the given
    /// positions and the result is stored as scan data with overrange false.
    /// </summary>
    public override Result _GetResult(float hpos, float vpos)
      {
      bool overrange = false;
      ResultColor result = _GetResult() as ResultColor;
      if (result != null)
        {
        result.X = hpos;
        result.Y = vpos;
        _SetScanData(result, overrange);
        }
      return result;
    }

    protected override bool _SetDeviceRange(int exponent)
      {
      // The range ID counts down from m_MaxExponent. With m_MaxExponent 5 and exponent 3 it is 2,
      // which selects byte 4.
      int rangeID = m_MaxExponent - exponent;
      if (rangeID < 0 || 5 < rangeID)
        return false;
      if (rangeID == m_LastRange)
        return true;

      byte rangeByte = 0;
      switch (rangeID)
        {
        case  0: rangeByte = ColormeterC3300Exponent5; break;
        case  1: rangeByte = ColormeterC3300Exponent4; break;
        case  2: rangeByte = ColormeterC3300Exponent3; break;
        case  3: rangeByte = ColormeterC3300Exponent2; break;
        case  4: rangeByte = ColormeterC3300Exponent1; break;
        case  5: rangeByte = ColormeterC3300Exponent0; break;
        default: return false;
        }
      bytarr0[0] = rangeByte;
      // Without an adapter the range is recorded as if it had been sent. A failed write returns
      // false before m_LastRange or the base are updated, so a later call with the same exponent
      // tries again.
      if (m_Adapter != null)
        {
        int count = m_Adapter._Write(bytarr0, 0, 1);  // Request Data
        if (count <= 0)
          return false;
        }
      m_LastRange = rangeID;
      base._SetDeviceRange(exponent);
      return true;
      }
  }
  }

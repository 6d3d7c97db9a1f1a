/*
 * Drives a colour meter over a text protocol: _Initialize sends three setup commands, _GetResult
 * reads comma-separated replies and turns fields 8 to 10 into calibrated X, Y and Z values, and
 * the range methods send "R<n>" commands. m_LastRange is shared by all of them and holds the
 * device range number, which is one above the decimal exponent passed to _SetDeviceRange.
 * _GetResult compares the range reported in field 4 with m_LastRange, and on a mismatch it
 * discards the reply and re-sends the range last requested. Accepted values are normalised to an
 * exponent of range minus one, then scaled and passed to the inherited range check and
 * calibration.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

using log4net;

using Tools.General;
using Tools.General.IOAdapter;

using TORDAVAN.General;

namespace TORDAVAN.ZensaVik
  {
  public class ColormeterC1210 : ColormeterUnit
    {
    private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    protected override float DefaultMaxMantisse { get { return 99.0f; } }
    protected override float DefaultWaitAfterNormalRangeChangeFast  { get { return 500.0f; } }
    protected override float DefaultWaitAfterLowestRangeChangeFast  { get { return 1000.0f; } }
    protected override float DefaultWaitAfterNormalRangeChangeSlow  { get { return 500.0f; } }
    protected override float DefaultWaitAfterLowestRangeChangeSlow  { get { return 1000.0f; } }

    public ColormeterC1210(IOAdapter adapter) : base(adapter)
      {}

    /// <summary>
    /// Returns true at once when setup is already done. Each command is written as ASCII with CRLF,
    /// and a write that reports zero or fewer bytes stops setup with false before the base
    /// initialisation runs.
    /// </summary>
    public override bool _Initialize()
      {
      if (_InitDeviceDone)
        return true;
      
      // Without an adapter nothing is sent and the method returns false.
      if (m_Adapter != null)
        {
        int count = 0;
        string cmd = "I1\r\n";   // cls; no status
        count = m_Adapter._Write(System.Text.Encoding.ASCII.GetBytes(cmd), 0, cmd.Length);  // Request Data
        if (count <= 0)
          return false;
        
        cmd = "RA\r\n";
        count = m_Adapter._Write(System.Text.Encoding.ASCII.GetBytes(cmd), 0, cmd.Length);  // Request Data
        if (count <= 0)
          return false;

        cmd = "F6\r\n";
        count = m_Adapter._Write(System.Text.Encoding.ASCII.GetBytes(cmd), 0, cmd.Length);  // Request Data
        if (count <= 0)
          return false;

        return base._Initialize();
        }
      return false;
      }

    public override Result _GetResult(MeasureParameter measureParameter = null)
      {
      bool status = false;
      float[] CIE = new float[3];
      int[] exponents = new int[3];
      int exponent;
      _SetElapsedMilliseconds();

      int count = 0;
      // At most ten reads are tried. An empty read, a reply in the wrong range and a failed parse
      // each use up one try, and after ten tries the method returns null.
      while (count < 10)
        {
        count++;
        m_RecvLength = m_Adapter._ReadintoBuffer(m_RecvBuffer, 128);
        if (0 < m_RecvLength)
          {
          string s = Encoding.ASCII.GetString(m_RecvBuffer);
          for (int i = 0; i < 3; i++)
            CIE[i] = 0.0f;
          // Whitespace is stripped before splitting, so fields are found only by their comma
          // position.
          string[] strings = RemoveWhitespace(s).Split(',');

          // Field 4 carries the range the device measured in.
          int pos = 4;
          int range;
          if (pos < strings.Length && int.TryParse(strings[pos], out exponent))
            {
            // On a mismatch the reading is discarded. The swap leaves m_LastRange at the reported
            // range so that _m_SendRange does not skip the send, then re-sends the previous range,
            // which sets m_LastRange back to it. Example: m_LastRange 3 and a reply reporting 4
            // sends R3, and m_LastRange ends at 3.
            if (exponent != m_LastRange)
              {
              range = m_LastRange;
              m_LastRange = exponent;
              exponent = range;
              _m_SendRange(exponent);
              continue;
              }
            }
          else
            {
            Log.WarnFormat("Error parse at {0} L={1} s={2}", pos, count, pos < strings.Length ? strings[pos] : string.Empty);
            continue;
            }

          // Fields 8, 9 and 10 hold X, Y and Z. pos reaches 11 only when all three passes run
          // without a parse failure.
          pos = 8;
          for (int i = 0; i < 3; i++)
            {
            if (pos < strings.Length)
              {
              if (!ParseXYZ(strings[pos], out CIE[i], out exponents[i]))
                {
                Log.WarnFormat("Error parse {0} at {1} L={2} >>{3}<<", i, pos, count, strings[pos]);
                break;
                }
              // An exponent above 10 is replaced by range minus one. An exponent equal to the
              // range is lowered by one and the mantissa is multiplied by 10, so 4.5E+003 in range
              // 3 becomes 45 with exponent 2.
              if (10 < exponents[i])
                exponents[i] = exponent-1;
              if (exponents[i] == exponent)
                {
                exponents[i]--;
                CIE[i] *= 10;
                }
              }
            else
              Log.WarnFormat("Error parse i={0} !< p.l={1} L={2}", pos, strings.Length, count);
            pos++;
            }
          // A parse failure breaks out with pos below 11, so the outer loop reads again.
          if (11 <= pos)
            {
            status = true;
            break;
            }
          }
        }
      if (!status)
        return null;

      // The exponent of X scales all three values, and the largest of the three mantissas feeds
      // the range check.
      exponent = exponents[0];
      float max = CIE[0];
        for (int i = 1; i < 3; i++)
        {
        if (max < CIE[i])
          max = CIE[i];
        }

      _m_CheckValue(max, exponent); // m_recorder ranges

      for (int i = 0; i < 3; i++)
        {
        // Example: mantissa 45 with exponent 2 gives 4500 before calibration.
        float value = CIE[i] * (float)Math.Pow(10, exponent);
        CIE[i] = _m_CalibrateValue(value);                
        }

      m_Eval = CIE[1];

      ResultColor result = new ResultColor(IOAdapter.Status.Ok, ResultDistance, m_ResultUnit, 0.0f, 0.0f, CIE[0], CIE[1], CIE[2], 0.0f, m_InvalidE);
      // During a scan the elapsed time goes into X and the result is also stored as scan data.
      if (scanTimer != null)
        {
        result.X = scanTimer.ElapsedMilliseconds;
        _SetScanData(result, m_InvalidE);
        }
      return result;
      }
    
    /// <summary>
    /// Expects the form mantissa, then "E", then a signed three-character exponent such as "+003".
    /// Input without "E" or without an exponent is rejected and returns false.
    /// </summary>
    private bool ParseXYZ(string number, out float mantisse, out int exponent)
      {
      mantisse = 0.0f;
      exponent = 0;
      if (string.IsNullOrEmpty(number))
        return false;
      int ePos = number.IndexOf("E");
      if (ePos < 0)
        return false;
      // At most four characters after E are parsed, which fits a sign and three digits, and
      // anything beyond them is ignored. For "1.2E" with nothing after it, the exponent string is
      // empty and fails to parse.
      int expLen = Math.Min(4, number.Length - ePos - 1);
      float mantisseV;
      if (float.TryParse(number.Substring(0, ePos), NumberStyles.Float, Util.nfi_us, out mantisseV))
        mantisse = mantisseV;
      else
        {
        Log.WarnFormat("Error parse mantisse >>{0}<<", number.Substring(0, ePos));
        return false;
        }
      int exponentV;
      if (int.TryParse(number.Substring(ePos+1, expLen), out exponentV))
        exponent = exponentV;
      else
        {
        Log.WarnFormat("Error parse exponent >>{0}<<", number.Substring(ePos+1, expLen));
        return false;
        }
      return true;
      }
    private string RemoveWhitespace(string input)
    {
      return new string(input.ToCharArray()
                        .Where(c => !Char.IsWhiteSpace(c))
                        .ToArray());
    }
    /// <summary>
    /// The base is updated first, then the device is sent range exponent plus one, the inverse of
    /// the range-minus-one normalisation in _GetResult; exponent 2 sends R3. The send's result is
    /// returned and the base's return value is dropped.
    /// </summary>
    protected override bool _SetDeviceRange(int exponent)
      {
      base._SetDeviceRange(exponent);
      return _m_SendRange(exponent + 1);
      }   
    /// <summary>
    /// Ranges outside 0 to 6 are refused with false, and a range equal to m_LastRange is not sent
    /// again. m_LastRange is updated whether or not the write succeeded or an adapter exists, and
    /// true is returned in both cases.
    /// </summary>
    private bool _m_SendRange(int range)
      {
      if (range < 0 || 6 < range)
        return false;
      if (range == m_LastRange)
        return true;

      string cmd = string.Format("R{0}\r\n", range.ToString());
      if (m_Adapter != null)
        {
        int count = m_Adapter._Write(Encoding.ASCII.GetBytes(cmd), 0, cmd.Length);  // Request Data
        }
      m_LastRange = range;
      return true;
      }
  }
  }

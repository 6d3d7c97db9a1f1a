/*
 * Holds a colour scan: one line of samples with three channels each (X, Y, Z), taken along a
 * horizontal or vertical line at a fixed coordinate. Samples can be read per channel, turned into
 * a colour result with position and correlated colour temperature, copied into a blink signal, or
 * logged. Pack writes the type version, then the scan metadata, then a count followed by three
 * floats per sample. Unpack reads back in that same order and then refreshes min/max. During
 * unpack, an optional target scope can rescale each sample by a factor that depends on the
 * original distance, the unit and the sample's position.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using TORDAVAN.General;
using static TORDAVAN.General.Result;
using TORDAVAN.UserClient.Datatypes;
using Tools.Lighting.Colorimetry;
using Tools.Lighting.SignalProcessing;

namespace TORDAVAN.UserClient.Data.Blocks
{
  [BlockType(BlockType.ColorScan,"opto/colorscan")]
  [BlockTypeVersion(1,0)]
  public class ColorScanData : ScanData
  {
    #region Static Methods and Properties

    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    #endregion

    #region Constructors


    /// <summary>
    /// Unpack uses this constructor, which leaves Scan unset until the values are read.
    /// </summary>
    public ColorScanData() : base(3,1)
    {
    }

    public ColorScanData(float from, float to, float at, float step, bool isVertical, float distance, ResultUnit unit) : this()
    {
      // Initialize returns the element count from the range and step, and that count sizes the
      // scan line.
      int l = Initialize(from,to,step,isVertical,distance,unit);
      Scan = new ScanLine(at, l, m_ChannelCount,m_MainChannel);
    }

    public ColorScanData(float from, float to, float at, float step, bool isVertical, float distance, ResultUnit unit, ResultColor[] colormeasurements) : this()
    {
      int l = Initialize(from, to,step,isVertical,distance,unit);
      float[][] cm = new float[colormeasurements.Length][];
      for (int i = 0; i < colormeasurements.Length; i++)
      {
        // Channel 1 gets E, so each measurement is stored as XC, E, ZC in channels 0, 1 and 2.
        cm[i] = new[] { colormeasurements[i].XC, colormeasurements[i].E, colormeasurements[i].ZC };
      }
      FloatArray vals = new FloatArray(cm);

      // copied into a line with the main channel (Y) of a colour scan; a plain copy would make X the main channel
      Scan = new ScanLine(at, l, m_ChannelCount, m_MainChannel);
      // Only the smaller of l and the measurement count is copied, so surplus measurements are
      // dropped and missing samples keep the line's initial values.
      for (int i = 0; i < l && i < vals.ElementCount; i++) for (int c = 0; c < m_ChannelCount; c++) Scan[c, i] = vals[c, i];
      Scan.UpdateMinMax();
    }


    #endregion

    #region Properties

    public float this[int channelIndex, int elementIndex]
    {
      get
      {
        // Without a scan line, reads give 0 and writes are ignored.
        if(Scan!=null) return Scan[channelIndex,elementIndex];
        return 0;
      }
      set
      {
        if(Scan!=null) Scan[channelIndex,elementIndex] = value;
      }
    }

    #endregion

    #region Methods

    public ResultColor GetColor(int index)
    {
      double x = this[0, index];
      double y = this[1, index];
      double z = this[2, index];
      // When all three channels are 0, s is 0 and cx and cy become NaN before they reach GetCCT.
      double s = x + y + z;
      double cx = x / s;
      double cy = y / s;
      var cct = Calculations.GetCCT(cx, cy);
      double horiz = 0;
      // The scanned axis advances as From + index*Step while the other axis stays at At; for
      // example, From=-10, Step=0.5, index 4 gives -8.
      if (IsVertical)
      {
        horiz = At;
      }
      else
      {
        horiz = From + (index*Step);
      }
      double vert = 0;
      if (IsVertical)
      {
        vert = From+(index*Step);
      }
      else
      {
        vert = At;
      }
      var ret = new ResultColor(CommandState.GetCommandState(CommandState.csDone), Distance, Unit, (float)horiz, (float)vert, (float)x, (float)y, (float)z, (float)cct,false);
      //do not flag samples as outliers.
      return ret;
    }

    #endregion

    #region Overridden Methods

    public override BlinkSignal GetBlinkSignal(double samplingTimeHz)
    {
      // Without a scan line this returns null; otherwise the three channels are copied into double
      // arrays.
      if (Scan != null)
      {
        double[] X = new double[Scan.ElementCount];
        double[] Y = new double[Scan.ElementCount];
        double[] Z = new double[Scan.ElementCount];
        for (int i = 0; i < Scan.ElementCount; i++)
        {
          X[i] = Scan[0, i];
          Y[i] = Scan[1, i];
          Z[i] = Scan[2, i];
        }
        return new BlinkSignal(X, Y, Z, samplingTimeHz);
      }
      return null;
    }

    public override void Dump()
    {
      // Both a null and an empty scan line log the same notice.
      if (Scan == null || Scan.ElementCount <= 0)
      {
        Log.InfoFormat("!!! Dump ColorScan is empty ");
        return;
      }
      Log.InfoFormat(">>> Start Dump Color-Scan at={0} >>>",At);
      for (int i = 0; i < Scan.ElementCount; i++)
      {
        Log.InfoFormat("{0}:{1};{2};{3}", i, Scan[0,i], Scan[1, i], Scan[2, i]);
      }
      Log.InfoFormat("<<< End Dump Scan");
    }

    public override void Pack(BinaryWriter writer)
    {
      // Unpack reads these three parts in exactly this order.
      WriteTypeVersion(writer);
      WriteScanMetadata(writer);
      WriteColorScanValues(writer);
    }

    #endregion

    #region Extension

    public static ColorScanData Unpack(BinaryReader reader, Scope targetScope = null)
    {
      ColorScanData res = new ColorScanData();
      res.ReadTypeVersion(reader);
      float scanAtMetadata;
      // The "at" value read from the metadata becomes the fixed coordinate of the rebuilt scan
      // line.
      res.SetScanMetadata(reader, out scanAtMetadata);
      res.SetColorScanValues(reader, scanAtMetadata, targetScope);
      res.UpdateMinMax();
      return res;
    }

    protected void WriteColorScanValues(BinaryWriter writer)
    {
      // The count is followed by 12 bytes per sample: three floats in channel order.
      writer.Write(Length);
      for (int i = 0; i < Length ; i++)
      {
        writer.Write(Scan[0,i]);
        writer.Write(Scan[1,i]);
        writer.Write(Scan[2,i]);
      }
    }

    protected void SetColorScanValues(BinaryReader reader, float at, Scope targetScope)
    {
      try
      {
        Int32 numberOfValues = reader.ReadInt32();
        // A count of zero or less is rejected.
        if (numberOfValues <= 0)
        {
          throw new InvalidDataException("Positive number expected");
        }
        Stream baseStream = reader.BaseStream;
        if (baseStream != null && baseStream.CanSeek)
        {
          // On seekable streams the count is checked against the remaining bytes; for example, 120
          // bytes left allows at most 10 samples. Dividing instead of multiplying keeps the
          // product from overflowing. Non-seekable streams skip this check.
          long remaining = baseStream.Length - baseStream.Position;
          if ((long)numberOfValues > remaining / (3L * sizeof(float)))
          {
            throw new InvalidDataException("Number of values exceeds the remaining data");
          }
        }

        // The original distance and unit are kept because UnitFactor needs them after the
        // properties are replaced with the target's values.
        float dist = Distance;
        var thisUnit = Unit;
        if (targetScope != null)
        {
          Distance = targetScope.TargetDistance;
          Unit = targetScope.TargetUnit;
        }

        Scan = new ScanLine(at, numberOfValues,3,1);
        float horiz;
        float vert;
        float horizStep;
        float vertStep;
        // This sets the start position and the per-sample step on each axis, so that each sample's
        // factor can use its own position.
        if (IsVertical)
        {
          horiz = at;
          vert = From;
          horizStep = 0;
          vertStep = Step;
        }
        else
        {
          horiz = From;
          horizStep = Step;
          vert = at;
          vertStep = 0;
        }

        if (targetScope != null)
        {
          for (int i = 0; i < numberOfValues; i++)
          {
            // The factor is recomputed for every sample from the current position.
            float factor = targetScope.UnitFactor(dist,thisUnit,horiz,vert);
            Scan[0,i] = reader.ReadSingle()*factor;
            Scan[1,i] = reader.ReadSingle()*factor;
            Scan[2,i] = reader.ReadSingle()*factor;
            horiz += horizStep;
            vert += vertStep;
          }
        }
        else
        {
          for (int i = 0; i < numberOfValues; i++)
          {
            Scan[0,i] = reader.ReadSingle();
            Scan[1,i] = reader.ReadSingle();
            Scan[2,i] = reader.ReadSingle();
            horiz += horizStep;
            vert += vertStep;
          }
        }
      }
      catch (EndOfStreamException e)
      {
        throw new NotEnoughDataException(e);
      }
      catch (IOException e)
      {
        throw new UnpackException("Unexpected IO exception", e);
      }
    }

    #endregion
  }
}

/*
 * Stores one flicker measurement as a set of persisted properties and recomputes its derived
 * results. Each value lives in a property object that is created on first access through
 * _CreateProperty under its field GUID, and a plain accessor reads or writes that object's Value.
 * The protected overrides let the FlickerResult base reach the raw, processed and FFT blobs, the
 * acceptability blob and three float values through these same properties. RecalculateAll runs
 * four processing steps in a fixed order and ends with RecalculateFlicker.
 * ParseFlickerAcceptability decodes the acceptability blob that RecalculateFlicker packs back into
 * percent flicker and frequency.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms.DataVisualization.Charting;
using VELNENEX.Core;
using static VELNENEX.Core.Types.Blob;
using TORDAVAN.General;
using TORDAVAN.UserClient.Data.Blocks;
using Tools.Lighting.Flicker;

namespace TORDAVAN.UserClient.Data
{
  /// <summary>
  /// Data envelope used for flicker result measurements. It encapsulates all values describing
  /// the flicker measurement.
  /// </summary>
  public class EnergyStarMeasurement : FlickerResult
  {
    #region Fields

    /// <summary>
    /// Backing fields for the stored properties. Each stays null until its _prop_ accessor first
    /// runs and creates it, so code should reach them only through those accessors.
    /// </summary>
    private VELNENEX.Core.IValueProperty<float> _m_prop_FlickerIndex;
    private VELNENEX.Core.IValueProperty<float> _m_prop_PercentFlicker;
    private VELNENEX.Core.IValueProperty<VELNENEX.Core.Types.Blob.BlobData> _m_prop_FlickerAcceptability;
    private VELNENEX.Core.IValueProperty<float> _m_prop_Device_FlickerIndex;
    private VELNENEX.Core.IValueProperty<float> _m_prop_Device_PercentFlicker;
    private VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _m_prop_Device_Oversampling;
    private VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _m_prop_Device_SamplingRate;
    private VELNENEX.Core.IValueProperty<int> _m_prop_Device_Status;
    private VELNENEX.Core.IValueProperty<int> _m_prop_Device_Range;
    private VELNENEX.Core.IValueProperty<VELNENEX.Core.Types.Blob.BlobData> _m_prop_RawData;
    private VELNENEX.Core.IValueProperty<VELNENEX.Core.Types.Blob.BlobData> _m_prop_Data;
    private VELNENEX.Core.IValueProperty<VELNENEX.Core.Types.Blob.BlobData> _m_prop_FFTData;
    private VELNENEX.Core.IValueProperty<float> _m_prop_Frequency;
    private VELNENEX.Core.IValueProperty<float> _m_prop_MeasurementPeriod;
    private VELNENEX.Core.IValueProperty<float> _m_prop_EffectiveSamplingRate;

    #endregion Fields

    /// <summary>
    /// Class GUID in text form. _ClassID below is built from the same text, so the two must stay
    /// identical.
    /// </summary>
    public const string _ClassIDString = "c5b73a92-a3a7-485f-bbc2-7b2e2e2e2b2e";
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID("c5b73a92-a3a7-485f-bbc2-7b2e2e2e2b2e");
    /// <summary>
    /// Each field GUID pairs with one stored property and is passed to _CreateProperty by that
    /// property's _prop_ accessor below.
    /// </summary>
    public static readonly System.Guid _fieldID_FlickerIndex = new System.Guid("d3dd72ba-fd5a-4d54-bdd3-3417f3c43197");
    public static readonly System.Guid _fieldID_PercentFlicker = new System.Guid("8e43ca94-1607-42da-9140-27bf33963f95");
    public static readonly System.Guid _fieldID_FlickerAcceptability = new System.Guid("6bf8ac8b-5e3b-407b-b2e1-44ec2f12c818");
    public static readonly System.Guid _fieldID_Device_FlickerIndex = new System.Guid("624367f1-4a51-4985-a977-9297db55daa0");
    public static readonly System.Guid _fieldID_Device_PercentFlicker = new System.Guid("50022a56-4d65-4f3b-a819-d23f0b6e2c51");
    public static readonly System.Guid _fieldID_Device_Oversampling = new System.Guid("b8e0c7b0-f40e-4ad7-9fe5-292da59b4e2b");
    public static readonly System.Guid _fieldID_Device_SamplingRate = new System.Guid("025deb2f-6a46-4853-a919-4415b97d8ca5");
    public static readonly System.Guid _fieldID_Device_Status = new System.Guid("985ca9b4-3337-440d-866e-477bb0ecb742");
    public static readonly System.Guid _fieldID_Device_Range = new System.Guid("4d9f3703-4228-4d71-b29c-e0452f40b78a");
    public static readonly System.Guid _fieldID_RawData = new System.Guid("c3b7ceb3-e767-4dcd-a50d-1a988025905c");
    public static readonly System.Guid _fieldID_Data = new System.Guid("a9eaee28-db83-4ae3-aa85-03859c6092cd");
    public static readonly System.Guid _fieldID_FFTData = new System.Guid("a0f89305-5198-4be5-9618-556e2fde5a74");
    public static readonly System.Guid _fieldID_Frequency = new System.Guid("f5fe21ab-5a47-4289-a1c1-0511eb01747c");
    public static readonly System.Guid _fieldID_MeasurementPeriod = new System.Guid("217497aa-83d4-4a05-9ac8-883c85d0ad97");
    public static readonly System.Guid _fieldID_EffectiveSamplingRate = new System.Guid("91859a81-a343-4ec4-a403-de40305d3664");

    #region Constructor

    /// <summary>
    /// The parent goes straight to the base class. No property is created here, since each one is
    /// made lazily on first use.
    /// </summary>
    public EnergyStarMeasurement(VELNENEX.Core.IComplexProperty parent)
      : base(parent)
    {
    }

    #endregion Constructor

    #region Public Interface

    /// <summary>
    /// The order matters for the last step, because RecalculateFlicker reads Data and Frequency as
    /// the calls before it have left them. The result argument is used only by StoreRawData.
    /// </summary>
    public override void RecalculateAll(ResultFlicker result)
    {
      this.StoreRawData(result);
      this.ReAnalyzeFFT();
      this.RecalculateFlickerFrequency();
      this.Recalculate10Periods();
      this.RecalculateFlicker();
    }

    /// <summary>
    /// These overrides let the base class read and write the raw, processed and FFT blobs through
    /// this class's stored properties. Values it sets therefore land in the same properties the
    /// public accessors expose.
    /// </summary>
    protected override VELNENEX.Core.Types.Blob.BlobData RawDataProperty
    {
      get => this.RawData;
      set => this.RawData = value;
    }

    protected override VELNENEX.Core.Types.Blob.BlobData DataProperty
    {
      get => this.Data;
      set => this.Data = value;
    }

    protected override VELNENEX.Core.Types.Blob.BlobData FFTDataProperty
    {
      get => this.FFTData;
      set => this.FFTData = value;
    }


    /// <summary>
    /// The acceptability blob and the three float values below are routed the same way.
    /// </summary>
    protected override VELNENEX.Core.Types.Blob.BlobData FlickerAcceptabilityProperty
    {
      get => this.FlickerAcceptability;
      set => this.FlickerAcceptability = value;
    }

    /// <summary>
    /// Nothing in this class computes EffectiveSamplingRate or MeasurementPeriod. They change only
    /// through these overrides or their public setters.
    /// </summary>
    protected override float EffectiveSamplingRateProperty 
    { 
      get => this.EffectiveSamplingRate; 
      set => this.EffectiveSamplingRate = value; 
    }
    protected override float MeasurementPeriodProperty 
    { 
      get => this.MeasurementPeriod; 
      set => this.MeasurementPeriod = value; 
    }
    protected override float FrequencyProperty 
    { 
      get => this.Frequency; 
      set => this.Frequency = value; 
    }

    #endregion

    /// <summary>
    /// Derives PercentFlicker and FlickerIndex from the Y samples of Data, then packs
    /// PercentFlicker together with Frequency into the acceptability blob.
    /// </summary>
    private void RecalculateFlicker()
    {
      // TryUnpack combined with the as cast gives null when Data does not unpack into a
      // Function1D. That case falls into the sentinel branch, just as a missing or empty Y array
      // does.
      Function1D unpackedData = BlockData.TryUnpack(this.Data, null) as Function1D;
      if (unpackedData?.Y != null && unpackedData.Y.Length > 0)
      {
        this.PercentFlicker = Tools.Lighting.Flicker.FlickerCalculations.PercentFlicker(unpackedData.Y);
        this.FlickerIndex = Tools.Lighting.Flicker.FlickerCalculations.FlickerIndex(unpackedData.Y);
      }
      else
      {
        // The value -1 marks "no result". The check below turns it into an empty acceptability
        // blob, which ParseFlickerAcceptability reports as null.
        this.PercentFlicker = -1f;
        this.FlickerIndex = -1f;
      }
      // Builds eight bytes: PercentFlicker at offsets 0 to 3, then Frequency at 4 to 7, both in
      // the machine's byte order. For example, PercentFlicker 12.5 and Frequency 100 give two
      // four-byte floats that decode back to (12.5, 100). Concat is lazy, so the bytes are only
      // copied when ToArray runs in the else branch.
      var buff = BitConverter.GetBytes(this.PercentFlicker).Concat(BitConverter.GetBytes(this.Frequency));
      // Any negative value, whether the sentinel or a negative computed result, clears the blob. A
      // packed record therefore exists only when both values are zero or above.
      if (this.PercentFlicker < 0f || this.FlickerIndex < 0f)
        this.FlickerAcceptability = BlobData.Empty;
      else
        this.FlickerAcceptability = new BlobData("ELVIFEN/flickeracceptability", buff.ToArray()); 
    }

    /// <summary>
    /// Every _prop_ member follows this lazy pattern. The cast to object makes the null test a
    /// plain reference check, and _CreateProperty fills the backing field through ref on the first
    /// call, so later calls return the same object. The setter swaps the property object itself,
    /// not its value.
    /// </summary>
    public virtual VELNENEX.Core.IValueProperty<float> _prop_FlickerIndex
    {
      get
      {
        if ((object) this._m_prop_FlickerIndex == null)
          this._CreateProperty<VELNENEX.Core.IValueProperty<float>>(EnergyStarMeasurement._fieldID_FlickerIndex, ref this._m_prop_FlickerIndex);
        return this._m_prop_FlickerIndex;
      }
      set => this._m_prop_FlickerIndex = value;
    }

    /// <summary>
    /// Reads and writes both go through _prop_FlickerIndex, so the first use of either one creates
    /// the property.
    /// </summary>
    public float FlickerIndex
    {
      get => this._prop_FlickerIndex.Value;
      set => this._prop_FlickerIndex.Value = value;
    }

    public virtual VELNENEX.Core.IValueProperty<float> _prop_PercentFlicker
    {
      get
      {
        if ((object) this._m_prop_PercentFlicker == null)
          this._CreateProperty<VELNENEX.Core.IValueProperty<float>>(EnergyStarMeasurement._fieldID_PercentFlicker, ref this._m_prop_PercentFlicker);
        return this._m_prop_PercentFlicker;
      }
      set => this._m_prop_PercentFlicker = value;
    }

    public float PercentFlicker
    {
      get => this._prop_PercentFlicker.Value;
      set => this._prop_PercentFlicker.Value = value;
    }

    public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.Types.Blob.BlobData> _prop_FlickerAcceptability
    {
      get
      {
        if ((object) this._m_prop_FlickerAcceptability == null)
          this._CreateProperty<VELNENEX.Core.IValueProperty<VELNENEX.Core.Types.Blob.BlobData>>(EnergyStarMeasurement._fieldID_FlickerAcceptability, ref this._m_prop_FlickerAcceptability);
        return this._m_prop_FlickerAcceptability;
      }
      set => this._m_prop_FlickerAcceptability = value;
    }

    /// <summary>
    /// When set by this class, the value is either BlobData.Empty or the eight-byte record built in
    /// RecalculateFlicker. Other writers may store any blob, and ParseFlickerAcceptability then
    /// rejects anything that does not match the record.
    /// </summary>
    public BlobData FlickerAcceptability
    {
      get => this._prop_FlickerAcceptability.Value;
      set => this._prop_FlickerAcceptability.Value = value;
    }

    /// <summary>
    /// The Device_ values are only stored here. No code in this class writes them and
    /// RecalculateFlicker leaves them alone, so they can differ from FlickerIndex and
    /// PercentFlicker.
    /// </summary>
    public virtual VELNENEX.Core.IValueProperty<float> _prop_Device_FlickerIndex
    {
      get
      {
        if ((object) this._m_prop_Device_FlickerIndex == null)
          this._CreateProperty<VELNENEX.Core.IValueProperty<float>>(EnergyStarMeasurement._fieldID_Device_FlickerIndex, ref this._m_prop_Device_FlickerIndex);
        return this._m_prop_Device_FlickerIndex;
      }
      set => this._m_prop_Device_FlickerIndex = value;
    }

    public float Device_FlickerIndex
    {
      get => this._prop_Device_FlickerIndex.Value;
      set => this._prop_Device_FlickerIndex.Value = value;
    }

    public virtual VELNENEX.Core.IValueProperty<float> _prop_Device_PercentFlicker
    {
      get
      {
        if ((object) this._m_prop_Device_PercentFlicker == null)
          this._CreateProperty<VELNENEX.Core.IValueProperty<float>>(EnergyStarMeasurement._fieldID_Device_PercentFlicker, ref this._m_prop_Device_PercentFlicker);
        return this._m_prop_Device_PercentFlicker;
      }
      set => this._m_prop_Device_PercentFlicker = value;
    }

    public float Device_PercentFlicker
    {
      get => this._prop_Device_PercentFlicker.Value;
      set => this._prop_Device_PercentFlicker.Value = value;
    }

    public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _prop_Device_Oversampling
    {
      get
      {
        if ((object) this._m_prop_Device_Oversampling == null)
          this._CreateProperty<VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID>>(EnergyStarMeasurement._fieldID_Device_Oversampling, ref this._m_prop_Device_Oversampling);
        return this._m_prop_Device_Oversampling;
      }
      set => this._m_prop_Device_Oversampling = value;
    }

    /// <summary>
    /// Device_Oversampling and Device_SamplingRate hold ObjectID values rather than numbers, so
    /// they cannot feed arithmetic directly.
    /// </summary>
    public VELNENEX.Core.ObjectID Device_Oversampling
    {
      get => this._prop_Device_Oversampling.Value;
      set => this._prop_Device_Oversampling.Value = value;
    }

    public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _prop_Device_SamplingRate
    {
      get
      {
        if ((object) this._m_prop_Device_SamplingRate == null)
          this._CreateProperty<VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID>>(EnergyStarMeasurement._fieldID_Device_SamplingRate, ref this._m_prop_Device_SamplingRate);
        return this._m_prop_Device_SamplingRate;
      }
      set => this._m_prop_Device_SamplingRate = value;
    }

    public VELNENEX.Core.ObjectID Device_SamplingRate
    {
      get => this._prop_Device_SamplingRate.Value;
      set => this._prop_Device_SamplingRate.Value = value;
    }

    public virtual VELNENEX.Core.IValueProperty<int> _prop_Device_Status
    {
      get
      {
        if ((object) this._m_prop_Device_Status == null)
          this._CreateProperty<VELNENEX.Core.IValueProperty<int>>(EnergyStarMeasurement._fieldID_Device_Status, ref this._m_prop_Device_Status);
        return this._m_prop_Device_Status;
      }
      set => this._m_prop_Device_Status = value;
    }

    /// <summary>
    /// Device_Status and Device_Range are plain stored integers with no range check here.
    /// </summary>
    public int Device_Status
    {
      get => this._prop_Device_Status.Value;
      set => this._prop_Device_Status.Value = value;
    }

    public virtual VELNENEX.Core.IValueProperty<int> _prop_Device_Range
    {
      get
      {
        if ((object) this._m_prop_Device_Range == null)
          this._CreateProperty<VELNENEX.Core.IValueProperty<int>>(EnergyStarMeasurement._fieldID_Device_Range, ref this._m_prop_Device_Range);
        return this._m_prop_Device_Range;
      }
      set => this._m_prop_Device_Range = value;
    }

    public int Device_Range
    {
      get => this._prop_Device_Range.Value;
      set => this._prop_Device_Range.Value = value;
    }

    public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.Types.Blob.BlobData> _prop_RawData
    {
      get
      {
        if ((object) this._m_prop_RawData == null)
          this._CreateProperty<VELNENEX.Core.IValueProperty<VELNENEX.Core.Types.Blob.BlobData>>(EnergyStarMeasurement._fieldID_RawData, ref this._m_prop_RawData);
        return this._m_prop_RawData;
      }
      set => this._m_prop_RawData = value;

    }

    public BlobData RawData
    {
      get => this._prop_RawData.Value;
      set => this._prop_RawData.Value = value;
    }

    /// <summary>
    /// Data is the blob that RecalculateFlicker unpacks as a Function1D. If it holds anything else,
    /// both flicker values become -1.
    /// </summary>
    public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.Types.Blob.BlobData> _prop_Data
    {
      get
      {
        if ((object) this._m_prop_Data == null)
          this._CreateProperty<VELNENEX.Core.IValueProperty<VELNENEX.Core.Types.Blob.BlobData>>(EnergyStarMeasurement._fieldID_Data, ref this._m_prop_Data);
        return this._m_prop_Data;
      }
      set => this._m_prop_Data = value;
    }

    public BlobData Data
    {
      get => this._prop_Data.Value;
      set => this._prop_Data.Value = value;
    }

    public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.Types.Blob.BlobData> _prop_FFTData
    {
      get
      {
        if ((object) this._m_prop_FFTData == null)
          this._CreateProperty<VELNENEX.Core.IValueProperty<VELNENEX.Core.Types.Blob.BlobData>>(EnergyStarMeasurement._fieldID_FFTData, ref this._m_prop_FFTData);
        return this._m_prop_FFTData;
      }
      set => this._m_prop_FFTData = value;
    }

    public BlobData FFTData
    {
      get => this._prop_FFTData.Value;
      set => this._prop_FFTData.Value = value;
    }

    /// <summary>
    /// Frequency is packed into the acceptability blob beside PercentFlicker, so it must hold its
    /// final value before RecalculateFlicker runs.
    /// </summary>
    public virtual VELNENEX.Core.IValueProperty<float> _prop_Frequency
    {
      get
      {
        if ((object) this._m_prop_Frequency == null)
          this._CreateProperty<VELNENEX.Core.IValueProperty<float>>(EnergyStarMeasurement._fieldID_Frequency, ref this._m_prop_Frequency);
        return this._m_prop_Frequency;
      }
      set => this._m_prop_Frequency = value;
    }

    public float Frequency
    {
      get => this._prop_Frequency.Value;
      set => this._prop_Frequency.Value = value;
    }

    public virtual VELNENEX.Core.IValueProperty<float> _prop_MeasurementPeriod
    {
      get
      {
        if ((object) this._m_prop_MeasurementPeriod == null)
          this._CreateProperty<VELNENEX.Core.IValueProperty<float>>(EnergyStarMeasurement._fieldID_MeasurementPeriod, ref this._m_prop_MeasurementPeriod);
        return this._m_prop_MeasurementPeriod;
      }
      set => this._m_prop_MeasurementPeriod = value;
    }

    public float MeasurementPeriod
    {
      get => this._prop_MeasurementPeriod.Value;
      set => this._prop_MeasurementPeriod.Value = value;
    }

    public virtual VELNENEX.Core.IValueProperty<float> _prop_EffectiveSamplingRate
    {
      get
      {
        if ((object) this._m_prop_EffectiveSamplingRate == null)
          this._CreateProperty<VELNENEX.Core.IValueProperty<float>>(EnergyStarMeasurement._fieldID_EffectiveSamplingRate, ref this._m_prop_EffectiveSamplingRate);
        return this._m_prop_EffectiveSamplingRate;
      }
      set => this._m_prop_EffectiveSamplingRate = value;
    }

    public float EffectiveSamplingRate
    {
      get => this._prop_EffectiveSamplingRate.Value;
      set => this._prop_EffectiveSamplingRate.Value = value;
    }

    /// <summary>
    /// Returns null unless the record is non-empty, has the "ELVIFEN/flickeracceptability" MIME type
    /// and is exactly 8 bytes long. Any other content, including a record from an older layout,
    /// yields null instead of an exception.
    /// </summary>
    public (float PercentResult, float FrequencyResult)? ParseFlickerAcceptability()
    {
      // Empty is checked first, which covers the blob that RecalculateFlicker stores when either
      // value is negative.
      if (this.FlickerAcceptability.IsEmpty)
        return null;
      if (this.FlickerAcceptability.MimeType != "ELVIFEN/flickeracceptability")
        return null;
      // The length check guards the two ToSingle reads below, which need bytes 0 to 7.
      if (this.FlickerAcceptability.Data.Length != (sizeof(float) + sizeof(float)))
        return null;
      // The offsets match the write order in RecalculateFlicker: percent first, frequency second.
      // The bytes are read in the machine's byte order, the same order in which they were written.
      float p = BitConverter.ToSingle(this.FlickerAcceptability.Data, 0);
      float f = BitConverter.ToSingle(this.FlickerAcceptability.Data, sizeof(float));

      return (p, f);
    }

  }
}

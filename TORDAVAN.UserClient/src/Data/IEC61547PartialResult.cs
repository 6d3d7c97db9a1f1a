#pragma warning disable 612, 618
using System;
using log4net;
using VELNENEX.Core;
using static VELNENEX.Core.Types.Blob;

namespace TORDAVAN.UserClient.Data
{
    /// <summary>
    /// Stored partial flicker-immunity result extending FlickerResult. It holds test voltage
    /// settings, Pst and Pinst values, raw sample data, and acquisition settings.
    /// </summary>
    public class IEC61547PartialResult : FlickerResult
    {
        #region public const Fields

        /// <summary>
        /// This string matches the GUID passed to _ClassID. Both must stay identical.
        /// </summary>
        public const String _ClassIDString = "bd6f7bf4-cf33-4083-b164-d830d521ff55";

        #endregion

        /// <summary>
        /// The logger name comes from the declaring type resolved by reflection in the static
        /// initializer, so it is IEC61547PartialResult, not FlickerResult.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region public static Fields

        /// <summary>
        /// _ClassID is parsed once, on first use of the class, from a literal typed separately from
        /// _ClassIDString.
        /// </summary>
        public static readonly ObjectID _ClassID = new ObjectID("bd6f7bf4-cf33-4083-b164-d830d521ff55");

        #region Fields

        /// <summary>
        /// These field GUIDs are the persistent keys for each property below. Existing stored
        /// results depend on them staying unchanged.
        /// </summary>
        public static readonly Guid _fieldID_Voltage_ModulationFrequency = new Guid("8045f624-fed2-41e9-971e-241fb989c125");
        /// <summary>
        /// Each of the fourteen keys is parsed once per process; malformed text would throw from
        /// the Guid constructor during type initialization, so the class could not be used at all.
        /// </summary>
        public static readonly Guid _fieldID_Voltage_RelativeFluctuation = new Guid("3640627d-6369-4ac9-8c59-9e1a5635ecb7");
        public static readonly Guid _fieldID_PstLM = new Guid("f8ab7dc5-c5b0-4ca5-b322-de913921c43a");
        public static readonly Guid _fieldID_PinstMax = new Guid("cc08b417-4927-4189-af2d-5b7084ea9d5d");
        public static readonly Guid _fieldID_Data = new Guid("decd2c0e-79a1-435b-8f04-adf399f7d753");
        public static readonly Guid _fieldID_SamplingRate = new Guid("62fa5dca-2102-4556-a88a-c82a21577a0f");
        /// <summary>
        /// Device_SamplingRate, Device_Oversampling and Device_Range each get a key distinct from
        /// SamplingRate and Range, so the reference and the number are stored independently and
        /// nothing in this class keeps them consistent.
        /// </summary>
        public static readonly Guid _fieldID_Device_SamplingRate = new Guid("f52bad57-2462-44dd-b08d-2fe929c6fe70");
        public static readonly Guid _fieldID_Device_Oversampling = new Guid("dd2ba0e3-18a0-46a2-af40-39dd299408ea");
        public static readonly Guid _fieldID_Device_Range = new Guid("9c9017a5-9438-4ba8-9d54-5f062ec61cfa");
        public static readonly Guid _fieldID_Range = new Guid("470d5ccd-061f-479d-a26e-495739acb97a");
        /// <summary>
        /// The key for ID is just another field key; the stored ID value is not derived from it or
        /// from _ClassID.
        /// </summary>
        public static readonly Guid _fieldID_ID = new Guid("80a40315-ea21-46ad-bcdd-de7a94debd68");
        public static readonly Guid _fieldID_MeasurementPeriod = new Guid("e246ad20-bad7-44de-834c-40ddd261e76b");
        public static readonly Guid _fieldID_Voltage_Measured = new Guid("93930015-6e3e-41c8-b4df-ed639a38c3d0");
        public static readonly Guid _fieldID_PulseVoltage_Measured = new Guid("286dad2a-ee69-4dbc-85e3-5a2ba66e7e81");

        #endregion


        #endregion

        #region Property declarations

        #region Voltage_ModulationFrequency

        private IValueProperty<float> _m_prop_Voltage_ModulationFrequency ;
        /// <summary>
        /// Like all properties in this class, it is created lazily on first access and cached.
        /// Assigning null causes it to be recreated on the next access.
        /// </summary>
        public virtual IValueProperty<float> _prop_Voltage_ModulationFrequency {
            // This getter is the only place that creates the property, and the accessors below
            // always reach it through this virtual getter, so an override in a subclass changes
            // where the values come from.
            get
            {
                if (null == _m_prop_Voltage_ModulationFrequency)
                {
                    // The backing field goes by ref, so _CreateProperty fills it; the getter
                    // returns the field as that call left it, without a second null test.
                    this._CreateProperty<IValueProperty<float>>(_fieldID_Voltage_ModulationFrequency, ref _m_prop_Voltage_ModulationFrequency);
                }

                return _m_prop_Voltage_ModulationFrequency;
            }
            set
            {
                // The setter only replaces the cached property object, without calling
                // _CreateProperty or writing a value; a non-null replacement is used as is by
                // later reads and writes.
                _m_prop_Voltage_ModulationFrequency = value;
            }
        }

        public float Voltage_ModulationFrequency
        {
            get { return _prop_Voltage_ModulationFrequency.Value; }
            // Both the get and the set call the _prop getter first, so writing a field on a fresh
            // object also creates its property.
            set { _prop_Voltage_ModulationFrequency.Value = value; }
        }

        #endregion
        #region Voltage_RelativeFluctuation

        private IValueProperty<float> _m_prop_Voltage_RelativeFluctuation ;
        public virtual IValueProperty<float> _prop_Voltage_RelativeFluctuation {
            get
            {
                if (null == _m_prop_Voltage_RelativeFluctuation)
                {
                    // Voltage_RelativeFluctuation has its own key and property, so it and
                    // Voltage_ModulationFrequency are separate floats and setting one never
                    // changes the other.
                    this._CreateProperty<IValueProperty<float>>(_fieldID_Voltage_RelativeFluctuation, ref _m_prop_Voltage_RelativeFluctuation);
                }

                return _m_prop_Voltage_RelativeFluctuation;
            }
            set
            {
                _m_prop_Voltage_RelativeFluctuation = value;
            }
        }

        public float Voltage_RelativeFluctuation
        {
            get { return _prop_Voltage_RelativeFluctuation.Value; }
            set { _prop_Voltage_RelativeFluctuation.Value = value; }
        }

        #endregion
        #region PstLM

        private IValueProperty<float> _m_prop_PstLM ;
        public virtual IValueProperty<float> _prop_PstLM {
            get
            {
                if (null == _m_prop_PstLM)
                {
                    this._CreateProperty<IValueProperty<float>>(_fieldID_PstLM, ref _m_prop_PstLM);
                }

                return _m_prop_PstLM;
            }
            set
            {
                _m_prop_PstLM = value;
            }
        }

        public float PstLM
        {
            get { return _prop_PstLM.Value; }
            // PstLM is a single float with no history kept here, so each write replaces the
            // earlier value.
            set { _prop_PstLM.Value = value; }
        }

        #endregion
        #region PinstMax

        private IValueProperty<float> _m_prop_PinstMax ;
        public virtual IValueProperty<float> _prop_PinstMax {
            get
            {
                if (null == _m_prop_PinstMax)
                {
                    this._CreateProperty<IValueProperty<float>>(_fieldID_PinstMax, ref _m_prop_PinstMax);
                }

                return _m_prop_PinstMax;
            }
            set
            {
                _m_prop_PinstMax = value;
            }
        }

        public float PinstMax
        {
            get { return _prop_PinstMax.Value; }
            // PinstMax is stored as its own float rather than derived from Data; nothing here
            // computes it from the samples, so it must be written separately.
            set { _prop_PinstMax.Value = value; }
        }

        #endregion
        #region Data

        private IValueProperty<BlobData> _m_prop_Data ;
        /// <summary>
        /// The raw sample data is held as a BlobData value, not as numeric fields.
        /// </summary>
        public virtual IValueProperty<BlobData> _prop_Data {
            get
            {
                if (null == _m_prop_Data)
                {
                    // The property is created as IValueProperty<BlobData>; BlobData needs no
                    // qualification because the using static import of VELNENEX.Core.Types.Blob
                    // brings its nested types into scope.
                    this._CreateProperty<IValueProperty<BlobData>>(_fieldID_Data, ref _m_prop_Data);
                }

                return _m_prop_Data;
            }
            set
            {
                _m_prop_Data = value;
            }
        }

        public BlobData Data
        {
            get { return _prop_Data.Value; }
            // Assigning Data replaces the blob held by the property as a whole; SamplingRate and
            // the other acquisition fields are not updated with it and must be set on their own.
            set { _prop_Data.Value = value; }
        }

        #endregion
        #region SamplingRate

        private IValueProperty<float> _m_prop_SamplingRate ;
        public virtual IValueProperty<float> _prop_SamplingRate {
            get
            {
                if (null == _m_prop_SamplingRate)
                {
                    this._CreateProperty<IValueProperty<float>>(_fieldID_SamplingRate, ref _m_prop_SamplingRate);
                }

                return _m_prop_SamplingRate;
            }
            set
            {
                _m_prop_SamplingRate = value;
            }
        }

        public float SamplingRate
        {
            get { return _prop_SamplingRate.Value; }
            // SamplingRate is a float, so a fractional rate can be stored; it is independent of
            // the Device_SamplingRate reference.
            set { _prop_SamplingRate.Value = value; }
        }

        #endregion
        #region Device_SamplingRate

        private IValueProperty<ObjectID> _m_prop_Device_SamplingRate ;
        /// <summary>
        /// Device_SamplingRate, Device_Oversampling and Device_Range hold ObjectID references,
        /// while SamplingRate and Range hold plain numbers. Both kinds are stored side by side.
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_Device_SamplingRate {
            get
            {
                if (null == _m_prop_Device_SamplingRate)
                {
                    this._CreateProperty<IValueProperty<ObjectID>>(_fieldID_Device_SamplingRate, ref _m_prop_Device_SamplingRate);
                }

                return _m_prop_Device_SamplingRate;
            }
            set
            {
                _m_prop_Device_SamplingRate = value;
            }
        }

        public ObjectID Device_SamplingRate
        {
            // Reading yields only the ObjectID; resolving it to the referenced object is left to
            // the caller.
            get { return _prop_Device_SamplingRate.Value; }
            set { _prop_Device_SamplingRate.Value = value; }
        }

        #endregion
        #region Device_Oversampling

        private IValueProperty<ObjectID> _m_prop_Device_Oversampling ;
        public virtual IValueProperty<ObjectID> _prop_Device_Oversampling {
            get
            {
                if (null == _m_prop_Device_Oversampling)
                {
                    // Device_Oversampling has no numeric counterpart in this class; the reference
                    // is the only oversampling field stored here.
                    this._CreateProperty<IValueProperty<ObjectID>>(_fieldID_Device_Oversampling, ref _m_prop_Device_Oversampling);
                }

                return _m_prop_Device_Oversampling;
            }
            set
            {
                _m_prop_Device_Oversampling = value;
            }
        }

        public ObjectID Device_Oversampling
        {
            get { return _prop_Device_Oversampling.Value; }
            set { _prop_Device_Oversampling.Value = value; }
        }

        #endregion
        #region Device_Range

        private IValueProperty<ObjectID> _m_prop_Device_Range ;
        public virtual IValueProperty<ObjectID> _prop_Device_Range {
            get
            {
                if (null == _m_prop_Device_Range)
                {
                    this._CreateProperty<IValueProperty<ObjectID>>(_fieldID_Device_Range, ref _m_prop_Device_Range);
                }

                return _m_prop_Device_Range;
            }
            set
            {
                _m_prop_Device_Range = value;
            }
        }

        public ObjectID Device_Range
        {
            get { return _prop_Device_Range.Value; }
            // Like Device_SamplingRate, this returns an identifier; Range below holds the numeric
            // value separately.
            set { _prop_Device_Range.Value = value; }
        }

        #endregion
        #region Range

        private IValueProperty<int> _m_prop_Range ;
        /// <summary>
        /// Range is stored as an int, unlike the float measurement values.
        /// </summary>
        public virtual IValueProperty<int> _prop_Range {
            get
            {
                if (null == _m_prop_Range)
                {
                    // Range and ID are the only fields created as IValueProperty<int>; the type
                    // here and the int accessor below must change together.
                    this._CreateProperty<IValueProperty<int>>(_fieldID_Range, ref _m_prop_Range);
                }

                return _m_prop_Range;
            }
            set
            {
                _m_prop_Range = value;
            }
        }

        public int Range
        {
            get { return _prop_Range.Value; }
            // Range takes an int, so a caller holding a computed float must convert it before
            // assigning.
            set { _prop_Range.Value = value; }
        }

        #endregion
        #region ID

        private IValueProperty<int> _m_prop_ID ;
        /// <summary>
        /// ID is a stored int field. It is separate from the object's ObjectID and from _ClassID.
        /// </summary>
        public virtual IValueProperty<int> _prop_ID {
            get
            {
                if (null == _m_prop_ID)
                {
                    this._CreateProperty<IValueProperty<int>>(_fieldID_ID, ref _m_prop_ID);
                }

                return _m_prop_ID;
            }
            set
            {
                _m_prop_ID = value;
            }
        }

        public int ID
        {
            get { return _prop_ID.Value; }
            // ID is read and written like the other fields, through its lazily created property,
            // and nothing here keeps it unique.
            set { _prop_ID.Value = value; }
        }

        #endregion
        #region MeasurementPeriod

        private IValueProperty<float> _m_prop_MeasurementPeriod ;
        public virtual IValueProperty<float> _prop_MeasurementPeriod {
            get
            {
                if (null == _m_prop_MeasurementPeriod)
                {
                    this._CreateProperty<IValueProperty<float>>(_fieldID_MeasurementPeriod, ref _m_prop_MeasurementPeriod);
                }

                return _m_prop_MeasurementPeriod;
            }
            set
            {
                _m_prop_MeasurementPeriod = value;
            }
        }

        public float MeasurementPeriod
        {
            get { return _prop_MeasurementPeriod.Value; }
            // MeasurementPeriod is a float with no unit fixed in this class; nothing here checks
            // it against the sample count in Data.
            set { _prop_MeasurementPeriod.Value = value; }
        }

        #endregion
        #region Voltage_Measured

        private IValueProperty<float> _m_prop_Voltage_Measured ;
        public virtual IValueProperty<float> _prop_Voltage_Measured {
            get
            {
                if (null == _m_prop_Voltage_Measured)
                {
                    this._CreateProperty<IValueProperty<float>>(_fieldID_Voltage_Measured, ref _m_prop_Voltage_Measured);
                }

                return _m_prop_Voltage_Measured;
            }
            set
            {
                _m_prop_Voltage_Measured = value;
            }
        }

        public float Voltage_Measured
        {
            get { return _prop_Voltage_Measured.Value; }
            // Voltage_Measured and PulseVoltage_Measured are stored apart from the Voltage_
            // settings above, so a measured value can differ from the set value without either
            // being overwritten.
            set { _prop_Voltage_Measured.Value = value; }
        }

        #endregion
        #region PulseVoltage_Measured

        private IValueProperty<float> _m_prop_PulseVoltage_Measured ;
        public virtual IValueProperty<float> _prop_PulseVoltage_Measured {
            get
            {
                if (null == _m_prop_PulseVoltage_Measured)
                {
                    this._CreateProperty<IValueProperty<float>>(_fieldID_PulseVoltage_Measured, ref _m_prop_PulseVoltage_Measured);
                }

                return _m_prop_PulseVoltage_Measured;
            }
            set
            {
                _m_prop_PulseVoltage_Measured = value;
            }
        }

        public float PulseVoltage_Measured
        {
            get { return _prop_PulseVoltage_Measured.Value; }
            // PulseVoltage_Measured follows the same pattern and is the last field this class adds
            // on top of FlickerResult.
            set { _prop_PulseVoltage_Measured.Value = value; }
        }

        #endregion

        #endregion

        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        public IEC61547PartialResult(IComplexProperty parent) : base(parent)
        {
        }

        #endregion
    }
}

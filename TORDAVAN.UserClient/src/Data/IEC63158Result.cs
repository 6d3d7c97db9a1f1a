/*
 * Keeps an IEC63158 flicker result: the stored raw and processed blobs, effective sampling rate,
 * measurement duration, frequency, device status, range and oversampling ID, plus the SVM value
 * derived from them. RecalculateAll runs the full chain in a fixed order: StoreRawData,
 * ReAnalyzeFFT, RecalculateFlickerFrequency, Recalculate10Periods and finally RecalculateSVM.
 * ReCalculateFlickerAndPeriods reruns only the middle three on what is already stored. The
 * protected override properties are the hooks through which FlickerResult code reaches this
 * class's persisted fields. Every persisted field is a framework property created lazily from its
 * field GUID on first access.
 */
using log4net;
using TORDAVAN.General;
using TORDAVAN.UserClient.Data.Blocks;
using VELNENEX.Core;
using static VELNENEX.Core.Types.Blob;
using VELNENEX.Reports;
using System;
using Tools.Lighting.Flicker;

namespace TORDAVAN.UserClient.Data
{
    public class IEC63158Result : FlickerResult
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The ID of the class represented by this object
        /// </summary>		
        public const string _ClassIDString = "dbe86e2f-7f6a-4c02-8432-8e9d6851786d";
        /// <summary>
        /// Hides the inherited _ClassID with this class's own ID, so a lookup through
        /// IEC63158Result._ClassID yields this class rather than the base.
        /// </summary>
        new public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString); // a good ClassID 

        public IEC63158Result(IComplexProperty parent) : base(parent) { }

        #region recalculation methods

        /// <summary>
        /// Order matters: StoreRawData runs before the analysis steps, and RecalculateSVM runs
        /// last, so it reads Data only after the FFT, flicker frequency and period steps have run.
        /// </summary>
        public override void RecalculateAll(ResultFlicker result)
        {
            StoreRawData(result);
            ReAnalyzeFFT();
            RecalculateFlickerFrequency();
            Recalculate10Periods();
            RecalculateSVM();
        }

        /// <summary>
        /// Runs the same analysis as RecalculateAll but skips StoreRawData and RecalculateSVM, so
        /// the stored raw data and the current SVM value are left as they are.
        /// </summary>
        public void ReCalculateFlickerAndPeriods()
        {
            ReAnalyzeFFT();
            RecalculateFlickerFrequency();
            Recalculate10Periods();
        }

        #endregion

        #region private helper method(s)

        /// <summary>
        /// Each override routes a base-class hook to this class's own persisted property, so base
        /// code reading or writing RawDataProperty works on RawData here.
        /// </summary>
        protected override BlobData RawDataProperty
        {
            get { return this.RawData; }
            set { this.RawData = value; }
        }
        protected override BlobData DataProperty
        {
            get { return this.Data; }
            set { this.Data = value; }
        }
        protected override float EffectiveSamplingRateProperty
        {
            get { return this.EffectiveSamplingRate; }
            set { this.EffectiveSamplingRate = value; }
        }
        /// <summary>
        /// The base's measurement period is stored in MeasurementDuration; the names differ, but
        /// both refer to the same persisted float.
        /// </summary>
        protected override float MeasurementPeriodProperty
        {
            get { return this.MeasurementDuration; }
            set { this.MeasurementDuration = value; }
        }
        protected override float FrequencyProperty
        {
            get { return this.Frequency; }
            set { this.Frequency = value; }
        }

        /// <summary>
        /// Unpacks Data as a Function1D and computes SVM from its Y samples. The sampling rate is
        /// multiplied by 1000 before the call, so an EffectiveSamplingRate of 2.5 is passed as
        /// 2500. When Data does not unpack to a Function1D, or Y is null or empty, SVM is set to -1
        /// instead.
        /// </summary>
        private void RecalculateSVM()
        {
            var function = BlockData.TryUnpack(this.Data) as Function1D;
            // The null-conditional test covers both a failed cast, where as yields null, and a
            // Function1D without samples, so CalculateSVM is only called with a non-empty array.
            if (function?.Y != null && function.Y.Length > 0)
                this.SVM = (float)Tools.Lighting.Flicker.IEC63158.CalculateSVM(function.Y, EffectiveSamplingRateProperty * 1000);
            else
                this.SVM = -1;
        }
        #endregion

        #region PropertyHandling
        /// <summary>
        /// Like every field ID here, this GUID is the metadata key for SVM and must not collide
        /// with another field's GUID.
        /// </summary>
        public static readonly Guid _fieldID_SVM = new Guid("9400b28e-c066-4871-95ae-6f93bb7ebae7");        //!< field id is key to metadata

        private IValueProperty<float> _m_prop_SVM;
        public virtual IValueProperty<float> _prop_SVM
        {
            get
            {
                // The first read creates the SVM property through _CreateProperty and caches it;
                // later reads return the cached object.
                if (null == _m_prop_SVM)
                    _CreateProperty(_fieldID_SVM, ref _m_prop_SVM);
                return _m_prop_SVM;
            }
            set
            {
                // Replacing the property object skips creation; a null assignment lets the next
                // read recreate it.
                _m_prop_SVM = value;
            }
        }

        public Single SVM
        {
            get { return this._prop_SVM.Value; }
            // Setting SVM writes through the property object, so the first write also triggers its
            // lazy creation.
            set { this._prop_SVM.Value = value; }
        }


        public static readonly Guid _fieldID_Device_Status = new Guid("123b4fc2-5458-4708-ab49-8cc5e4d6cf1b");        //!< field id is key to metadata

        private IValueProperty<int> _m_prop_Device_Status;
        public virtual IValueProperty<int> _prop_Device_Status
        {
            get
            {
                if (null == _m_prop_Device_Status)
                    _CreateProperty(_fieldID_Device_Status, ref _m_prop_Device_Status);
                return _m_prop_Device_Status;
            }
            set
            {
                _m_prop_Device_Status = value;
            }
        }

        /// <summary>
        /// Device_Status and Device_Range are plain Int32 values that this class itself never reads
        /// or writes.
        /// </summary>
        public Int32 Device_Status
        {
            get { return this._prop_Device_Status.Value; }
            set { this._prop_Device_Status.Value = value; }
        }


        public static readonly Guid _fieldID_Device_Range = new Guid("2727e55c-7fff-4791-997b-059864def757");        //!< field id is key to metadata

        private IValueProperty<int> _m_prop_Device_Range;
        public virtual IValueProperty<int> _prop_Device_Range
        {
            get
            {
                if (null == _m_prop_Device_Range)
                    _CreateProperty(_fieldID_Device_Range, ref _m_prop_Device_Range);
                return _m_prop_Device_Range;
            }
            set
            {
                _m_prop_Device_Range = value;
            }
        }

        public Int32 Device_Range
        {
            get { return this._prop_Device_Range.Value; }
            set { this._prop_Device_Range.Value = value; }
        }


        public static readonly Guid _fieldID_RawData = new Guid("fb16f086-8e5b-47c0-a88d-a0b7025ba160");        //!< field id is key to metadata

        private IValueProperty<BlobData> _m_prop_RawData;
        public virtual IValueProperty<BlobData> _prop_RawData
        {
            get
            {
                if (null == _m_prop_RawData)
                    _CreateProperty(_fieldID_RawData, ref _m_prop_RawData);
                return _m_prop_RawData;
            }
            set
            {
                _m_prop_RawData = value;
            }
        }

        /// <summary>
        /// RawData is what the RawDataProperty hook exposes to the base class.
        /// </summary>
        public BlobData RawData
        {
            get { return this._prop_RawData.Value; }
            set { this._prop_RawData.Value = value; }
        }


        public static readonly Guid _fieldID_EffectiveSamplingRate = new Guid("2e5abfd2-8161-4a3e-a282-f03b83c36630");        //!< field id is key to metadata

        private IValueProperty<float> _m_prop_EffectiveSamplingRate;
        public virtual IValueProperty<float> _prop_EffectiveSamplingRate
        {
            get
            {
                if (null == _m_prop_EffectiveSamplingRate)
                    _CreateProperty(_fieldID_EffectiveSamplingRate, ref _m_prop_EffectiveSamplingRate);
                return _m_prop_EffectiveSamplingRate;
            }
            set
            {
                _m_prop_EffectiveSamplingRate = value;
            }
        }

        /// <summary>
        /// EffectiveSamplingRate reaches RecalculateSVM through EffectiveSamplingRateProperty and
        /// is multiplied by 1000 there.
        /// </summary>
        public Single EffectiveSamplingRate
        {
            get { return this._prop_EffectiveSamplingRate.Value; }
            set { this._prop_EffectiveSamplingRate.Value = value; }
        }


        public static readonly Guid _fieldID_MeasurementDuration = new Guid("d889fca8-74b2-4113-ab86-7870425bb6e1");        //!< field id is key to metadata

        private IValueProperty<float> _m_prop_MeasurementDuration;
        public virtual IValueProperty<float> _prop_MeasurementDuration
        {
            get
            {
                if (null == _m_prop_MeasurementDuration)
                    _CreateProperty(_fieldID_MeasurementDuration, ref _m_prop_MeasurementDuration);
                return _m_prop_MeasurementDuration;
            }
            set
            {
                _m_prop_MeasurementDuration = value;
            }
        }

        public Single MeasurementDuration
        {
            get { return this._prop_MeasurementDuration.Value; }
            set { this._prop_MeasurementDuration.Value = value; }
        }


        public static readonly Guid _fieldID_Frequency = new Guid("f5fe21ab-5a47-4289-a1c1-0511eb01747c");        //!< field id is key to metadata

        private IValueProperty<float> _m_prop_Frequency;
        public virtual IValueProperty<float> _prop_Frequency
        {
            get
            {
                if (null == _m_prop_Frequency)
                    _CreateProperty(_fieldID_Frequency, ref _m_prop_Frequency);
                return _m_prop_Frequency;
            }
            set
            {
                _m_prop_Frequency = value;
            }
        }

        /// <summary>
        /// Frequency is the field behind the base's FrequencyProperty hook.
        /// </summary>
        public Single Frequency
        {
            get { return this._prop_Frequency.Value; }
            set { this._prop_Frequency.Value = value; }
        }


        public static readonly Guid _fieldID_Data = new Guid("a9eaee28-db83-4ae3-aa85-03859c6092cd");        //!< field id is key to metadata

        private IValueProperty<BlobData> _m_prop_Data;
        public virtual IValueProperty<BlobData> _prop_Data
        {
            get
            {
                if (null == _m_prop_Data)
                    _CreateProperty(_fieldID_Data, ref _m_prop_Data);
                return _m_prop_Data;
            }
            set
            {
                _m_prop_Data = value;
            }
        }

        /// <summary>
        /// Data is the blob that RecalculateSVM unpacks; if it does not hold a Function1D, SVM
        /// becomes -1.
        /// </summary>
        public BlobData Data
        {
            get { return this._prop_Data.Value; }
            set { this._prop_Data.Value = value; }
        }


        public static readonly Guid _fieldID_Device_Oversampling = new Guid("61e9945a-e5f1-45a5-af00-01b97389324b");        //!< field id is key to metadata

        private IValueProperty<ObjectID> _m_prop_Device_Oversampling;
        public virtual IValueProperty<ObjectID> _prop_Device_Oversampling
        {
            get
            {
                if (null == _m_prop_Device_Oversampling)
                    _CreateProperty(_fieldID_Device_Oversampling, ref _m_prop_Device_Oversampling);
                return _m_prop_Device_Oversampling;
            }
            set
            {
                _m_prop_Device_Oversampling = value;
            }
        }

        /// <summary>
        /// Unlike the other device fields, oversampling is stored as an ObjectID rather than a
        /// number.
        /// </summary>
        public ObjectID Device_Oversampling
        {
            get { return this._prop_Device_Oversampling.Value; }
            set { this._prop_Device_Oversampling.Value = value; }
        }

        #endregion
    }
}

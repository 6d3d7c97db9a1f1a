/*
 * Holds an IEC61547 total result as a FlickerResult that also implements IIteration, adding
 * AC_Voltage and AC_Frequency floats and a container of ObjectIDs under Measurements. Each field
 * is backed by a framework property object that is created on first access from its field GUID and
 * then cached in a private field. The public value accessors and the container accessor all go
 * through these lazily built properties.
 */
using log4net;
using System;
using Tools.Lighting;
using VELNENEX.Core;
using TORDAVAN.General;
using VELNENEX.Reports;
using TORDAVAN.UserClient.Data.Blocks;
using static VELNENEX.Core.Types.Blob;
using Tools.Lighting.Flicker;

namespace TORDAVAN.UserClient.Data
{
    /// <summary>
    ///  storage for the total results measured according to IEC61547
    /// </summary>
    public class IEC61547TotalResult : FlickerResult, IIteration
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The ID of the class represented by this object
        /// </summary>		
        public const string _ClassIDString = "0f280125-37df-4410-9b03-016253696d5e";
        /// <summary>
        /// The new modifier hides the base class's _ClassID, so code reading
        /// IEC61547TotalResult._ClassID gets this class's own ID built from _ClassIDString.
        /// </summary>
        new public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString); // a good ClassID 

        public IEC61547TotalResult(IComplexProperty parent) : base(parent) { }

        /// <summary>
        /// Each field GUID is the key under which _CreateProperty finds the field's metadata, so it
        /// has to stay unique and unchanged.
        /// </summary>
        public static readonly Guid _fieldID_AC_Voltage = new Guid("34e3fae2-04a7-466b-a8e5-284329f8d449");        //!< field id is key to metadata

        private IValueProperty<float> _m_prop_AC_Voltage;
        public virtual IValueProperty<float> _prop_AC_Voltage
        {
            get
            {
                // Lazy creation: the backing field is passed by ref, so whatever _CreateProperty
                // stores there is cached and returned on this read and on later reads.
                if (null == _m_prop_AC_Voltage)
                    _CreateProperty(_fieldID_AC_Voltage, ref _m_prop_AC_Voltage);
                return _m_prop_AC_Voltage;
            }
            set
            {
                // Assigning replaces the property object itself without calling _CreateProperty;
                // assigning null makes the next read create one again.
                _m_prop_AC_Voltage = value;
            }
        }

        public Single AC_Voltage
        {
            get { return this._prop_AC_Voltage.Value; }
            set { this._prop_AC_Voltage.Value = value; }
        }


        public static readonly Guid _fieldID_AC_Frequency = new Guid("761afd5e-1e04-48aa-bc0a-e46dfb2d31b7");        //!< field id is key to metadata

        private IValueProperty<float> _m_prop_AC_Frequency;
        public virtual IValueProperty<float> _prop_AC_Frequency
        {
            get
            {
                if (null == _m_prop_AC_Frequency)
                    _CreateProperty(_fieldID_AC_Frequency, ref _m_prop_AC_Frequency);
                return _m_prop_AC_Frequency;
            }
            set
            {
                _m_prop_AC_Frequency = value;
            }
        }

        public Single AC_Frequency
        {
            get { return this._prop_AC_Frequency.Value; }
            set { this._prop_AC_Frequency.Value = value; }
        }


        public static readonly Guid _fieldID_Measurements = new Guid("c7fb7f7e-1a8b-46ce-9e8a-4f839fd8a017");        //!< field id is key to metadata

        private IContainerValueProperty<ObjectID> _m_prop_Measurements;
        public virtual IContainerValueProperty<ObjectID> _prop_Measurements
        {
            get
            {
                if (null == _m_prop_Measurements)
                    _CreateProperty(_fieldID_Measurements, ref _m_prop_Measurements);
                return _m_prop_Measurements;
            }
            set
            {
                _m_prop_Measurements = value;
            }
        }

        /// <summary>
        /// Unlike the float accessors, this returns the container property object itself rather
        /// than a value, so callers work on the container directly.
        /// </summary>
        public IContainerValueProperty<ObjectID> Measurements
        {
            get { return this._prop_Measurements; }
            set { this._prop_Measurements = value; }
        }

    }
}

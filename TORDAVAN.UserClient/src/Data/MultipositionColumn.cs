/*
 * Describes one column entry as a ComplexValue with five floats: horizontalPosition, DeviceResult,
 * measureResult, lowerLimit and upperLimit. MultipositionRow holds these objects in its Columns
 * container. Each float is backed by a framework property that is created from its field GUID on
 * first access and then cached. The public accessors read and write that property's Value.
 */
using System;

using VELNENEX.Core;


namespace TORDAVAN.UserClient.Data
{
    public class MultipositionColumn : ComplexValue
    {
        public MultipositionColumn(VELNENEX.Core.IComplexProperty parent) : base(parent) { }
        /// <summary>
        /// Must stay distinct from the class IDs of MultipositionRow and Point, which share most of
        /// this string.
        /// </summary>
        public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID("7e4117e5-4711-c1a5-0202-000000000001");

        /// <summary>
        /// Only delegates to the base initialisation; the column fields are not set here and are
        /// instead created lazily by their accessors.
        /// </summary>
        public override void _Initialize()
        {
            base._Initialize();
        }

        public static readonly Guid _fieldID_horizontalPosition = new Guid("fdf62ba3-0c3e-41c0-8627-68871136c38c");        //!< field id is key to metadata

        private VELNENEX.Core.IValueProperty<float> _m_prop_horizontalPosition;
        public virtual VELNENEX.Core.IValueProperty<float> _prop_horizontalPosition
        {
            get
            {
                // Lazy creation: _CreateProperty receives the backing field by ref, and the result
                // is cached for later reads.
                if (null == _m_prop_horizontalPosition)
                    _CreateProperty(_fieldID_horizontalPosition, ref _m_prop_horizontalPosition);
                return _m_prop_horizontalPosition;
            }
            set
            {
                // Assigning replaces the property object without creating one; after a null
                // assignment the next read creates it again.
                _m_prop_horizontalPosition = value;
            }
        }

        public float horizontalPosition
        {
            // Reading or writing horizontalPosition goes through _prop_horizontalPosition, so the
            // first use in either direction creates the property.
            get { return this._prop_horizontalPosition.Value; }
            set { this._prop_horizontalPosition.Value = value; }
        }


        /// <summary>
        /// DeviceResult and measureResult are stored side by side as separate fields with their own
        /// GUIDs; this class does not compare or combine them.
        /// </summary>
        public static readonly Guid _fieldID_DeviceResult = new Guid("4acbc26d-50c7-443a-a619-63af8e182a01");        //!< field id is key to metadata

        private VELNENEX.Core.IValueProperty<float> _m_prop_DeviceResult;
        public virtual VELNENEX.Core.IValueProperty<float> _prop_DeviceResult
        {
            get
            {
                if (null == _m_prop_DeviceResult)
                    _CreateProperty(_fieldID_DeviceResult, ref _m_prop_DeviceResult);
                return _m_prop_DeviceResult;
            }
            set
            {
                _m_prop_DeviceResult = value;
            }
        }

        public float DeviceResult
        {
            get { return this._prop_DeviceResult.Value; }
            set { this._prop_DeviceResult.Value = value; }
        }

        public static readonly Guid _fieldID_measureResult = new Guid("0bf2a7fb-a7e0-406c-80f4-ffe8842067c3");        //!< field id is key to metadata

        private VELNENEX.Core.IValueProperty<float> _m_prop_measureResult;
        public virtual VELNENEX.Core.IValueProperty<float> _prop_measureResult
        {
            get
            {
                if (null == _m_prop_measureResult)
                    _CreateProperty(_fieldID_measureResult, ref _m_prop_measureResult);
                return _m_prop_measureResult;
            }
            set
            {
                _m_prop_measureResult = value;
            }
        }

        public float measureResult
        {
            get { return this._prop_measureResult.Value; }
            set { this._prop_measureResult.Value = value; }
        }

        /// <summary>
        /// lowerLimit and upperLimit are only stored here; nothing in this class checks them
        /// against each other or against the results.
        /// </summary>
        public static readonly Guid _fieldID_lowerLimit = new Guid("504d11a2-9270-4e20-baee-667ee1afe32f");        //!< field id is key to metadata

        private VELNENEX.Core.IValueProperty<float> _m_prop_lowerLimit;
        public virtual VELNENEX.Core.IValueProperty<float> _prop_lowerLimit
        {
            get
            {
                if (null == _m_prop_lowerLimit)
                    _CreateProperty(_fieldID_lowerLimit, ref _m_prop_lowerLimit);
                return _m_prop_lowerLimit;
            }
            set
            {
                _m_prop_lowerLimit = value;
            }
        }

        public float lowerLimit
        {
            get { return this._prop_lowerLimit.Value; }
            set { this._prop_lowerLimit.Value = value; }
        }

        public static readonly Guid _fieldID_upperLimit = new Guid("777764ed-5d21-46ac-99a1-cab84636de22");        //!< field id is key to metadata

        private VELNENEX.Core.IValueProperty<float> _m_prop_upperLimit;
        public virtual VELNENEX.Core.IValueProperty<float> _prop_upperLimit
        {
            get
            {
                if (null == _m_prop_upperLimit)
                    _CreateProperty(_fieldID_upperLimit, ref _m_prop_upperLimit);
                return _m_prop_upperLimit;
            }
            set
            {
                _m_prop_upperLimit = value;
            }
        }

        public float upperLimit
        {
            get { return this._prop_upperLimit.Value; }
            set { this._prop_upperLimit.Value = value; }
        }
    }
}

/*
 * PowerRamping is a singleton datatype that names four ramp options by fixed ObjectIDs and holds
 * four integer parameters. Each parameter is read and written through a value property that is
 * created on first use from its field GUID. Each _prop_ getter calls base._CreateProperty only
 * while its backing field is null, so the first access creates the property and later accesses
 * reuse it. The plain properties Start, Count, Delay and Limes pass straight through to that
 * property's Value. _Initialize only defers to the base class.
 */
using System;
using VELNENEX.Core;
using Tools.General;

namespace TORDAVAN.UserClient.Datatypes
{
    /// <summary>
    /// Ramping speed options plus their parameters Start, Count, Delay and Limes, each stored as an
    /// int.
    /// </summary>
    public class PowerRamping : Singleton
    {
        /// <summary>
        /// The class ID and the option IDs are fixed literals, so changing one breaks equality with
        /// any copy of the old ID held elsewhere.
        /// </summary>
        public static new readonly ObjectID _ClassID = new ObjectID("7e4117e5-4711-e747-0016-000000000001");
        /// <summary>
        /// The options are bare ObjectIDs with no order or number attached, and nothing in this
        /// class links them to the four parameter fields.
        /// </summary>
        public static readonly ObjectID rampSlow = new ObjectID("7e4117e5-4711-e70b-0016-000000000001");
        public static readonly ObjectID rampNormal = new ObjectID("7e4117e5-4711-e70b-0016-000000000002");
        public static readonly ObjectID rampFast = new ObjectID("7e4117e5-4711-e70b-0016-000000000003");
        public static readonly ObjectID rampSwitch = new ObjectID("7e4117e5-4711-e70b-0016-000000000004");
        /// <summary>
        /// These field GUIDs differ only in the last digit; a new field needs its own distinct
        /// GUID.
        /// </summary>
        public static readonly Guid _fieldID_Start = new Guid("b817af34-3402-4a5f-9c8b-ff5355850d02");
        public static readonly Guid _fieldID_Count = new Guid("b817af34-3402-4a5f-9c8b-ff5355850d03");
        public static readonly Guid _fieldID_Delay = new Guid("b817af34-3402-4a5f-9c8b-ff5355850d04");
        public static readonly Guid _fieldID_Limes = new Guid("b817af34-3402-4a5f-9c8b-ff5355850d05");
        // IMPLEMENTATION

        #region Field _prop_Start

        private IValueProperty<int> _m_prop_Start = null;
        /// <summary>
        /// Created lazily from _fieldID_Start on first access; the other three fields follow the
        /// same pattern.
        /// </summary>
        public virtual IValueProperty<int> _prop_Start
        {
            get
            {
                // The null check makes creation happen once per instance, unless the setter later
                // stores null, in which case the next read creates a fresh property.
                if (_m_prop_Start == null)
                {
                    // _CreateProperty fills the backing field through ref, so the GUID passed here
                    // is the only link between Start and its storage key.
                    base._CreateProperty(_fieldID_Start, ref _m_prop_Start);
                }

                return _m_prop_Start;
            }
            set
            {
                // This setter bypasses _CreateProperty entirely, so an assigned property object is
                // used as given.
                _m_prop_Start = value;
            }
        }
        public int Start
        {
            get
            {
                // The value is read from the property on every access rather than cached as an
                // int, so changes made through the property object show up here at once.
                return _prop_Start.Value;
            }
            set
            {
                _prop_Start.Value = value;
            }
        }

        #endregion

        #region Field _prop_Count

        private IValueProperty<int> _m_prop_Count = null;
        public virtual IValueProperty<int> _prop_Count
        {
            get
            {
                if (_m_prop_Count == null)
                {
                    // Same lazy pattern as Start, keyed by _fieldID_Count; passing another field's
                    // GUID would tie Count to that field's key.
                    base._CreateProperty(_fieldID_Count, ref _m_prop_Count);
                }

                return _m_prop_Count;
            }
            set
            {
                _m_prop_Count = value;
            }
        }
        public int Count
        {
            get
            {
                return _prop_Count.Value;
            }
            set
            {
                _prop_Count.Value = value;
            }
        }

        #endregion

        #region Field _prop_Delay

        private IValueProperty<int> _m_prop_Delay = null;
        public virtual IValueProperty<int> _prop_Delay
        {
            get
            {
                if (_m_prop_Delay == null)
                {
                    base._CreateProperty(_fieldID_Delay, ref _m_prop_Delay);
                }

                return _m_prop_Delay;
            }
            set
            {
                _m_prop_Delay = value;
            }
        }
        public int Delay
        {
            get
            {
                return _prop_Delay.Value;
            }
            set
            {
                _prop_Delay.Value = value;
            }
        }

        #endregion

        #region Field _prop_Limes

        private IValueProperty<int> _m_prop_Limes = null;
        public virtual IValueProperty<int> _prop_Limes
        {
            get
            {
                if (_m_prop_Limes == null)
                {
                    // Keyed by _fieldID_Limes, the last of the four GUIDs that differ only in
                    // their final digit.
                    base._CreateProperty(_fieldID_Limes, ref _m_prop_Limes);
                }

                return _m_prop_Limes;
            }
            set
            {
                _m_prop_Limes = value;
            }
        }
        public int Limes
        {
            get
            {
                return _prop_Limes.Value;
            }
            set
            {
                _prop_Limes.Value = value;
            }
        }

        #endregion

        // CONSTRUCTION
        public PowerRamping(IComplexProperty parent) : base(parent)
        {
        }
        #region Initialization

        // Initializes the object after creation, but not as part of the constructor because initialization requires an
        // already established CoreClient connection
        public override void _Initialize()
        {
            // Only base initialization, deferred until the CoreClient connection exists.
            base._Initialize();
        }
        #endregion
    }
}

/*
 * Persists a float interval as four value properties: two bound values and two flags saying
 * whether each bound applies. It converts to and from the Tools.Math.FloatInterval struct, and
 * each property is created lazily on the first read of its _prop_ accessor. The OrNull views turn
 * a cleared flag into null, ToStruct builds the struct from them, and every Set overload ends in
 * Set(Tools.Math.FloatInterval), which writes all four fields.
 */
using System;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.Datatypes {
    public class FloatInterval : ComplexValue {
        public const string _ClassIDString = "0571efa5-ff46-489a-8a69-53f5bb51da9a";

        public FloatInterval(IComplexProperty parent) : base(parent) {
        }

        private IValueProperty<float> _m_prop_LeftBound;

        public virtual IValueProperty<float> _prop_LeftBound {
            get {
                if(_m_prop_LeftBound == null) {
                    _CreateProperty(_fieldID_LeftBound, ref _m_prop_LeftBound);
                }
                return _m_prop_LeftBound;
            }
            set => _m_prop_LeftBound = value;
        }

        public float LeftBound {
            get => _prop_LeftBound.Value;
            set => _prop_LeftBound.Value = value;
        }

        private IValueProperty<float> _m_prop_RightBound;

        public virtual IValueProperty<float> _prop_RightBound {
            get {
                if(_m_prop_RightBound == null) {
                    _CreateProperty(_fieldID_RightBound, ref _m_prop_RightBound);
                }
                return _m_prop_RightBound;
            }
            set => _m_prop_RightBound = value;
        }

        public float RightBound {
            get => _prop_RightBound.Value;
            set => _prop_RightBound.Value = value;
        }

        private IValueProperty<bool> _m_prop_HasLeftBound;

        public virtual IValueProperty<bool> _prop_HasLeftBound {
            get {
                if(_m_prop_HasLeftBound == null) {
                    _CreateProperty(_fieldID_HasLeftBound, ref _m_prop_HasLeftBound);
                }
                return _m_prop_HasLeftBound;
            }
            set => _m_prop_HasLeftBound = value;
        }

        public bool HasLeftBound {
            get => _prop_HasLeftBound.Value;
            set => _prop_HasLeftBound.Value = value;
        }

        /// <summary>
        /// Returns LeftBound only when HasLeftBound is true, so a number left stored on an
        /// unbounded side is ignored. For example, HasLeftBound false with LeftBound 3 gives null.
        /// </summary>
        public float? LeftBoundOrNull => HasLeftBound ? LeftBound : (float?) null;

        private IValueProperty<bool> _m_prop_HasRightBound;

        public virtual IValueProperty<bool> _prop_HasRightBound {
            get {
                if(_m_prop_HasRightBound == null) {
                    _CreateProperty(_fieldID_HasRightBound, ref _m_prop_HasRightBound);
                }
                return _m_prop_HasRightBound;
            }
            set => _m_prop_HasRightBound = value;
        }

        public bool HasRightBound {
            get => _prop_HasRightBound.Value;
            set => _prop_HasRightBound.Value = value;
        }

        public float? RightBoundOrNull => HasRightBound ? RightBound : (float?) null;

        public static readonly ObjectID _ClassID = new ObjectID("0571efa5-ff46-489a-8a69-53f5bb51da9a");

        public static readonly Guid _fieldID_LeftBound = new Guid("4ce89f1d-388f-48ff-ac64-1d78bdb27795");
        public static readonly Guid _fieldID_RightBound = new Guid("d079e267-66ce-422a-a113-e04ec523a288");
        public static readonly Guid _fieldID_HasLeftBound = new Guid("717aef29-998e-4758-ad47-9c9c1e8df596");
        public static readonly Guid _fieldID_HasRightBound = new Guid("e0153856-fc1c-476b-ae58-78530f052145");

        public Tools.Math.FloatInterval ToStruct() {
            return new Tools.Math.FloatInterval(LeftBoundOrNull, RightBoundOrNull);
        }

        /// <summary>
        /// Missing bounds are stored as float.MinValue and float.MaxValue. The flags come from
        /// IsLeftBounded and IsRightBounded, not from whether the bound was null. For an interval
        /// with no left bound and right bound 5, LeftBound becomes float.MinValue, RightBound
        /// becomes 5, and both flags copy the struct.
        /// </summary>
        public void Set(Tools.Math.FloatInterval newInterval) {
            LeftBound = newInterval.LeftBound ?? float.MinValue;
            RightBound = newInterval.RightBound ?? float.MaxValue;
            HasLeftBound = newInterval.IsLeftBounded;
            HasRightBound = newInterval.IsRightBounded;
        }

        /// <summary>
        /// Copies another instance by round-tripping through ToStruct. A side whose flag is false
        /// therefore arrives as null and is stored as the float.MinValue or float.MaxValue
        /// sentinel, not as the other instance's stored number.
        /// </summary>
        public void Set(FloatInterval newInterval) {
            Set(newInterval.ToStruct());
        }

        /// <summary>
        /// Builds the struct with Tools.Math.FloatInterval.FromValue, then stores it under the same
        /// rules as the struct overload.
        /// </summary>
        public void Set(float newValue) {
            var newStruct = Tools.Math.FloatInterval.FromValue(newValue);
            Set(newStruct);
        }
    }
}

/*
 * Position stores two float coordinates, H and V, plus an IsNull flag in a ComplexValue, each
 * behind a lazily created and cached IValueProperty keyed by a static field GUID. The Set
 * overloads write all three values together, optionally without change events, and Clear marks the
 * position empty. ToTuple, IsEqualOrSimilarTo and ToString read the values back; the first two
 * treat an IsNull position as having no coordinates.
 */
using System;
using VELNENEX.Core;
using Tools.Math;
using Tools.General;

namespace TORDAVAN.UserClient.Datatypes
{
    public class Position : ComplexValue
    {
        public const string _ClassIDString = "eab4cb9b-a8ff-46b7-bb53-f2606c360dda";
        public static new readonly ObjectID _ClassID = new ObjectID("eab4cb9b-a8ff-46b7-bb53-f2606c360dda");
        /// <summary>
        /// Keys handed to base._CreateProperty for H, V and IsNull.
        /// </summary>
        public static readonly Guid _fieldID_H = new Guid("805d88dc-9d72-4141-a271-4c86ba99f499");
        public static readonly Guid _fieldID_V = new Guid("61567107-453e-4796-b03e-e40f0bed6689");
        public static readonly Guid _fieldID_IsNull = new Guid("acbbfe3d-0351-4c39-afd0-908e6910ffce");
        // IMPLEMENTATION

        #region Field _prop_H

        private IValueProperty<float> _m_prop_H = null;
        public virtual IValueProperty<float> _prop_H
        {
            get
            {
                if (_m_prop_H == null)
                {
                    base._CreateProperty(_fieldID_H, ref _m_prop_H);
                }

                return _m_prop_H;
            }
            set
            {
                _m_prop_H = value;
            }
        }
        public float H
        {
            get
            {
                return _prop_H.Value;
            }
            set
            {
                _prop_H.Value = value;
            }
        }

        #endregion

        #region Field _prop_V

        private IValueProperty<float> _m_prop_V = null;
        public virtual IValueProperty<float> _prop_V
        {
            get
            {
                if (_m_prop_V == null)
                {
                    base._CreateProperty(_fieldID_V, ref _m_prop_V);
                }

                return _m_prop_V;
            }
            set
            {
                _m_prop_V = value;
            }
        }
        public float V
        {
            get
            {
                return _prop_V.Value;
            }
            set
            {
                _prop_V.Value = value;
            }
        }

        #endregion

        #region Field _prop_IsNull

        private IValueProperty<bool> _m_prop_IsNull = null;
        public virtual IValueProperty<bool> _prop_IsNull
        {
            get
            {
                if (_m_prop_IsNull == null)
                {
                    base._CreateProperty(_fieldID_IsNull, ref _m_prop_IsNull);
                }

                return _m_prop_IsNull;
            }
            set
            {
                _m_prop_IsNull = value;
            }
        }
        /// <summary>
        /// IsNull is stored alongside the coordinates, not derived from them, so H and V keep
        /// whatever values were last written while it is true.
        /// </summary>
        public bool IsNull
        {
            get
            {
                return _prop_IsNull.Value;
            }
            set
            {
                _prop_IsNull.Value = value;
            }
        }

        #endregion

        // CONSTRUCTION
        public Position(IComplexProperty parent) : base(parent)
        {
        }
        /// <summary>
        /// IsNull defaults to false, so setting coordinates marks the position as valid unless
        /// stated otherwise. With raiseEvent false the values are stored without ValueChanged notifications.
        /// </summary>
        public void Set(float newH, float newV, bool isNull = false, bool raiseEvent = true)
        {
            // The silent path writes through SetValue on each property with fixed flags; the event
            // path assigns through the public setters, so the three fields are updated one after
            // another in the order H, V, IsNull.
            if (!raiseEvent)
            {
                _prop_H.SetValue(newH, false, true);
                _prop_V.SetValue(newV, false, true);
                _prop_IsNull.SetValue(isNull, false, true);
                return;
            }
            H = newH;
            V = newV;
            IsNull = isNull;
        }
        /// <summary>
        /// Always raises events; a null tuple throws when Item1 is read, so the null that ToTuple
        /// returns for an empty position cannot be passed back in.
        /// </summary>
        public void Set(Tuple<float, float> newCoordinates, bool isNull = false)
        {
            Set(newCoordinates.Item1, newCoordinates.Item2, isNull);
        }
        /// <summary>
        /// Copies all three values, IsNull included, and raises events; a null argument throws when
        /// H is read.
        /// </summary>
        public void Set(Position newPosition) {
            Set(newPosition.H, newPosition.V, newPosition.IsNull);
        }

        /// <summary>
        /// Example: after Set(1.5f, 2f) this returns (1.5, 2); after Clear it returns null even
        /// though H and V are 0.
        /// </summary>
        public Tuple<float, float> ToTuple()
        {
            if (IsNull)
            {
                return null;
            }
            return Tuple.Create(H, V);
        }

        /// <summary>
        /// Zeroes both coordinates as well as setting IsNull, and raises events because it uses the
        /// default raiseEvent.
        /// </summary>
        public void Clear()
        {
            Set(0, 0, true);
        }
        /// <summary>
        /// An empty position is never similar to anything, not even another empty one, so two
        /// cleared positions compare false. The epsilon test is left to FloatComparer.AreSimilar
        /// for each axis, and both axes must pass.
        /// </summary>
        public bool IsEqualOrSimilarTo(Position other, float epsilon)
        {
            if (IsNull || other == null || other.IsNull) 
            {
                return false;
            }
            bool hIsSimilar = FloatComparer.AreSimilar(H, other.H, epsilon);
            bool vIsSimilar = FloatComparer.AreSimilar(V, other.V, epsilon);

            return hIsSimilar && vIsSimilar;
        }

        public override string ToString()
        {
            // Ignores IsNull, so a cleared position prints 0/0; the floats are formatted with the
            // current culture, so 1.5 may print as 1,5.
            return string.Format("{0}/{1}", H, V);
        }
    }
}

/*
 * Stores a two-dimensional point as a ComplexValue with float X and Y, each backed by a framework
 * property that is created lazily from its field GUID and cached on first access.
 */
using System;

using VELNENEX.Core;


namespace TORDAVAN.UserClient.Data
{
    public class Point : VELNENEX.Core.ComplexValue
    {
        public Point(VELNENEX.Core.IComplexProperty parent) : base(parent) { }
        /// <summary>
        /// This class ID shares most of its string with the multiposition types and must stay
        /// distinct from theirs.
        /// </summary>
        public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID("7e4117e5-4711-c1a5-0203-000000000001");

        /// <summary>
        /// Only delegates to the base; X and Y are not created here but on their first access.
        /// </summary>
        public override void _Initialize()
        {
            base._Initialize();
        }

        public static readonly Guid _fieldID_X = new Guid("a4cf75c7-71ee-42a3-a4c2-1ba7be622172");        //!< field id is key to metadata

        private VELNENEX.Core.IValueProperty<float> _m_prop_X;
        public virtual VELNENEX.Core.IValueProperty<float> _prop_X
        {
            get
            {
                if (null == _m_prop_X)
                    _CreateProperty(_fieldID_X, ref _m_prop_X);
                return _m_prop_X;
            }
            set
            {
                _m_prop_X = value;
            }
        }

        public float X
        {
            // Both directions go through _prop_X, so the first read or write of X creates the
            // property.
            get { return this._prop_X.Value; }
            set { this._prop_X.Value = value; }
        }


        public static readonly Guid _fieldID_Y = new Guid("f71dd45d-357f-429d-a0af-4ded110023e6");        //!< field id is key to metadata

        private VELNENEX.Core.IValueProperty<float> _m_prop_Y;
        public virtual VELNENEX.Core.IValueProperty<float> _prop_Y
        {
            get
            {
                if (null == _m_prop_Y)
                    _CreateProperty(_fieldID_Y, ref _m_prop_Y);
                return _m_prop_Y;
            }
            set
            {
                _m_prop_Y = value;
            }
        }

        public float Y
        {
            get { return this._prop_Y.Value; }
            set { this._prop_Y.Value = value; }
        }
    }

}

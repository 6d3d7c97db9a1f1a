#pragma warning disable 612, 618
using System;
using VELNENEX.Core;
using static VELNENEX.Core.Types.Blob;

namespace TORDAVAN.UserClient.Data
{
    public class GonioSpeed : ComplexValue
    {
        #region public static Fields

        public static readonly ObjectID _ClassID = new ObjectID("ef48f93b-f516-4919-bc84-48379736674f");

        #region Fields

        /// <summary>
        /// Each Guid is passed to _CreateProperty as the key of one float property; changing a
        /// value changes which field that accessor is bound to.
        /// </summary>
        public static readonly Guid _fieldID_Xangle = new Guid("d06d6ebe-10d2-448c-985a-307e5fd004aa");
        public static readonly Guid _fieldID_Yangle = new Guid("95fe5d13-aa72-4527-9a6b-4580dfcfed29");
        public static readonly Guid _fieldID_Xdegpersec = new Guid("1e12e753-b0ea-4250-98e7-51452e3700c1");
        public static readonly Guid _fieldID_Ydegpersec = new Guid("9c93bcaa-1141-4402-a166-d0d4b878f6fa");

        #endregion


        #endregion

        #region Property declarations

        #region Xangle

        private IValueProperty<float> _m_prop_Xangle ;
        public virtual IValueProperty<float> _prop_Xangle {
            get
            {
                // The property is created only on first access; _CreateProperty fills the cache
                // field by ref, so later reads skip this branch while the field stays non-null.
                if (null == _m_prop_Xangle)
                {
                    this._CreateProperty<IValueProperty<float>>(_fieldID_Xangle, ref _m_prop_Xangle);
                }

                return _m_prop_Xangle;
            }
            set
            {
                // Replaces the cached property object without calling _CreateProperty; assigning
                // null makes the next read create a fresh one.
                _m_prop_Xangle = value;
            }
        }

        public float Xangle
        {
            // Both get and set go through _prop_Xangle, so the first use of either one creates the
            // property object.
            get { return _prop_Xangle.Value; }
            set { _prop_Xangle.Value = value; }
        }

        #endregion
        #region Yangle

        private IValueProperty<float> _m_prop_Yangle ;
        public virtual IValueProperty<float> _prop_Yangle {
            get
            {
                if (null == _m_prop_Yangle)
                {
                    // Same lazy pattern as Xangle, keyed by _fieldID_Yangle.
                    this._CreateProperty<IValueProperty<float>>(_fieldID_Yangle, ref _m_prop_Yangle);
                }

                return _m_prop_Yangle;
            }
            set
            {
                _m_prop_Yangle = value;
            }
        }

        public float Yangle
        {
            get { return _prop_Yangle.Value; }
            set { _prop_Yangle.Value = value; }
        }

        #endregion
        #region Xdegpersec

        private IValueProperty<float> _m_prop_Xdegpersec ;
        public virtual IValueProperty<float> _prop_Xdegpersec {
            get
            {
                if (null == _m_prop_Xdegpersec)
                {
                    this._CreateProperty<IValueProperty<float>>(_fieldID_Xdegpersec, ref _m_prop_Xdegpersec);
                }

                return _m_prop_Xdegpersec;
            }
            set
            {
                _m_prop_Xdegpersec = value;
            }
        }

        public float Xdegpersec
        {
            get { return _prop_Xdegpersec.Value; }
            set { _prop_Xdegpersec.Value = value; }
        }

        #endregion
        #region Ydegpersec

        private IValueProperty<float> _m_prop_Ydegpersec ;
        public virtual IValueProperty<float> _prop_Ydegpersec {
            get
            {
                if (null == _m_prop_Ydegpersec)
                {
                    this._CreateProperty<IValueProperty<float>>(_fieldID_Ydegpersec, ref _m_prop_Ydegpersec);
                }

                return _m_prop_Ydegpersec;
            }
            set
            {
                _m_prop_Ydegpersec = value;
            }
        }

        public float Ydegpersec
        {
            get { return _prop_Ydegpersec.Value; }
            set { _prop_Ydegpersec.Value = value; }
        }

        #endregion

        #endregion
        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        public GonioSpeed(IComplexProperty parent) : base(parent)
        { }

        public override void _Initialize()
        {
            // Adds nothing beyond the base setup, because each property object is created on
            // demand.
            base._Initialize();
        }
        #endregion
    }
}

#pragma warning disable 612, 618
using System;
using log4net;
using TORDAVAN.General;
using VELNENEX.Core;
using static VELNENEX.Core.Types.Blob;

namespace TORDAVAN.UserClient.Data
{
    /// <summary>
    /// Stored record of a headlamp's grid reference, X/Y/Z and H/V position shifts, and a factor.
    /// All values are held in properties keyed by GUID.
    /// </summary>
    public class Headlight : VELNENEX.Core.Object
    {
        #region public const Fields

        /// <summary>
        /// This string matches the GUID passed to _ClassID. Both must stay identical.
        /// </summary>
        public const String _ClassIDString = "b46425ed-5d81-40d5-b0fa-98e63d6d1ebf";

        #endregion

        /// <summary>
        /// GetCurrentMethod().DeclaringType runs inside the static initializer, so the logger is
        /// named after Headlight itself without the class name being typed out.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region public static Fields

        /// <summary>
        /// _ClassID is parsed once, when the class is first used, from its own copy of the GUID
        /// text rather than from _ClassIDString, so editing one literal does not change the other.
        /// </summary>
        public static readonly ObjectID _ClassID = new ObjectID("b46425ed-5d81-40d5-b0fa-98e63d6d1ebf");

        #region Fields

        /// <summary>
        /// These field GUIDs are the storage keys for the properties below. Renaming a property is
        /// harmless, but changing a GUID loses access to stored values.
        /// </summary>
        public static readonly Guid _fieldID_Grid = new Guid("9a8a6c40-a772-4659-9e55-dc4b02cb4c74");
        /// <summary>
        /// Each key is a static readonly Guid parsed once per process; malformed text would make
        /// the Guid constructor throw FormatException, which surfaces as a
        /// TypeInitializationException on first use of Headlight.
        /// </summary>
        public static readonly Guid _fieldID_Xshift = new Guid("98b411e5-9faf-41e8-97c1-4d1bbac77b03");
        public static readonly Guid _fieldID_Yshift = new Guid("0bf3aa6f-5009-44a0-969d-5f55425bcb4f");
        public static readonly Guid _fieldID_Zshift = new Guid("69d1b716-8204-46e0-b87a-159728b2e23e");
        public static readonly Guid _fieldID_Hshift = new Guid("119beeb2-0ef7-480c-ab19-139e1a91a434");
        public static readonly Guid _fieldID_Vshift = new Guid("773b1025-5d43-40c2-a593-d67524034263");
        public static readonly Guid _fieldID_Factor = new Guid("3ab3c330-f4c9-478d-bde0-fabcbe5a71b5");

        #endregion


        #endregion

        #region Property declarations

        #region Grid

        private IValueProperty<ObjectID> _m_prop_Grid ;
        /// <summary>
        /// The grid is stored as an ObjectID reference to another object, not as an embedded value.
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_Grid {
            get
            {
                // The property is created on first access through _CreateProperty and cached.
                // After that the setter can replace or clear it.
                if (null == _m_prop_Grid)
                {
                    // The backing field is passed by ref, so _CreateProperty itself stores the new
                    // property in _m_prop_Grid; the getter then returns whatever that call left
                    // there without testing it again.
                    this._CreateProperty<IValueProperty<ObjectID>>(_fieldID_Grid, ref _m_prop_Grid);
                }

                return _m_prop_Grid;
            }
            set
            {
                // The setter only swaps the cached property object; it neither calls
                // _CreateProperty nor writes a value, so later Grid reads and writes go to the
                // assigned instance.
                _m_prop_Grid = value;
            }
        }

        public ObjectID Grid
        {
            // Reading Grid yields only the identifier, not the referenced object.
            get { return _prop_Grid.Value; }
            // Writing Grid first runs the _prop_Grid getter, so on a fresh object even a write
            // creates the property before the value is stored.
            set { _prop_Grid.Value = value; }
        }

        #endregion
        #region Xshift

        private IValueProperty<float> _m_prop_Xshift ;
        public virtual IValueProperty<float> _prop_Xshift {
            get
            {
                if (null == _m_prop_Xshift)
                {
                    // Same ref-based creation as Grid, but typed IValueProperty<float> and using
                    // the Xshift key.
                    this._CreateProperty<IValueProperty<float>>(_fieldID_Xshift, ref _m_prop_Xshift);
                }

                return _m_prop_Xshift;
            }
            set
            {
                _m_prop_Xshift = value;
            }
        }

        public float Xshift
        {
            get { return _prop_Xshift.Value; }
            set { _prop_Xshift.Value = value; }
        }

        #endregion
        #region Yshift

        private IValueProperty<float> _m_prop_Yshift ;
        public virtual IValueProperty<float> _prop_Yshift {
            get
            {
                if (null == _m_prop_Yshift)
                {
                    this._CreateProperty<IValueProperty<float>>(_fieldID_Yshift, ref _m_prop_Yshift);
                }

                return _m_prop_Yshift;
            }
            set
            {
                _m_prop_Yshift = value;
            }
        }

        public float Yshift
        {
            get { return _prop_Yshift.Value; }
            set { _prop_Yshift.Value = value; }
        }

        #endregion
        #region Zshift

        private IValueProperty<float> _m_prop_Zshift ;
        public virtual IValueProperty<float> _prop_Zshift {
            get
            {
                if (null == _m_prop_Zshift)
                {
                    this._CreateProperty<IValueProperty<float>>(_fieldID_Zshift, ref _m_prop_Zshift);
                }

                return _m_prop_Zshift;
            }
            set
            {
                _m_prop_Zshift = value;
            }
        }

        public float Zshift
        {
            get { return _prop_Zshift.Value; }
            set { _prop_Zshift.Value = value; }
        }

        #endregion
        #region Hshift

        private IValueProperty<float> _m_prop_Hshift ;
        public virtual IValueProperty<float> _prop_Hshift {
            get
            {
                if (null == _m_prop_Hshift)
                {
                    this._CreateProperty<IValueProperty<float>>(_fieldID_Hshift, ref _m_prop_Hshift);
                }

                return _m_prop_Hshift;
            }
            set
            {
                _m_prop_Hshift = value;
            }
        }

        public float Hshift
        {
            get { return _prop_Hshift.Value; }
            set { _prop_Hshift.Value = value; }
        }

        #endregion
        #region Vshift

        private IValueProperty<float> _m_prop_Vshift ;
        public virtual IValueProperty<float> _prop_Vshift {
            get
            {
                if (null == _m_prop_Vshift)
                {
                    this._CreateProperty<IValueProperty<float>>(_fieldID_Vshift, ref _m_prop_Vshift);
                }

                return _m_prop_Vshift;
            }
            set
            {
                _m_prop_Vshift = value;
            }
        }

        /// <summary>
        /// The H and V shifts are stored separately from the X, Y and Z shifts, each under its own
        /// key, so one can be changed without touching the others.
        /// </summary>
        public float Vshift
        {
            get { return _prop_Vshift.Value; }
            set { _prop_Vshift.Value = value; }
        }

        #endregion
        #region Factor

        private IValueProperty<float> _m_prop_Factor ;
        public virtual IValueProperty<float> _prop_Factor {
            get
            {
                if (null == _m_prop_Factor)
                {
                    this._CreateProperty<IValueProperty<float>>(_fieldID_Factor, ref _m_prop_Factor);
                }

                return _m_prop_Factor;
            }
            set
            {
                _m_prop_Factor = value;
            }
        }

        /// <summary>
        /// Factor is stored beside the shifts as a plain float; nothing in this class applies it to
        /// them, and a Factor that was never written reads whatever default the created property
        /// supplies.
        /// </summary>
        public float Factor
        {
            get { return _prop_Factor.Value; }
            set { _prop_Factor.Value = value; }
        }

        #endregion

        #endregion

        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        public Headlight(IComplexProperty parent) : base(parent)
        { }

        #endregion
    }
}

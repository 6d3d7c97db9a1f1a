/*
 * Repository object type that holds a password as a lazily created string property, plus a static
 * field definition for that password shared by every instance.
 */
using System;

namespace VELNENEX.Core
{
    public class Authentication : Object
    {
        #region Interface
        #region Builders/Destructors

        public Authentication(IComplexProperty parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Adds nothing to the base initialization.
        /// </summary>
        public override void _Initialize()
        {
            base._Initialize();
        }

        #region Conctruction
        #region Fields Password
        /// <summary>
        /// Class-Field Definition
        /// </summary>
        public static ComplexField      _field_Password
        {
            get { return Authentication._m_field_Password; }
            set { Authentication._m_field_Password = value; }
        }

        /// <summary>
        /// Static, so one definition is shared by every Authentication; it is assigned from outside
        /// through _field_Password.
        /// </summary>
        internal static                 ComplexField      _m_field_Password;
        #endregion Fields Password

        #endregion Conctruction
        #endregion Builders/Destructors

        #region Properties
        #region ObjectData
        public new const string _ClassIDString = "1e6842d4-ba03-4f17-bd67-821286c8398c";
        /// <summary>
        /// The new modifier hides the base class ID with this type's own.
        /// </summary>
        public new static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);
        #endregion ObjectData

        #region ObjectData Fields Password
        public static readonly System.Guid _fieldID_Password = new System.Guid("9c6eb02a-df6b-4b53-a6af-d0a2122f52a3");
        public virtual IValueProperty<String> _prop_Password
        {
            // Created on first access from the field GUID, then cached.
            get { if (_m_prop_Password == null) this._CreateProperty<IValueProperty<String>>(_fieldID_Password, ref _m_prop_Password); return _m_prop_Password; }
            set { _m_prop_Password = value; }
        }
        private IValueProperty<String> _m_prop_Password;
        /// <summary>
        /// Plain string, read and written through _prop_Password.
        /// </summary>
        public String Password
        {
            get { return _prop_Password.Value; }
            set { _prop_Password.Value = value; }
        }
        #endregion ObjectData Fields Password

        #endregion Properties
        #endregion Interface
    }
}

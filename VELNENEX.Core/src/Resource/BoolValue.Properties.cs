/*
 * Declares the class and field IDs of BoolValue and exposes its single bool value through a
 * property object that is created on first use.
 */
using System;
using System.Runtime.CompilerServices;
using VELNENEX.Core.Attributes;
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Resource
{
    public partial class BoolValue
    {
        public const string _ClassIDString = "ff2b1a78-7337-4b60-b6b1-6f5328f38a7e";
        #region Object IDs
        public static readonly Guid _fieldID_Value = new Guid("5dcf1610-fa86-437d-ad92-a92e0f1515ed");

        public static readonly ObjectID _ClassID  = new ObjectID(_ClassIDString);

        #endregion
        #region Locators
        /// <summary>
        /// The first get calls base._CreateProperty with _fieldID_Value to fill the backing field.
        /// The setter replaces that object, and assigning null makes the next get create one again.
        /// </summary>
        public virtual IValueProperty<bool> _prop_Value
        {
            get
            {
                if (this._m_prop_Value == null)
                {
                    base._CreateProperty(_fieldID_Value, ref _m_prop_Value);
                }
                return _m_prop_Value;
            }
            set { _m_prop_Value = value; }
        }
        private IValueProperty<bool> _m_prop_Value;
        #endregion
        #region Accessors (get/set)
        /// <summary>
        /// Both accessors go through _prop_Value, so reading or writing Value also creates the
        /// property if it is missing.
        /// </summary>
        public bool Value
        {
            get { return _prop_Value.Value; }
            set { _prop_Value.Value = value; }
        }
        #endregion
    }
}

/*
 * Declares the class and field IDs of Int64Value and exposes its single long through a property
 * object that is created on first use.
 */
using System;
using System.Runtime.CompilerServices;
using VELNENEX.Core.Attributes;
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Resource
{
    public partial class Int64Value
    {
        public const string _ClassIDString = "dab1c830-5ff5-4fee-9791-c93b162c7c30";
        #region Object IDs
        public static readonly Guid _fieldID_Value = new Guid("0f385129-a905-4b7d-964c-bf5c12dbc524");

        public static readonly ObjectID _ClassID  = new ObjectID(_ClassIDString);

        #endregion
        #region Locators
        /// <summary>
        /// The first get calls base._CreateProperty with _fieldID_Value to fill the backing field.
        /// The setter replaces that object, and null makes the next get create one again.
        /// </summary>
        public virtual IValueProperty<long> _prop_Value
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
        private IValueProperty<long> _m_prop_Value;
        #endregion
        #region Accessors (get/set)
        /// <summary>
        /// Both accessors go through _prop_Value, so reading or writing Value also creates the
        /// property if it is missing.
        /// </summary>
        public long Value
        {
            get { return _prop_Value.Value; }
            set { _prop_Value.Value = value; }
        }
        #endregion
    }
}

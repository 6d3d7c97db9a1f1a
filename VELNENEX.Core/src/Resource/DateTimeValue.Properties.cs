/*
 * Declares the class and field IDs of DateTimeValue and exposes its single date-time value through
 * a property object that is created on first use.
 */
using System;
using System.Runtime.CompilerServices;
using VELNENEX.Core.Attributes;
using VELNENEX.Core.Types;
using DateTime = System.DateTime;

namespace VELNENEX.Core.Resource
{
    public partial class DateTimeValue
    {
        public const string _ClassIDString = "1a9f988a-25de-4ab3-b285-9d09ae77989b";
        #region Object IDs
        public static readonly Guid _fieldID_Value = new Guid("de2d9549-4d8c-436d-875e-fcd9fb9ccb9d");

        public static readonly ObjectID _ClassID  = new ObjectID(_ClassIDString);

        #endregion
        #region Locators
        /// <summary>
        /// The first get calls base._CreateProperty with _fieldID_Value to fill the backing field.
        /// Assigning null makes the next get create one again.
        /// </summary>
        public virtual IValueProperty<DateTime> _prop_Value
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
        private IValueProperty<DateTime> _m_prop_Value;
        #endregion
        #region Accessors (get/set)
        /// <summary>
        /// Both accessors go through _prop_Value, so any access to Value creates the property if it
        /// is missing.
        /// </summary>
        public DateTime Value
        {
            get { return _prop_Value.Value; }
            set { _prop_Value.Value = value; }
        }
        #endregion
    }
}

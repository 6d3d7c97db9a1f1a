/*
 * Declares the class and field IDs of FloatValue and exposes its single float through a property
 * object that is created on first use.
 */
using System;
using System.Runtime.CompilerServices;
using VELNENEX.Core.Attributes;
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Resource
{
    public partial class FloatValue
    {
        public const string _ClassIDString = "99dcd974-a4de-41e8-a28a-1a14939cbfbf";
        #region Object IDs
        public static readonly Guid _fieldID_Value = new Guid("048b241e-af94-45f3-85f2-e675a735f6ef");

        public static readonly ObjectID _ClassID  = new ObjectID(_ClassIDString);

        #endregion
        #region Locators
        /// <summary>
        /// The first get calls base._CreateProperty with _fieldID_Value to fill the backing field.
        /// The setter replaces that object, and null makes the next get create one again.
        /// </summary>
        public virtual IValueProperty<float> _prop_Value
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
        private IValueProperty<float> _m_prop_Value;
        #endregion
        #region Accessors (get/set)
        /// <summary>
        /// Both accessors go through _prop_Value, so reading or writing Value also creates the
        /// property if it is missing.
        /// </summary>
        public float Value
        {
            get { return _prop_Value.Value; }
            set { _prop_Value.Value = value; }
        }
        #endregion
    }
}

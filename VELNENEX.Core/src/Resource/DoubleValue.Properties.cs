/*
 * Declares the class and field IDs of DoubleValue and exposes its single double through a property
 * object that is created on first use.
 */
using System;
using System.Runtime.CompilerServices;
using VELNENEX.Core.Attributes;
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Resource
{
    public partial class DoubleValue
    {
        public const string _ClassIDString = "9eb8c95b-7caf-4219-bc41-a8c5a428197c";
        #region Object IDs
        public static readonly Guid _fieldID_Value = new Guid("1192f701-bfcf-4b9e-98da-1d4e2b009025");

        public static readonly ObjectID _ClassID  = new ObjectID(_ClassIDString);

        #endregion
        #region Locators
        /// <summary>
        /// The first get calls base._CreateProperty with _fieldID_Value to fill the backing field.
        /// The setter replaces that object, and null makes the next get create one again.
        /// </summary>
        public virtual IValueProperty<double> _prop_Value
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
        private IValueProperty<double> _m_prop_Value;
        #endregion
        #region Accessors (get/set)
        /// <summary>
        /// Both accessors go through _prop_Value, so reading or writing Value also creates the
        /// property if it is missing.
        /// </summary>
        public double Value
        {
            get { return _prop_Value.Value; }
            set { _prop_Value.Value = value; }
        }
        #endregion
    }
}

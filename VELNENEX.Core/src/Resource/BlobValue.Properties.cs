/*
 * Declares the class and field IDs of BlobValue and exposes its single BlobData value through a
 * property object that is created on first use.
 */
using System;
using System.Runtime.CompilerServices;
using VELNENEX.Core.Attributes;
using VELNENEX.Core.Types;
using BlobData = VELNENEX.Core.Types.Blob.BlobData;

namespace VELNENEX.Core.Resource
{
    public partial class BlobValue
    {
        public const string _ClassIDString = "54c736a0-a9e8-4a19-a60f-bd53a41bd38a";
        #region Object IDs
        public static readonly Guid _fieldID_Value = new Guid("0da88139-99bc-4f45-a8fb-1420fc7cc888");

        public static readonly ObjectID _ClassID  = new ObjectID(_ClassIDString);

        #endregion
        #region Locators
        /// <summary>
        /// The first get calls base._CreateProperty with _fieldID_Value to fill the backing field.
        /// The setter replaces that object, and assigning null makes the next get create one again.
        /// </summary>
        public virtual IValueProperty<BlobData> _prop_Value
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
        private IValueProperty<BlobData> _m_prop_Value;
        #endregion
        #region Accessors (get/set)
        /// <summary>
        /// Both accessors go through _prop_Value, so reading or writing Value also creates the
        /// property if it does not exist yet.
        /// </summary>
        public BlobData Value
        {
            get { return _prop_Value.Value; }
            set { _prop_Value.Value = value; }
        }
        #endregion
    }
}

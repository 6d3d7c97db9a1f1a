/*
 * Declares the class and field IDs of ContainerValue and exposes its ObjectID container through a
 * property object that is created on first use.
 */
using System;
using System.Runtime.CompilerServices;
using VELNENEX.Core.Attributes;
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Resource
{
    public partial class ContainerValue
    {
        public const string _ClassIDString = "f2b3ccd7-d4a2-4a88-82d7-9fd7de8292c2";
        #region Object IDs
        public static readonly Guid _fieldID_Value = new Guid("7932b640-d790-4f08-8e93-2f64288a5fbd");

        public static readonly ObjectID _ClassID  = new ObjectID(_ClassIDString);

        #endregion
        #region Locators
        /// <summary>
        /// The first get calls base._CreateProperty with _fieldID_Value to fill the backing field.
        /// Assigning null makes the next get create a new one.
        /// </summary>
        public virtual IContainerValueProperty<ObjectID> _prop_Value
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
        private IContainerValueProperty<ObjectID> _m_prop_Value;
        #endregion
        #region Accessors (get/set)
        /// <summary>
        /// Returns the container property object itself rather than a single value, so callers work
        /// on its entries directly. The setter swaps the whole object.
        /// </summary>
        public IContainerValueProperty<ObjectID> Value
        {
            get { return _prop_Value; }
            set { _prop_Value = value; }
        }
        #endregion
    }
}

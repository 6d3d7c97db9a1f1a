/*
 * Declares the class ID of Component and the field ID of its Resources container, whose property
 * object is created on first access.
 */
using System;
using System.Runtime.CompilerServices;
using VELNENEX.Core.Attributes;
using VELNENEX.Core.Resource.ToolConfiguration;
using VELNENEX.Core.Types;
using VELNENEX.Core.Types.Geometry;

namespace VELNENEX.Core.Resource
{
    public partial class Component
    {
        public const string _ClassIDString = "f1ac34c2-af80-4fec-a167-26589fcf873b";
        #region Object IDs
        public static readonly Guid _fieldID_Resources = new Guid("ff412cef-3eab-4d9b-9573-25b3fa127116");

        public static readonly ObjectID _ClassID  = new ObjectID(_ClassIDString);

        #endregion
        #region Locators
        /// <summary>
        /// The first get calls base._CreateProperty with _fieldID_Resources to fill the backing
        /// field. Assigning null makes the next get create it again.
        /// </summary>
        public virtual IContainerValueProperty<KeyValue> _prop_Resources
        {
            get
            {
                if (this._m_prop_Resources == null)
                {
                    base._CreateProperty(_fieldID_Resources, ref _m_prop_Resources);
                }
                return _m_prop_Resources;
            }
            set { _m_prop_Resources = value; }
        }
        private IContainerValueProperty<KeyValue> _m_prop_Resources;
        #endregion
        #region Accessors (get/set)
        /// <summary>
        /// Unlike the single-value classes, this returns the container property itself, so callers
        /// work with the KeyValue container directly. The setter swaps the whole property object.
        /// </summary>
        public IContainerValueProperty<KeyValue> Resources
        {
            get { return _prop_Resources; }
            set { _prop_Resources = value; }
        }
        #endregion
    }
}

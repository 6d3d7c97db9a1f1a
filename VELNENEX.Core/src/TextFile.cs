/*
 * Stored object class with one blob field, Data. Its property wrapper is created on first access
 * and then cached per instance.
 */
using System;
using static VELNENEX.Core.Types.Blob;

namespace VELNENEX.Core
{
    /// <summary> stored text file; the content is kept as a blob </summary>
    public class TextFile : Object
    {
        public static readonly ObjectID _ClassID = new ObjectID("0AC0AC0A-C0AC-0BEC-0002-000000000276");

        public static readonly Guid _fieldID_Data = new Guid("0AC0AC0A-C0AC-0BEC-0276-000000000001");
        /// <summary>
        /// This is static, so every TextFile shares one field description. In this class, only the
        /// _field_Data setter assigns it.
        /// </summary>
        internal static ComplexField _m_field_Data;
        private IValueProperty<BlobData> _m_prop_Data;

        public TextFile(IComplexProperty parent) : base(parent)
        {
        }

        public static ComplexField _field_Data
        {
            get { return _m_field_Data; }
            set { _m_field_Data = value; }
        }

        public virtual IValueProperty<BlobData> _prop_Data
        {
            // On the first get, _CreateProperty fills the backing field by ref from the field ID,
            // and later gets return that same wrapper. The setter replaces the wrapper directly.
            get { if (_m_prop_Data == null) _CreateProperty(_fieldID_Data, ref _m_prop_Data); return _m_prop_Data; }
            set { _m_prop_Data = value; }
        }

        public BlobData Data
        {
            // The value goes through the wrapper, so the first read or write of Data also creates
            // the property.
            get { return _prop_Data.Value; }
            set { _prop_Data.Value = value; }
        }
    }
}

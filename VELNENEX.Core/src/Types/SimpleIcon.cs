/*
 * Complex value with two fields, an int pixel size and an image blob. Each field has a lazily
 * created value property keyed by its field ID. The plain Size and Image accessors read and write
 * through those properties, so the first access to either one creates its wrapper.
 */
using System;
using static VELNENEX.Core.Types.Blob;

namespace VELNENEX.Core.Types
{
    /// <summary>
    /// One picture of an Icon: its pixel size and the image blob (element of Icon.Images).
    /// </summary>
    public class SimpleIcon : ComplexValue
    {
        public static readonly Guid _fieldID_Size = new Guid(@"0AC0AC0A-C0AC-C1A5-0135-000000000001");
        public static readonly Guid _fieldID_Image = new Guid(@"0AC0AC0A-C0AC-C1A5-0135-000000000002");

        /// <summary>
        /// Both backing fields start as null, and that null is the signal for the getters to create
        /// the property.
        /// </summary>
        IValueProperty<int> _m_prop_Size = default(IValueProperty<int>);
        IValueProperty<BlobData> _m_prop_Image = default(IValueProperty<BlobData>);

        public SimpleIcon(IComplexProperty parent) : base(parent) { }

        public virtual IValueProperty<int> _prop_Size
        {
            get {
                // The type argument is written out, so _CreateProperty builds an int value
                // property for the size field ID and stores it in the backing field by ref.
                if(_m_prop_Size == null) this._CreateProperty<IValueProperty<int>>(_fieldID_Size, ref _m_prop_Size);
                return _m_prop_Size;
            }
            set {
                _m_prop_Size = value;
            }
        }
        public int Size
        {
            get {
                return _prop_Size.Value;
            }
            set {
                _prop_Size.Value = value;
            }
        }

        public virtual IValueProperty<BlobData> _prop_Image
        {
            get {
                // The same lazy pattern applies to the image blob. A wrapper assigned through the
                // setter is used as is and is never recreated.
                if(_m_prop_Image == null) this._CreateProperty<IValueProperty<BlobData>>(_fieldID_Image, ref _m_prop_Image);
                return _m_prop_Image;
            }
            set {
                _m_prop_Image = value;
            }
        }
        public BlobData Image
        {
            get {
                return _prop_Image.Value;
            }
            set {
                _prop_Image.Value = value;
            }
        }
    }
}

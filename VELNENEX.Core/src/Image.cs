/*
 * Image is a repository object with a single Data property holding blob data. The property object
 * is created from its field ID on first access. Data reads and writes that property's Value.
 */
using System;
using VELNENEX.Core.Types;
using static VELNENEX.Core.Types.Blob;

namespace VELNENEX.Core
{
    public class Image : Object
    {
        internal static ComplexField _m_field_Data;
        private IValueProperty<BlobData> _m_prop_Data;

        public static readonly Guid _fieldID_Data = new Guid("ae8b74ad-bfd7-4d1f-9796-a2467bfe06a9");

        public Image(IComplexProperty parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Static field metadata shared by every Image instance; it is assigned from outside this
        /// class.
        /// </summary>
        public static ComplexField _field_Data
        {
            get
            {
                return _m_field_Data;
            }
            set
            {
                _m_field_Data = value;
            }
        }

        public override void _Initialize()
        {
            base._Initialize();
        }

        public virtual IValueProperty<BlobData> _prop_Data
        {
            get
            {
                if (_m_prop_Data == null)
                {

                    this._CreateProperty(_fieldID_Data, ref _m_prop_Data);
                }
                return _m_prop_Data;
            }
            set
            {
                _m_prop_Data = value;
            }
        }

        /// <summary>
        /// Reading or writing Data creates the underlying property first if it does not exist yet.
        /// </summary>
        public BlobData Data
        {
            get
            {
                return this._prop_Data.Value;
            }
            set
            {
                this._prop_Data.Value = value;
            }
        }
    }


}

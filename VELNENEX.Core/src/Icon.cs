/*
 * Icon is a repository object holding a list of SimpleIcon images, each with a MIME type and data.
 * On request it converts one of them to a System.Drawing Bitmap or Icon. Both conversions clamp
 * the index into the list. Both return null when the list is empty or the chosen entry lacks a
 * MIME type or data. The Images property object is created lazily from its field ID.
 */
using System;
using System.IO;

namespace VELNENEX.Core
{
    using static Types.Blob;
    using SimpleIcon = Types.SimpleIcon;

    public class Icon : Object
    {
        internal static ComplexField _m_field_Images;
        private IContainerValueProperty<SimpleIcon> _m_prop_Images;

        public static readonly ObjectID _ClassID = new ObjectID("0ac0ac0a-c0ac-c1a5-1c00-000000000136");
        public static readonly Guid _fieldID_Images = new Guid("0AC0AC0A-C0AC-C1A5-0136-000000000001");

        public Icon(IComplexProperty parent)
            : base(parent)
        {
        }

        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// The index is clamped: with three images, -1 becomes 0 and 7 becomes 2. The stream is not
        /// closed here, since a Bitmap built from a stream needs that stream for its lifetime.
        /// </summary>
        public System.Drawing.Bitmap Bitmap(int index)
        {
            System.Drawing.Bitmap bitmap = null;

            if (this.Images.Count <= 0)
                return (bitmap);

            int ind = index;

            if (ind < 0)
                ind = 0;
            if (this.Images.Count - 1 < ind)
                ind = this.Images.Count - 1;

            BlobData image = this.Images[ind].Image;

            if (image.MimeType != null && image.MimeType.Length > 0 && image.Data != null && image.Data.Length > 0)
            {
                System.IO.MemoryStream istream = new System.IO.MemoryStream(image.Data);
                bitmap = new System.Drawing.Bitmap(istream);
            }

            return (bitmap);
        }

        /// <summary>
        /// Same index clamping and empty checks as Bitmap; the caller receives an Icon that does
        /// not depend on the temporary bitmap or native handle.
        /// </summary>
        public System.Drawing.Icon IconImage(int index)
        {
            System.Drawing.Icon icon = null;

            if (this.Images.Count <= 0)
                return (icon);

            int ind = index;

            if (ind < 0)
                ind = 0;
            if (this.Images.Count - 1 < ind)
                ind = this.Images.Count - 1;

            BlobData image = this.Images[ind].Image;

            if (image.MimeType != null && image.MimeType.Length > 0 && image.Data != null && image.Data.Length > 0)
            {
                System.IO.MemoryStream istream = new System.IO.MemoryStream(image.Data);
                // ICO data loads directly as an Icon; any other format is decoded as a bitmap and
                // converted through a native icon handle.
                if (image.MimeType.Equals("image/x-icon"))
                {
                    icon = new System.Drawing.Icon(istream);
                }
                else
                {
                    System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(istream);
                    System.IntPtr hIcon = bitmap.GetHicon();
                    // Icon.FromHandle does not own the handle, so a clone is kept. The handle is
                    // then released with DestroyIcon on Windows NT platforms, and the bitmap is
                    // disposed.
                    using (System.Drawing.Icon tmp = System.Drawing.Icon.FromHandle(hIcon))
                        icon = (System.Drawing.Icon)tmp.Clone();
                    if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                        DestroyIcon(hIcon);
                    bitmap.Dispose();
                }
            }

            return (icon);
        }

        public static ComplexField _field_Images
        {
            get
            {
                return _m_field_Images;
            }
            set
            {
                _m_field_Images = value;
            }
        }

        public virtual IContainerValueProperty<SimpleIcon> _prop_Images
        {
            get
            {
                // Created once per instance by the base class from the field ID, then reused.
                if (_m_prop_Images == null)
                {
                    this._CreateProperty(_fieldID_Images, ref _m_prop_Images);
                }
                return _m_prop_Images;
            }
            internal set
            {
                _m_prop_Images = value;
            }
        }

        public IContainerValueProperty<SimpleIcon> Images
        {
            get
            {
                return this._prop_Images;
            }
            internal set
            {
                this._prop_Images = value;
            }
        }
    }
}

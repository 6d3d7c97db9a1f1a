/*
 * Base converter object that holds rendering settings and converts blob data between MIME types.
 * Convert here returns an empty BlobData, and _func_Convert forwards to the virtual Convert, so a
 * subclass that overrides Convert changes both entry points.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using VELNENEX.Core.Properties;
using VELNENEX.Core.Types;
using static VELNENEX.Core.Types.Blob;

namespace VELNENEX.Core
{
    public class MimeConverter : Object
    {
        public static readonly ObjectID _ClassID = new ObjectID("0ACA3C78-F101-4AF3-B255-B416BBE924A9");

        public int BMPWidth;
        public int BMPHeight;
        public Font Font;
        public int DPI;

        public RectangleF World;

        /// <summary>
        /// Defaults are a 750 by 250 bitmap at 96 DPI, an empty world rectangle and the system
        /// default font with its size rounded down, e.g. 8.25 becomes 8.
        /// </summary>
        public MimeConverter(IComplexProperty parent)
            : base(parent)
        {
            World = RectangleF.Empty;
            BMPHeight = 250;
            BMPWidth = 750;
            DPI = 96;

            Font = new Font(SystemFonts.DefaultFont.Name, (float)Math.Floor(SystemFonts.DefaultFont.Size), SystemFonts.DefaultFont.Style);
        }

        public override void _Initialize()
        {
            base._Initialize();
        }

        public virtual BlobData Convert(BlobData src)
        {
            return new BlobData();
        }

        /// <summary>
        /// Преобразование двоичных данных к другому формату (mime-type).
        /// </summary>
        /// <param name="target"></param>
        /// <param name="src"></param>
        /// <returns>Cконвертированные бинарные данные</returns>
        public virtual BlobData _func_Convert(IDependenceTarget target, BlobData src)
        {
            return this.Convert(src);
        }
    }
}

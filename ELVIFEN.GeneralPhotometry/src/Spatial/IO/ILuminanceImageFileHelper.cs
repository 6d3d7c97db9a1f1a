using System;
using System.IO;

namespace ELVIFEN.GeneralPhotometry.Spatial.IO
{
    /// <summary>
    /// Opens luminance image files by their extension.
    /// </summary>
    public static class ILuminanceImageFileHelper
    {
        /// <summary>
        /// Reads a .pf file; other extensions throw NotSupportedException.
        /// </summary>
        public static ILuminanceImageFile FromFile(string filename)
        {
            string extension = Path.GetExtension(filename).ToLowerInvariant();
            if (extension == ".pf")
                return Formats.PF.FromFile(filename);
            throw new NotSupportedException($"Luminance image files of type {extension} are not supported");
        }
    }
}

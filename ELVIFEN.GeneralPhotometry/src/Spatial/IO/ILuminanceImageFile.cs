using System.IO;

namespace ELVIFEN.GeneralPhotometry.Spatial.IO
{
    /// <summary>
    /// A file format that holds one luminance image.
    /// </summary>
    public interface ILuminanceImageFile
    {
        LuminanceImage LuminanceImage { get; }

        /// <summary>Writes the image to the stream; filename only names the file.</summary>
        bool WriteFile(string filename, Stream stream);
    }
}

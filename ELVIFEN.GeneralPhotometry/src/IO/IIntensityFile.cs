using System.IO;

namespace ELVIFEN.GeneralPhotometry.IO
{
    /// <summary>
    /// A file format that holds one intensity distribution.
    /// </summary>
    public interface IIntensityFile
    {
        IntensityDistribution IntensityDistribution { get; set; }

        /// <summary>Writes the distribution to the stream; filename only names the file in the text.</summary>
        bool WriteFile(string filename, Stream stream);
    }
}

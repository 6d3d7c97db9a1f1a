using System;
using System.IO;
using ELVIFEN.GeneralPhotometry.Spatial.Metadata;

namespace ELVIFEN.GeneralPhotometry.Spatial
{
    /// <summary>
    /// A spatially resolved luminance measurement in cd/m². Values is indexed [x, y, channel];
    /// channel 0 holds the luminance.
    /// </summary>
    public class LuminanceImage
    {
        public double[,,] Values { get; set; }

        /// <summary>Columns of the image (first index of Values).</summary>
        public int Width => Values?.GetLength(0) ?? 0;

        /// <summary>Lines of the image (second index of Values).</summary>
        public int Height => Values?.GetLength(1) ?? 0;

        /// <summary>
        /// Writes channel 0 as a TechnoTeam PF file (see <see cref="IO.Formats.PF.WriteFile"/>).
        /// False when there is no image or the file can't be written.
        /// </summary>
        public bool SaveAsPF(CaptureInfo captureInfo, string filename)
        {
            if (Values == null || string.IsNullOrEmpty(filename))
                return false;
            try
            {
                using (FileStream stream = File.Create(filename))
                    return new IO.Formats.PF(this, captureInfo, false).WriteFile(filename, stream);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

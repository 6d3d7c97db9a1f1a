using System;
using System.Globalization;
using System.IO;
using System.Text;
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
        /// Writes channel 0 as a TechnoTeam PF file (text header "PF", Typ, Lines, Columns, the
        /// capture info, an empty line, then little-endian floats line by line). False when there
        /// is no image or the file can't be written.
        /// </summary>
        public bool SaveAsPF(CaptureInfo captureInfo, string filename)
        {
            if (Values == null || string.IsNullOrEmpty(filename))
                return false;
            int columns = Values.GetLength(0), lines = Values.GetLength(1);
            StringBuilder header = new StringBuilder("PF\r\nTyp=Pic98::TPlane<float>\r\n");
            header.Append("Lines=").Append(lines).Append("\r\nColumns=").Append(columns).Append("\r\n");
            if (captureInfo != null)
            {
                if (!string.IsNullOrEmpty(captureInfo.Camera)) header.Append("Camera=").Append(captureInfo.Camera).Append("\r\n");
                if (!string.IsNullOrEmpty(captureInfo.Lens)) header.Append("Lens=").Append(captureInfo.Lens).Append("\r\n");
                header.Append("IntegrationTime=").Append(captureInfo.IntegrationTime.ToString("R", CultureInfo.InvariantCulture)).Append("\r\n");
            }
            header.Append("\r\n");
            try
            {
                using (BinaryWriter writer = new BinaryWriter(File.Create(filename)))
                {
                    writer.Write(Encoding.ASCII.GetBytes(header.ToString()));
                    for (int l = 0; l < lines; l++)
                        for (int c = 0; c < columns; c++)
                            writer.Write((float)Values[c, l, 0]);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

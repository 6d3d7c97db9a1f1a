using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using ELVIFEN.GeneralPhotometry.Spatial.Metadata;

namespace ELVIFEN.GeneralPhotometry.Spatial.IO.Formats
{
    /// <summary>
    /// TechnoTeam PF image ("Pic98::TPlane&lt;float&gt;", as Data/ExportPFcontext writes it): an
    /// ASCII header of key=value lines (Typ, Lines, Columns, FirstLine, FirstColumn, ...) ended by
    /// a zero byte, then little-endian float32 values line by line (three per pixel for a colour
    /// image). Besides Lines and Columns the header carries the world coordinates of
    /// three reference pixels: column 0 has dX0, column iX1 has dX1; line 0 has dY0, line iY2 has
    /// dY2. Without them the coordinates are the pixel indices.
    /// </summary>
    public class PF : ILuminanceImageFile
    {
        public LuminanceImage LuminanceImage { get; private set; }
        public CaptureInfo CaptureInfo { get; private set; }
        public bool IsColor { get; private set; }

        public int Columns => LuminanceImage?.Width ?? 0;
        public int Lines => LuminanceImage?.Height ?? 0;

        public int iX1 { get; private set; }
        public int iY2 { get; private set; }
        public double dX0 { get; private set; }
        public double dX1 { get; private set; }
        public double dY0 { get; private set; }
        public double dY2 { get; private set; }

        public PF(LuminanceImage luminanceImage, CaptureInfo captureInfo, bool isColor)
        {
            LuminanceImage = luminanceImage;
            CaptureInfo = captureInfo;
            IsColor = isColor;
            // By default the coordinates are the pixel indices, e.g. a 640-column image gets dX0 =
            // 0 and dX1 = 639; Math.Max keeps 0 for an empty image.
            SetCoordinates(0, Math.Max(0, Columns - 1), 0, Math.Max(0, Lines - 1));
        }

        /// <summary>
        /// World coordinates of the first and last column and of the first and last line.
        /// </summary>
        public void SetCoordinates(double firstColumn, double lastColumn, double firstLine, double lastLine)
        {
            // The reference pixels are always the last column and line of the current image, so
            // iX1 and iY2 follow the image size and not any value read from a file.
            iX1 = Math.Max(0, Columns - 1);
            iY2 = Math.Max(0, Lines - 1);
            dX0 = firstColumn;
            dX1 = lastColumn;
            dY0 = firstLine;
            dY2 = lastLine;
        }

        public bool WriteFile(string filename, Stream stream)
        {
            if (LuminanceImage?.Values == null || stream == null)
                return false;
            var inv = CultureInfo.InvariantCulture;
            // The header is ASCII with CRLF line ends; the zero byte appended below is what
            // FromFile reads up to.
            var header = new StringBuilder("Typ=").Append(IsColor ? "Pic98::TPlane<Rgb<float>>" : "Pic98::TPlane<float>").Append("\r\n");
            header.Append("Lines=").Append(Lines).Append("\r\nColumns=").Append(Columns).Append("\r\nFirstLine=0\r\nFirstColumn=0\r\n");
            // Invariant culture and the "R" format let the doubles parse back to the same values
            // in any locale.
            header.AppendFormat(inv, "iX1={0}\r\niY2={1}\r\ndX0={2:R}\r\ndX1={3:R}\r\ndY0={4:R}\r\ndY2={5:R}\r\n", iX1, iY2, dX0, dX1, dY0, dY2);
            if (CaptureInfo != null)
            {
                if (!string.IsNullOrEmpty(CaptureInfo.Camera)) header.Append("Camera=").Append(CaptureInfo.Camera).Append("\r\n");
                if (!string.IsNullOrEmpty(CaptureInfo.Lens)) header.Append("Lens=").Append(CaptureInfo.Lens).Append("\r\n");
                header.Append("IntegrationTime=").Append(CaptureInfo.IntegrationTime.ToString("R", inv)).Append("\r\n");
            }
            header.Append('\0');
            try
            {
                var writer = new BinaryWriter(stream);
                writer.Write(Encoding.ASCII.GetBytes(header.ToString()));
                double[,,] values = LuminanceImage.Values;
                // A colour image with fewer than three planes repeats its last plane, e.g. a
                // single-plane image writes each value three times.
                int channels = IsColor ? Math.Min(3, values.GetLength(2)) : 1;
                // Values are indexed [column, line, channel] but written line by line with the
                // column varying fastest, which is the order FromFile reads them back.
                for (int l = 0; l < Lines; l++)
                    for (int c = 0; c < Columns; c++)
                        for (int k = 0; k < (IsColor ? 3 : 1); k++)
                            writer.Write((float)values[c, l, Math.Min(k, channels - 1)]);
                writer.Flush();
                return true;
            }
            catch (IOException)
            {
                // Only IOException becomes false; other exceptions propagate. The writer is not
                // disposed, so the caller's stream stays open.
                return false;
            }
        }

        /// <summary>
        /// Reads a PF file written by WriteFile or Data/ExportPFcontext; throws
        /// InvalidDataException for another format.
        /// </summary>
        public static PF FromFile(string filename)
        {
            using (var reader = new BinaryReader(File.OpenRead(filename)))
            {
                var header = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                var text = new StringBuilder();
                // A header without a terminating zero byte ends in EndOfStreamException.
                for (byte b = reader.ReadByte(); b != 0; b = reader.ReadByte())
                    text.Append((char)b);
                // Splitting on CR and LF separately leaves empty entries, which have no '=' and
                // are skipped; a repeated key keeps its last value.
                foreach (string line in text.ToString().Split('\r', '\n'))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0)
                        header[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
                if (!header.TryGetValue("Typ", out string typ) || !typ.StartsWith("Pic98::TPlane"))
                    throw new InvalidDataException($"{filename} is no PF file");
                var inv = CultureInfo.InvariantCulture;
                // A missing Lines or Columns key throws KeyNotFoundException.
                int lines = int.Parse(header["Lines"], inv), columns = int.Parse(header["Columns"], inv);
                bool color = typ.Contains("Rgb");
                int channels = color ? 3 : 1;
                var values = new double[columns, lines, channels];
                // The data must hold lines × columns × channels float32 values, or ReadSingle
                // throws EndOfStreamException.
                for (int l = 0; l < lines; l++)
                    for (int c = 0; c < columns; c++)
                        for (int k = 0; k < channels; k++)
                            values[c, l, k] = reader.ReadSingle();
                CaptureInfo info = null;
                if (header.ContainsKey("IntegrationTime") || header.ContainsKey("Camera"))
                {
                    info = new CaptureInfo
                    {
                        Camera = header.TryGetValue("Camera", out string cam) ? cam : null,
                        Lens = header.TryGetValue("Lens", out string lens) ? lens : null,
                        IntegrationTime = header.TryGetValue("IntegrationTime", out string it) ? double.Parse(it, inv) : 0,
                    };
                }
                var pf = new PF(new LuminanceImage { Values = values }, info, color);
                // Only dX0 is tested; once it is present, dX1, dY0 and dY2 must be present as
                // well.
                if (header.ContainsKey("dX0"))
                {
                    pf.SetCoordinates(double.Parse(header["dX0"], inv), double.Parse(header["dX1"], inv),
                        double.Parse(header["dY0"], inv), double.Parse(header["dY2"], inv));
                }
                return pf;
            }
        }
    }
}

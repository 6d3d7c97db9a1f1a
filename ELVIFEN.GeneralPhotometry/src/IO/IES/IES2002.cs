using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace ELVIFEN.GeneralPhotometry.IO.IES
{
    /// <summary>
    /// Writer of the IESNA LM-63-2002 photometric file format. Photometric type 1 (C) for a
    /// C-gamma distribution, 2 (B) for B-beta/V-H and 3 (A) for A-alpha; the vertical angles are
    /// the polar angles, the horizontal angles the azimuth planes, absolute photometry in cd.
    /// </summary>
    public class IES2002 : IIntensityFile
    {
        public IntensityDistribution IntensityDistribution { get; set; }

        public string TestReport { get; set; } = "";
        public string Manufacturer { get; set; } = "";

        bool IIntensityFile.WriteFile(string filename, Stream stream)
        {
            if (IntensityDistribution == null || stream == null)
                return false;
            var d = IntensityDistribution;
            int type = d.CoordinateSystem is CGammaSystem ? 1 : d.CoordinateSystem is AAlphaSystem ? 3 : 2;
            var inv = CultureInfo.InvariantCulture;
            var sb = new StringBuilder();
            sb.Append("IESNA:LM-63-2002\r\n");
            sb.Append("[TEST] ").Append(TestReport).Append("\r\n");
            sb.Append("[MANUFAC] ").Append(Manufacturer).Append("\r\n");
            sb.Append("[_FILENAME] ").Append(Path.GetFileName(filename ?? "")).Append("\r\n");
            sb.Append("TILT=NONE\r\n");
            // lamps, lumens per lamp (-1: absolute), multiplier, vertical and horizontal angle
            // counts, photometric type, units (2: metres), width, length, height
            sb.AppendFormat(inv, "1 -1 1 {0} {1} {2} 2 0 0 0\r\n", d.PolarAngles.Count, d.AzimuthAngles.Count, type);
            // ballast factor, future use, input watts
            sb.Append("1 1 0\r\n");
            sb.Append(string.Join(" ", d.PolarAngles.Select(a => a.ToString("0.####", inv)))).Append("\r\n");
            sb.Append(string.Join(" ", d.AzimuthAngles.Select(a => a.ToString("0.####", inv)))).Append("\r\n");
            for (int a = 0; a < d.AzimuthAngles.Count; a++)
            {
                sb.Append(string.Join(" ", Enumerable.Range(0, d.PolarAngles.Count)
                    .Select(p => d.DIntensities[a, p].ToString("0.###", inv)))).Append("\r\n");
            }
            try
            {
                byte[] bytes = Encoding.ASCII.GetBytes(sb.ToString());
                stream.Write(bytes, 0, bytes.Length);
                stream.Flush();
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}

using System;
using System.IO;
using System.Linq;
using Tools.Lighting.IES;

namespace ELVIFEN.GeneralPhotometry.IO.IES
{
    /// <summary>
    /// Writer of the IESNA LM-63-2002 photometric file format (through <see cref="IesDocument"/>).
    /// Photometric type 1 (C) for a C-gamma distribution, 2 (B) for B-beta/V-H and 3 (A) for
    /// A-alpha; the vertical angles are the polar angles, the horizontal angles the azimuth planes,
    /// absolute photometry in cd.
    /// </summary>
    public class IES2002 : IIntensityFile
    {
        public IntensityDistribution IntensityDistribution { get; set; }

        bool IIntensityFile.WriteFile(string filename, Stream stream)
        {
            if (IntensityDistribution == null || stream == null)
                return false;
            var d = IntensityDistribution;
            var document = new IesDocument
            {
                PhotometricType = d.CoordinateSystem is CGammaSystem ? IesPhotometricType.TypeC : d.CoordinateSystem is AAlphaSystem ? IesPhotometricType.TypeA : IesPhotometricType.TypeB,
                VerticalAngles = d.PolarAngles.Select(a => (float)a).ToArray(),
                HorizontalAngles = d.AzimuthAngles.Select(a => (float)a).ToArray(),
                CandelaValues = new float[d.AzimuthAngles.Count, d.PolarAngles.Count],
            };
            for (int a = 0; a < d.AzimuthAngles.Count; a++)
                for (int p = 0; p < d.PolarAngles.Count; p++)
                    document.CandelaValues[a, p] = (float)d.DIntensities[a, p];
            document.KeywordMap.Add("TEST", "");
            document.KeywordMap.Add("MANUFAC", "");
            document.KeywordMap.Add("_FILENAME", Path.GetFileName(filename ?? ""));
            try
            {
                document.Save(stream);
                stream.Flush();
                return true;
            }
            catch (Exception e) when (e is IesIoException || e is IesValidationException)
            {
                return false;
            }
        }
    }
}

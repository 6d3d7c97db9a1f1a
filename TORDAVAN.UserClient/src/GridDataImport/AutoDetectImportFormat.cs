/*
 * Chooses an import format by matching the file extension against the KRS, LVK, Eulumdat and IES
 * formats, and delegates the import to it. The detected format is kept so that later Fill calls
 * reach the same instance that imported the data. ClearCache or a new Import replaces it, and Fill
 * does nothing while none is stored.
 */
using System;
using System.IO;
using System.Linq;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Data.Blocks;

namespace TORDAVAN.UserClient.GridDataImport
{
    /// <summary>
    /// Automatically detects the actual grid data format from file extension.
    /// </summary>
    public class AutoDetectImportFormat : IGridDataImportFormat
    {
        private IGridDataImportFormat _lastDetectedFormat;

        /// <summary>
        /// Returns <c>null</c> as there is no default extension in this case.
        /// </summary>
        public string DefaultExtension => null;

        /// <summary>
        /// Detects the correct format from file name.
        /// </summary>
        public static IGridDataImportFormat DetectFormat(string fileName)
        {
            string ext;
            try
            {
                // Path.GetExtension includes the dot, so it is stripped; a name without an
                // extension gives an empty string whose Substring(1) throws, and that or a null
                // name ends up as a format exception.
                ext = Path.GetExtension(fileName).Substring(1);
            }
            catch (Exception ex)
            {
                throw new GridDataImportFormatException("Cannot get extension from file name '" + fileName + "'", ex);
            }

            // Matching ignores case, so "DATA.IES" selects IES.
            var formats = new IGridDataImportFormat[] { Formats.KRS, Formats.LVK, Formats.Eulumdat, Formats.IES }
                .Where(x => x.DefaultExtension.Equals(ext, StringComparison.InvariantCultureIgnoreCase))
                .ToArray();

            if (formats.Length == 0)
            {
                throw new GridDataImportFormatException($"Unknown file extension '{ext}'");
            }

            if (formats.Length > 1)
            {
                throw new GridDataImportFormatException($"Ambiguous file extension '{ext}'");
            }

            return formats[0];
        }

        public GridData Import(Stream stream, string fileName)
        {
            _lastDetectedFormat = null;
            // Cleared first so that a failed detection leaves no format from an earlier file.
            _lastDetectedFormat = DetectFormat(fileName);

            if (_lastDetectedFormat == null)
            {
                throw new GridDataImportFormatException(
                    "Cannot automatically detect format of file '" + fileName + "'");
            }
            return _lastDetectedFormat.Import(stream, fileName);
        }

        public void Fill(Area command)
        {
            _lastDetectedFormat?.Fill(command);
        }

        public void Fill(Measurement measurement)
        {
            _lastDetectedFormat?.Fill(measurement);
        }

        public void ClearCache()
        {
            _lastDetectedFormat = null;
        }
    }
}

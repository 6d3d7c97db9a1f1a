using System;
using System.IO;
using log4net;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Data.Blocks;

namespace TORDAVAN.UserClient.GridDataExport
{
    /// <summary>
    /// Exports grid data files in various formats.
    /// </summary>
    public class GridDataExporter
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Initializes a new instance of <see cref="GridDataExporter"/> class.
        /// <see cref="Format"/> will be <c>null</c>, you need to set it before calling <see cref="Export(GridData,Area,Stream)"/> methods.
        /// </summary>
        public GridDataExporter()
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="GridDataExporter"/> class for a given format.
        /// </summary>
        /// <param name="format">Export format</param>
        public GridDataExporter(IGridDataExportFormat format)
        {
            Format = format;
        }

        /// <summary>
        /// Gets or sets the used file format.
        /// </summary>
        public IGridDataExportFormat Format { get; set; }

        /// <summary>
        /// Exports grid data to a file.
        /// </summary>
        /// <param name="gridData">Grid data</param>
        /// <param name="command">Command</param>
        /// <param name="fileName">File name</param>
        /// <exception cref="GridDataExportException">Export error</exception>
        public void Export(GridData gridData, Area command, string fileName)
        {
            FileStream stream;
            try
            {
                // File.Create truncates an existing file, so a later failure leaves it empty or
                // partly written.
                stream = File.Create(fileName);
            }
            catch (Exception e)
            {
                throw new GridDataExportIoException(e);
            }

            using (stream)
            {
                Export(gridData, command, stream);
            }
        }

        /// <summary>
        /// Exports grid data to a stream.
        /// </summary>
        /// <param name="gridData">Grid data</param>
        /// <param name="command">Command</param>
        /// <param name="stream">Output stream</param>
        /// <exception cref="GridDataExportException">Export error</exception>
        public void Export(GridData gridData, Area command, Stream stream)
        {
            // Format is not checked; when it is null, Write throws a NullReferenceException.
            if (gridData == null)
            {
                throw new GridDataExportFormatException("No grid data available");
            }

            try
            {
                // A null command gives a null measurement.
                Format.Write(gridData, command, command?.GetMeasurement(), stream);
            }
            catch (IOException e)
            {
                throw new GridDataExportIoException(e);
            }
        }
    }
}

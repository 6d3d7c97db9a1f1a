using System;
using System.IO;
using VELNENEX.Core;
using log4net;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Data.Blocks;

namespace TORDAVAN.UserClient.GridDataImport
{
    /// <summary>
    /// Imports grid data from various file formats.
    /// </summary>
    public class GridDataImporter
    {
        /// <summary>
        /// Logs only the case where a file's last write time cannot be read.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Gets or sets the file format.
        /// Initial value is <see cref="Formats.AutoDetect"/>.
        /// </summary>
        public IGridDataImportFormat Format { get; set; } = Formats.AutoDetect;

        /// <summary>
        /// Creates a new instance of <see cref="GridDataImporter"/> with a default import format.
        /// </summary>
        public GridDataImporter()
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="GridDataImporter"/> with a given file format.
        /// </summary>
        /// <param name="format">Grid data import format</param>
        public GridDataImporter(IGridDataImportFormat format)
        {
            Format = format;
        }

        /// <summary>
        /// Imports grid data from a file.
        /// </summary>
        /// <param name="fileName">Original file name</param>
        /// <returns>Imported grid data</returns>
        /// <exception cref="GridDataImportException">Error during import</exception>
        public GridData ImportGridData(string fileName)
        {
            FileStream stream;
            try
            {
                // Open failures such as a missing file or denied access are wrapped so callers see
                // a single import exception family.
                stream = File.OpenRead(fileName);
            }
            catch (Exception e)
            {
                throw new GridDataImportIoException(e);
            }

            using (stream)
            {
                return ImportGridData(stream, fileName);
            }
        }

        /// <summary>
        /// Imports grid data from a file.
        /// </summary>
        /// <param name="fileName">Original file name</param>
        /// <param name="repository">The repository into which to import the command</param>
        /// <returns>Imported area</returns>
        /// <exception cref="GridDataImportException">Error during import</exception>
        public Area ImportCommand(string fileName, IRepository repository)
        {
            FileStream stream;
            try
            {
                stream = File.OpenRead(fileName);
            }
            catch (Exception e)
            {
                throw new GridDataImportIoException(e);
            }

            using (stream)
            {
                return ImportCommand(stream, repository, fileName);
            }
        }

        /// <summary>
        /// Imports grid data from a file.
        /// </summary>
        /// <param name="fileName">Original file name</param>
        /// <param name="repository">The repository into which to import the command</param>
        /// <returns>Imported measurement</returns>
        /// <exception cref="GridDataImportException">Error during import</exception>
        public Measurement ImportMeasurement(string fileName, IRepository repository)
        {
            FileStream stream;
            try
            {
                stream = File.OpenRead(fileName);
            }
            catch (Exception e)
            {
                throw new GridDataImportIoException(e);
            }

            using (stream)
            {
                return ImportMeasurement(stream, repository, fileName);
            }
        }

        /// <summary>
        /// Imports grid data from a stream.
        /// </summary>
        /// <param name="stream">Stream with data to import</param>
        /// <param name="fileName">Optional original file name</param>
        /// <returns>Imported grid data</returns>
        /// <exception cref="GridDataImportException">Error during import</exception>
        public GridData ImportGridData(Stream stream, string fileName = null)
        {
            // Drops any state a stateful format kept from an earlier import before this one
            // starts.
            Format.ClearCache();

            var data = Format.Import(stream, fileName);

            // Name and time are set only when the format left them empty, so values read from the
            // file win over the file name and file timestamp.
            SetName(data, fileName);
            SetTime(data, fileName);

            return data;
        }

        /// <summary>
        /// Imports grid data from a stream.
        /// </summary>
        /// <param name="stream">Stream with data to import</param>
        /// <param name="repository">The repository into which to import the command</param>
        /// <param name="fileName">Optional original file name</param>
        /// <returns>Imported area</returns>
        /// <exception cref="GridDataImportException">Error during import</exception>
        public Area ImportCommand(Stream stream, IRepository repository, string fileName = null)
        {
            var data = ImportGridData(stream, fileName);

            // The area is created in the repository before Fill runs, so a failing Fill leaves it
            // already created.
            var command = repository.Create<Area>();
            command.ImportGrid(data);
            // Must follow Import on the same Format, since auto-detect forwards Fill to the format
            // it detected last.
            Format.Fill(command);

            return command;
        }

        /// <summary>
        /// Imports grid data from a stream.
        /// </summary>
        /// <param name="stream">Stream with data to import</param>
        /// <param name="repository">The repository into which to import the command</param>
        /// <param name="fileName">Optional original file name</param>
        /// <returns>Imported measurement</returns>
        /// <exception cref="GridDataImportException">Error during import</exception>
        public Measurement ImportMeasurement(Stream stream, IRepository repository, string fileName = null)
        {
            var area = ImportCommand(stream, repository, fileName);
            var measurement = repository.Create<Measurement>();
            // Links both ways: the area points to the measurement as parent, and the measurement
            // points to the area as its program.
            area.Parent = measurement.ObjectID;
            measurement.Program = area.ObjectID;
            measurement.Name = area.Name;
            Format.Fill(measurement);

            return measurement;
        }

        private static void SetName(GridData data, string fileName)
        {
            if (!string.IsNullOrEmpty(data.Name))
            {
                return;
            }

            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            data.Name = Path.GetFileNameWithoutExtension(fileName);
        }

        private static void SetTime(GridData data, string fileName)
        {
            // DateTime.MinValue marks a date the format did not set.
            if (data.DateTime != DateTime.MinValue)
            {
                return;
            }

            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            DateTime date;

            try
            {
                // For a stream import, fileName need not name an existing file; a missing file is
                // not an error here and simply leaves the date unset.
                date = File.GetLastWriteTime(fileName);
            }
            catch (Exception e)
            {
                Log.Info("Cannot get last write time from '" + fileName + "'", e);
                return;
            }

            data.DateTime = date;
        }
    }
}

/*
 * Turns a grid into a LID document and writes it to a stream. Three ToLidDocument overloads chain
 * together: one starts from an Area, unpacks its block data and requires a GridData; one adds the
 * command's scale and name and the measurement's name; the base one preprocesses the grid and
 * copies its range and values. Preprocessing calls ConvertToCandela and Regularize on the passed
 * grid itself, so exporting changes the caller's grid. Library errors while writing map to format
 * or I/O export exceptions.
 */
using System;
using System.IO;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Data.Blocks;
using Tools.LucidInterop.LID;

namespace TORDAVAN.UserClient.GridDataExport
{
    /// <summary>
    /// Provides export to Lucid LID Files
    /// </summary>
    public class LidExportFormat : IGridDataExportFormat
    {
        public string DefaultExtension => "lid";

        public void Write(GridData gridData, Area command, Measurement measurement, Stream stream)
        {
            // Built outside the try, so format exceptions from preprocessing reach the caller
            // unwrapped.
            var document = ToLidDocument(gridData, command, measurement);

            try
            {
                document.WriteToStream(stream);
            }
            catch (InvalidLidException ex)
            {
                // An invalid document is a format problem, while save failures and stream errors
                // below become I/O errors.
                throw new GridDataExportFormatException(ex);
            }
            catch (LidSaveException ex)
            {
                throw new GridDataExportIoException(ex);
            }
            catch (IOException ex)
            {
                throw new GridDataExportIoException(ex);
            }
        }

        public static LidDocument ToLidDocument(Area command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            BlockData block;

            try
            {
                block = BlockData.Unpack(command.Data);
            }
            catch (UnpackException ex)
            {
                throw new GridDataExportFormatException("Area data cannot be unpacked", ex);
            }

            if (!(block is GridData gridData))
            {
                throw new GridDataExportFormatException("Area data is not GridData");
            }

            return ToLidDocument(gridData, command, command.GetMeasurement());
        }

        public static LidDocument ToLidDocument(GridData gridData, Area command, Measurement measurement)
        {
            var document = ToLidDocument(gridData);

            // Names are assigned in precedence order: the grid's name, then the command's, then
            // the measurement's, so the last source present wins.
            if (command != null)
            {
                document.Scale = command.Factor;
                document.Name = command.Name;
            }

            if (measurement != null)
            {
                document.Name = measurement.Name;
            }

            return document;
        }

        public static LidDocument ToLidDocument(GridData gridData)
        {
            // Runs before any field is copied, so sizes, ranges and values describe the converted,
            // regularized grid.
            Preprocess(gridData);

            var document = new LidDocument();
            document.Name = gridData.Name;
            document.AngleType = LidAngleType.Spherical;
            document.Sizes.USize = gridData.XCount;
            document.Sizes.VSize = gridData.YCount;
            document.ParameterRange.UMin = gridData.XMin;
            document.ParameterRange.UMax = gridData.XMax;
            document.ParameterRange.VMin = gridData.YMin;
            document.ParameterRange.VMax = gridData.YMax;
            document.IntensityMatrix = new LidIntensityMatrix(document.Sizes);

            int nInvalidValues = 0;

            for (int gridX = 0; gridX < gridData.XCount; gridX++)
            {
                for (int gridY = 0; gridY < gridData.YCount; gridY++)
                {
                    int lidX = gridX;
                    int lidY = gridY;

                    // Grid data is indexed [y, x] while the LID matrix takes [u, v], with U along
                    // X and V along Y; NaN and infinite cells become 0.
                    if (float.IsNaN(gridData[gridY, gridX]) || float.IsInfinity(gridData[gridY, gridX]))
                    {
                        document.IntensityMatrix[lidX, lidY, 0] = 0;
                        nInvalidValues++;
                    }
                    else
                    {
                        document.IntensityMatrix[lidX, lidY, 0] = gridData[gridY, gridX];
                    }
                }
            }

            return document;
        }

        private static void Preprocess(GridData gridData)
        {
            // Only spherical grids are accepted, and the check comes before conversion so a flat
            // grid is rejected without being changed.
            if (!gridData.IsSphere)
            {
                throw new GridDataExportFormatException("LID export currently not supported for flat coordinates");
            }

            try
            {
                gridData.ConvertToCandela();
            }
            catch (InvalidOperationException ex)
            {
                throw new GridDataExportFormatException("Cannot convert data to Candela", ex);
            }

            try
            {
                gridData.Regularize();
            }
            catch (InvalidOperationException ex)
            {
                throw new GridDataExportFormatException("Cannot regularize grid", ex);
            }
        }
    }
}

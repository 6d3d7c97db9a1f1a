/*
 * Writes a grid as a CSV table: after the separator preamble, a header row holds a "V/H" corner
 * cell and every X position, then one row per Y position gives that position followed by its
 * values. Rows run from the last Y index down to the first, and NaN or infinite values are written
 * as 0. An IOException raised while writing is rethrown as GridDataExportIoException.
 */
using System.IO;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Data.Blocks;
using VELNENEX.IO;

namespace TORDAVAN.UserClient.GridDataExport
{
    public class CsvExportFormat : IGridDataExportFormat
    {
        public string DefaultExtension => "csv";

        public void Write(GridData gridData, Area command, Measurement measurement, Stream stream)
        {
            try
            {
                using (var writer = new Tools.General.IO.CsvWriter(stream))
                {
                    writer.WriteSepPreamble();

                    WriteHeaderRow(writer, gridData);

                    WriteDataRows(writer, gridData);
                }
            }
            catch (IOException e)
            {
                throw new GridDataExportIoException(e);
            }
        }

        private void WriteHeaderRow(Tools.General.IO.CsvWriter writer, GridData gridData)
        {
            writer.WriteItem("V/H");
            
            for (int xIndex = 0; xIndex < gridData.XCount; xIndex++)
            {
                writer.WriteItem(gridData.XPos(xIndex));
            }

            writer.WriteLine();
        }

        private void WriteDataRows(Tools.General.IO.CsvWriter writer, GridData gridData)
        {   
            for (int yIndex = 0; yIndex < gridData.YCount; yIndex++)
            {
                // Reverses the row order: with YCount 3, yIndex 0, 1, 2 writes grid rows 2, 1, 0.
                var flipYIndex = gridData.YCount - yIndex - 1;
                WriteDataRow(writer, gridData, flipYIndex);
            }
        }

        private void WriteDataRow(Tools.General.IO.CsvWriter writer, GridData gridData, int y)
        {
            writer.WriteItem(gridData.YPos(y));

            for (int x = 0; x < gridData.XCount; x++)
            {
                // NaN and infinities become 0, so every cell holds a finite number.
                if (float.IsNaN(gridData[y, x]) || float.IsInfinity(gridData[y, x]))
                {
                    writer.WriteItem(0f);
                }
                else
                {
                    writer.WriteItem(gridData[y, x]);
                }
            }

            writer.WriteLine();
        }
    }
}

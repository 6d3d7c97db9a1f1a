/*
 * Registers the ldt extension for import, but Import always throws a format exception and the Fill
 * and ClearCache methods do nothing, so an auto-detected ldt file fails at import.
 */
using System.IO;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Data.Blocks;

namespace TORDAVAN.UserClient.GridDataImport
{
    public class EulumdatImportFormat : IGridDataImportFormat
    {
        public string DefaultExtension => "ldt";

        public GridData Import(Stream stream, string fileName)
        {
            throw new GridDataImportFormatException("Not implemented yet");
        }

        public void Fill(Area command)
        {
        }

        public void Fill(Measurement measurement)
        {
        }

        public void ClearCache()
        {
        }
    }
}

using System.IO;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Data.Blocks;

namespace TORDAVAN.UserClient.GridDataExport
{
    /// <summary>
    /// Eulumdat export format; writing produces no output.
    /// </summary>
    public class EulumdatExportFormat : IGridDataExportFormat
    {
        /// <summary>
        /// Write produces no bytes, so an exported .ldt file is empty.
        /// </summary>
        public string DefaultExtension => "ldt";

        public void Write(GridData gridData, Area command, Measurement measurement, Stream stream)
        {
        }
    }
}

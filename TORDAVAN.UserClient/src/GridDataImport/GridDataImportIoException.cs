using System;

namespace TORDAVAN.UserClient.GridDataImport
{
    /// <summary>
    /// Exception class dealing with I/O stream errors during import.
    /// </summary>
    public sealed class GridDataImportIoException : GridDataImportException
    {
        /// <summary>
        /// Passes a null message, so the inner exception carries the detail.
        /// </summary>
        public GridDataImportIoException(Exception innerException) : base(null, innerException)
        {
        }
    }
}

/*
 * Exception types for grid data export. A common base carries a message and an inner exception,
 * and its format and I/O subtypes let callers catch one kind of failure or every export failure.
 */
using System;

namespace TORDAVAN.UserClient.GridDataExport
{
    public class GridDataExportException : Exception
    {
        public GridDataExportException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }

    public class GridDataExportFormatException : GridDataExportException
    {
        /// <summary>
        /// Passes a null message, so Message falls back to the default text of Exception.
        /// </summary>
        public GridDataExportFormatException(Exception innerException) : this(null, innerException)
        {
        }

        public GridDataExportFormatException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    public class GridDataExportIoException : GridDataExportException
    {
        public GridDataExportIoException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public GridDataExportIoException(Exception innerException) : this(null, innerException)
        {
        }
    }
}

/*
 * Exception types for grid data import. Callers can catch the abstract base for any import
 * failure, and the sealed format subtype is the concrete type to throw.
 */
using System;

namespace TORDAVAN.UserClient.GridDataImport
{
    public abstract class GridDataImportException : Exception
    {
        protected GridDataImportException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public sealed class GridDataImportFormatException : GridDataImportException
    {
        public GridDataImportFormatException(Exception innerException) : this(null, innerException)
        {
        }

        /// <summary>
        /// The inner exception is optional, so a format error can be raised from a message alone.
        /// </summary>
        public GridDataImportFormatException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}

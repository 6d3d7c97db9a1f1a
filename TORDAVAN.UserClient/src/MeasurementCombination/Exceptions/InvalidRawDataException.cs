/*
 * Builds exceptions tied to an owning VELNENEX.Core.Object, passing the owner, a message and an
 * optional inner exception to RawDataException; a second constructor wraps an UnpackException
 * under a fixed message.
 */
using TORDAVAN.UserClient.Data.Blocks;
using VELNENEX.Core;
using System;

namespace TORDAVAN.UserClient.MeasurementCombination.Exceptions
{
    public class InvalidRawDataException : RawDataException
    {
        /// <summary>
        /// The message defaults to empty and the inner exception to null.
        /// </summary>
        internal InvalidRawDataException(VELNENEX.Core.Object owner, string message = "",
            Exception innerException = null) : base(owner, message, innerException)
        { }

        /// <summary>
        /// Wraps an unpacking failure with a fixed "Unpacking failed" message.
        /// </summary>
        internal InvalidRawDataException(VELNENEX.Core.Object owner, UnpackException innerException)
            : base (owner, "Unpacking failed", innerException)
        { }
    }
}

/*
 * Raw-data exception for data that is not supported; unlike its base, the message and inner
 * exception are optional here.
 */
using System;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.MeasurementCombination.Exceptions
{
    public class UnsupportedRawDataException : RawDataException
    {
        internal UnsupportedRawDataException(VELNENEX.Core.Object owner, string message = "", Exception innerException = null)
            : base(owner, message, innerException)
        {
        }
    }
}

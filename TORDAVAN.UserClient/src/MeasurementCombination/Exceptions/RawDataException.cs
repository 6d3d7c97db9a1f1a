/*
 * Combination exception tied to the object whose raw data caused it; all three constructor
 * arguments must be supplied.
 */
using System;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.MeasurementCombination.Exceptions
{
    public class RawDataException : CombinationException
    {
        public RawDataException(VELNENEX.Core.Object owner, string message, Exception innerException )
            : base(message, innerException)
        {
            Owner = owner;
        }

        public VELNENEX.Core.Object Owner { get; private set; }
    }
}

/*
 * Three-level exception hierarchy with an abstract middle class; every constructor is internal, so
 * only this assembly can create these exceptions, while outside code can still catch them.
 */
using System;

namespace TORDAVAN.UserClient.MeasurementCombination.Exceptions
{
    public class CombinationException : Exception
    {
        internal CombinationException(string message = "", Exception innerException = null) : base(message, innerException)
        { }
    }

    public abstract class IncompatibleObjectsException : CombinationException
    {
        /// <summary>
        /// The message has no default here; the subclass below supplies an empty string when none
        /// is given.
        /// </summary>
        internal IncompatibleObjectsException(string message, Exception innerException = null) : base(message, innerException)
        { }
    }

    public class IncompatibleRawDataException : IncompatibleObjectsException
    {
        internal IncompatibleRawDataException(string message = "", Exception innerException = null) : base(message, innerException)
        { }
    }
}

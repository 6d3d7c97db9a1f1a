/*
 * Declares an exception type that adds nothing beyond Exception's message and inner-exception
 * constructor.
 */
using System;

namespace TORDAVAN.UserClient.MeasurementCombination.Evaluation
{
    public class RegulationTransfererException : Exception
    {
        /// <summary>
        /// Both arguments are optional and default to null.
        /// </summary>
        public RegulationTransfererException(string message = null,
                                             Exception   innerException = null)
                                           : base(message, innerException)
        { }
    }
}

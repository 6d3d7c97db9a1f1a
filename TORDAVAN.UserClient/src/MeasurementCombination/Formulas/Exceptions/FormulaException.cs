/*
 * Exception base with an internal constructor; message defaults to empty, inner exception to null.
 */
using System;

namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.Exceptions
{
    public class FormulaException : Exception
    {
        internal FormulaException(string message = "", Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}

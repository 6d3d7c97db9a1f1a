/*
 * Subtype of FormulaException passing message and inner exception straight through; construction
 * is likewise assembly-internal.
 */
using System;

namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.Exceptions
{
    public class InvalidExpressionTreeException : FormulaException
    {
        internal InvalidExpressionTreeException(string message = "", Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}

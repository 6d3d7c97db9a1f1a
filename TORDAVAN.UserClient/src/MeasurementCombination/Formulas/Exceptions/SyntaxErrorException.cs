/*
 * Base for formula parse errors. It keeps the formula text and the zero-based position of the
 * problem.
 */
using System;

namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.Exceptions
{
    public class SyntaxErrorException : FormulaException
    {
        internal SyntaxErrorException(string formula, int position,
            string message, Exception innerException = null) : base(message, innerException)
        {
            Formula = formula;
            Position = position;
        }

        public string Formula { get; private set; }
        public int Position { get; private set; }
        /// <summary>
        /// Converts to one-based for display, so position 0 is shown as 1.
        /// </summary>
        public int OneBasedPosition { get => Position + 1;}
    }
}

/*
 * Syntax error for a number literal that could not be parsed. It keeps the literal text, and the
 * parse failure becomes the inner exception.
 */
using System;

namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.Exceptions
{
    public class InvalidNumberLiteralException : SyntaxErrorException
    {
        internal InvalidNumberLiteralException(
            string formula,
            int position,
            string message,
            Exception innerException,
            string literal)
            : base(formula, position, message, innerException)
        {
            Literal = literal;
        }

        /// <summary>
        /// Builds the default message from the literal and its zero-based position, then delegates
        /// to the full constructor. For example, literal "1.2.3" at position 4 gives "The literal
        /// "1.2.3" at position 4 could not be parsed".
        /// </summary>
        internal InvalidNumberLiteralException(
            string formula,
            int position,
            Exception innerException,
            string literal)
            : this(formula, position,
                string.Format("The literal \"{0}\" at position {1} could not be parsed", literal, position),
                innerException,
                literal)
        { }

        public string Literal { get; private set; }
    }
}

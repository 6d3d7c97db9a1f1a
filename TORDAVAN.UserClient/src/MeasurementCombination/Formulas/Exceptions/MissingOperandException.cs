/*
 * Syntax error for an operator that lacks an operand at the given position, which the message
 * repeats.
 */
namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.Exceptions
{
    public class MissingOperandException : SyntaxErrorException
    {
        internal MissingOperandException(string formula, int position)
            : base(formula, position,
                string.Format("Operand expected at position {0}.", position))
        { }
    }
}

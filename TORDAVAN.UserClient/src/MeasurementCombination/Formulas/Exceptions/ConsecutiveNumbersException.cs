/*
 * Syntax error for two numbers that stand next to each other in a formula, with the position
 * repeated in the message.
 */
namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.Exceptions
{
    public class ConsecutiveNumbersException : SyntaxErrorException
    {
        internal ConsecutiveNumbersException(string formula, int position)
            : base(formula, position,
                   string.Format("Illegal consecutive numbers found at position {0}.", position))
        { }
    }
}

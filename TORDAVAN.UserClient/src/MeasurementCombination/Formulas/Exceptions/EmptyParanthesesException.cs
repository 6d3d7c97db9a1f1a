/*
 * Syntax error for a pair of parentheses with nothing between them, reported at the given
 * position.
 */
namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.Exceptions
{
    public class EmptyParanthesesException : SyntaxErrorException
    {
        internal EmptyParanthesesException(string formula, int position)
            : base(formula, position,
                   "Empty parantheses found at position " + position)
        { }
    }
}

/*
 * Unexpected-character error for a closing parenthesis that has no matching opening one. It passes
 * an empty message.
 */
namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.Exceptions
{
    public class UnexpectedClosedParanthesisException : UnexpectedCharacterException
    {
        internal UnexpectedClosedParanthesisException(
            string formula, int position, string paranthesisCharacter)
            : base(formula, position, "", paranthesisCharacter)
        { }
    }
}

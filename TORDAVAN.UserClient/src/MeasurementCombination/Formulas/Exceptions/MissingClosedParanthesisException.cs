/*
 * Unexpected-character error for reaching the end of the formula while a closing parenthesis was
 * still expected. UnexpectedCharacter is null because no character was found.
 */
namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.Exceptions
{
    public class MissingClosedParanthesisException : UnexpectedCharacterException
    {
        internal MissingClosedParanthesisException(string formula, int position)
            : base(formula, position,
                   "Reached the end of string without finding an expected closed paranthesis.", null)
        { }
    }
}

/*
 * Unexpected-character error raised where a digit was required. The message names the zero-based
 * position and the character actually found, which is also kept as UnexpectedCharacter.
 */
namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.Exceptions
{
    public class DigitExpectedException : UnexpectedCharacterException
    {
        internal DigitExpectedException(string formula, int position, string unexpectedCharacter)
            : base(formula, position,
                string.Format("A digit was expected at position {0}, but a \"{1}\" was found instead.", position, unexpectedCharacter),
                unexpectedCharacter)
        { }
    }
}

/*
 * Unexpected-character error for a character the formula language does not support. The format
 * string writes the character first and the position second.
 */
namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.Exceptions
{
    public class UnsupportedCharacterException : UnexpectedCharacterException
    {
        internal UnsupportedCharacterException(string formula, int position, string unexpectedCharacter)
            : base(formula, position,
                   string.Format("The unsupported character {1} was found at position {0}.", position, unexpectedCharacter),
                   unexpectedCharacter)
        { }
    }
}

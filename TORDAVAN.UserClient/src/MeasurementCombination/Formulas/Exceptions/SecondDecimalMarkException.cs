/*
 * Unexpected-character error for a second decimal mark inside one number. It uses the standard
 * message built by the base class.
 */
namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.Exceptions
{
    public class SecondDecimalMarkException : UnexpectedCharacterException
    {
        internal SecondDecimalMarkException(string formula, int position, string unexpectedCharacter)
            : base(formula, position, unexpectedCharacter) { }
    }
}

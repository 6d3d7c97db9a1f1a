/*
 * Parse error for a character that does not fit where it appears, storing that character.
 * Subclasses either supply their own message or use the standard one built here.
 */
namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.Exceptions
{
    public class UnexpectedCharacterException : SyntaxErrorException
    {
        private const string Format = "Unexpected character \"{0}\" found at position {1}.";

        internal UnexpectedCharacterException(string formula, int position,
            string message, string unexpectedCharacter) :
            base(formula, position, message)
        {
            UnexpectedCharacter = unexpectedCharacter;
        }

        /// <summary>
        /// A null character means the end of the formula was reached, so the message shows
        /// &lt;end-of-string&gt; instead. For example, null at position 7 gives "Unexpected
        /// character "&lt;end-of-string&gt;" found at position 7.".
        /// </summary>
        internal UnexpectedCharacterException(string formula, int position,
            string unexpectedCharacter)
            : this(formula, position,
                   string.Format(Format,
                                    unexpectedCharacter ?? "<end-of-string>",
                                    position),
                   unexpectedCharacter)
        { }

        public string UnexpectedCharacter { get; private set; }
    }
}

/*
 * Turns a formula string into a list of tokens, each with its source text and its start index in
 * the string. Analyze moves through the string one character at a time, treating a surrogate pair
 * as one character. Digit runs go to ReadNumber and letter runs go to ReadIdentifier; both return
 * the position just after what they consumed. Other single characters become tokens directly.
 * Numbers are rebuilt from western digits and '.', so they parse under the invariant culture
 * whatever digits the formula used. Bad input throws an exception that carries the formula and the
 * position.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using TORDAVAN.UserClient.MeasurementCombination.Formulas.Exceptions;
using TORDAVAN.UserClient.MeasurementCombination.Formulas.Tokens;

namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.Parsing
{
    /// <summary>
    /// First step of the parser: groups the characters of a formula to tokens. Whitespace
    /// separates tokens and is dropped; a run of letters is one identifier; a number is a run of
    /// digits (western, Arabic-Indic or Devanagari) with at most one decimal mark, which must be
    /// followed by a digit. The character classes are the ones of <see cref="Strings"/>.
    /// </summary>
    public class LexicalAnalyzer
    {
        public IEnumerable<Token> Analyze(string formula)
        {
            // An empty string gives an empty token list.
            if (formula == null)
                throw new ArgumentNullException(nameof(formula));

            var tokens = new List<Token>();
            int position = 0;

            while (position < formula.Length)
            {
                string character = CharacterAt(formula, position);

                if (Strings.IsHinduArabicDigit(character))
                {
                    position = ReadNumber(formula, position, tokens);
                    // The helpers have already advanced position, so falling through would skip an
                    // extra character.
                    continue;
                }

                if (Strings.IsBasicLatinLetter(character))
                {
                    position = ReadIdentifier(formula, position, tokens);
                    continue;
                }

                // Whitespace adds no token but still advances position at the end of the loop.
                if (Strings.IsWhiteSpace(character))
                {
                }
                else if (Strings.IsOpenParanthesis(character))
                    tokens.Add(new OpenParanthesis(character, position));
                else if (Strings.IsClosedParanthesis(character))
                    tokens.Add(new ClosedParanthesis(character, position));
                else if (Strings.IsPlusSign(character))
                    tokens.Add(new OperatorSymbol(character, position, OperatorSymbolType.Plus));
                else if (Strings.IsMinusSign(character))
                    tokens.Add(new OperatorSymbol(character, position, OperatorSymbolType.Minus));
                else if (Strings.IsTimesSign(character))
                    tokens.Add(new OperatorSymbol(character, position, OperatorSymbolType.Times));
                else if (Strings.IsDivisionSign(character))
                    tokens.Add(new OperatorSymbol(character, position, OperatorSymbolType.Division));
                else if (Strings.IsDecimalMark(character))
                    // A decimal mark must follow a digit.
                    throw new UnexpectedCharacterException(formula, position, character);
                else
                    throw new UnsupportedCharacterException(formula, position, character);

                // Length is 2 for a surrogate pair and 1 otherwise.
                position += character.Length;
            }

            return tokens;
        }

        private static string CharacterAt(string formula, int position)
        {
            // A surrogate pair is returned as one two-char string, so classification sees the
            // whole character and callers advance by its Length.
            int length = char.IsSurrogatePair(formula, position) ? 2 : 1;
            return formula.Substring(position, length);
        }

        private static int ReadIdentifier(string formula, int start, List<Token> tokens)
        {
            int position = start;
            // Basic Latin letters are single UTF-16 chars, so position++ matches what CharacterAt
            // reads. "AB" becomes one identifier; whether it is valid is decided later.
            while (position < formula.Length && Strings.IsBasicLatinLetter(CharacterAt(formula, position)))
                position++;

            tokens.Add(new VariableIdentifier(formula.Substring(start, position - start), start));
            return position;
        }

        private static int ReadNumber(string formula, int start, List<Token> tokens)
        {
            var invariantText = new StringBuilder();
            bool hasDecimalMark = false;
            int position = start;

            while (position < formula.Length)
            {
                string character = CharacterAt(formula, position);

                if (Strings.IsHinduArabicDigit(character))
                {
                    // GetNumericValue gives the digit's value 0–9 whatever its script, and the
                    // value is appended as a western digit.
                    invariantText.Append((int)char.GetNumericValue(character, 0));
                    position += character.Length;
                    continue;
                }

                // Any other character ends the number without being consumed, e.g. "2A" gives the
                // number 2 and then the identifier A.
                if (!Strings.IsDecimalMark(character))
                    break;

                // "1.2.3" throws at the index of the second mark.
                if (hasDecimalMark)
                    throw new SecondDecimalMarkException(formula, position, character);
                hasDecimalMark = true;
                invariantText.Append('.');
                position += character.Length;

                // The decimal mark needs a digit after it.
                string next = position < formula.Length ? CharacterAt(formula, position) : null;
                // "3." at the end, or "3.+", throws here; next is null at the end of the string.
                if (next == null || !Strings.IsHinduArabicDigit(next))
                    throw new DigitExpectedException(formula, position, next);
            }

            // The token keeps the formula's own text as written; only the value comes from the
            // normalized text.
            string literal = formula.Substring(start, position - start);
            double value;
            try
            {
                // AllowDecimalPoint permits no sign or exponent, which is consistent with minus
                // being its own token.
                value = double.Parse(invariantText.ToString(), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                throw new InvalidNumberLiteralException(formula, start, e, literal);
            }

            // A value too large for double may come back as infinity instead of throwing; it is
            // reported as the same error with an OverflowException.
            if (double.IsInfinity(value))
                throw new InvalidNumberLiteralException(formula, start, new OverflowException(), literal);

            tokens.Add(new NumberLiteral(literal, start, value));
            return position;
        }
    }
}

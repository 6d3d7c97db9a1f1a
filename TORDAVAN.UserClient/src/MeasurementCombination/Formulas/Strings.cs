/*
 * Central list of the characters the formula language accepts, with predicates that classify a
 * one-character string as parenthesis, operator, digit, decimal mark, white space or letter. Each
 * operator has several accepted spellings, ASCII and Unicode forms alike. The digit checks accept
 * three decimal digit scripts through inclusive code point ranges, and IsValidNonNumberCharacter
 * gathers the non-numeric categories into one test.
 */
using System.Linq;
using Tools.General.Strings;

namespace TORDAVAN.UserClient.MeasurementCombination.Formulas
{
	public static class Strings
	{
		/// <summary>
		/// Each array lists every accepted spelling of one symbol. The predicates below match a
		/// string against whole entries with Contains, so only an exact entry counts.
		/// </summary>
		public static readonly string[] PlusSigns = { "+" };
		public static readonly string[] MinusSigns = { "-", "−" };
		public static readonly string[] TimesSigns = { "*", "·", "×" };
		public static readonly string[] DivisionSigns = { "/", ":", "÷", "∕", "⁄", "∶" };
		public static readonly string[] DecimalMarks = { ".", ",", "٫" };

		public const string LeftParanthesis = "(";
		public const string RightParanthesis = ")";
		public const string QuotationMark = "\"";
		public const string PlusSign = "+";
		public const string HyphenMinus = "-";
		public const string MinusSign = "−";
		public const string Asterisk = "*";
		public const string MiddleDot = "·";
		public const string MultiplicationSign = "×";
		public const string Slash = "/";
		public const string Colon = ":";
		public const string DivisionSign = "÷";
		public const string DivisionSlash = "∕";
		public const string FractionSlash = "⁄";
		public const string Ratio = "∶";
		public const string Dot = ".";
		public const string Comma = ",";
		public const string ArabicDecimalSeparator = "٫";

		/// <summary>
		/// Inclusive code point bounds of the three digit blocks. 48 to 57 are the ASCII digits '0'
		/// to '9'.
		/// </summary>
		public const int CodePointOfWesternArabicZero = 48;
		public const int CodePointOfWesternArabicNine = 57;
		public const int CodePointOfArabicIndicZero = 1632;
		public const int CodePointOfArabicIndicNine = 1641;
		public const int CodePointOfDevanagariZero = 2406;
		public const int CodePointOfDevanagariNine = 2415;

		public static bool IsOpenParanthesis(string s)
		{
			return s.Equals(LeftParanthesis);
		}

		public static bool IsClosedParanthesis(string s)
		{
			return s.Equals(RightParanthesis);
		}

		public static bool IsPlusSign(string s)
		{
			return PlusSigns.Contains(s);
		}

		public static bool IsMinusSign(string s)
		{
			return MinusSigns.Contains(s);
		}

		public static bool IsTimesSign(string s)
		{
			return TimesSigns.Contains(s);
		}

		public static bool IsDivisionSign(string s)
		{
			return DivisionSigns.Contains(s);
		}

		public static bool IsBasicLatinLetter(string s)
		{
			// Uppercased first, so lowercase a to z pass the same A to Z range check.
			s = s.ToUpperInvariant();
			return StringTool.IsCharacterInCodePointInRange(s, 'A', 'Z');
		}

		public static bool IsHinduArabicDigit(string s)
		{
			return IsWesternArabicDigit(s)
				|| IsArabicIndicDigit(s)
				|| IsDevanagariDigit(s);
		}

		public static bool IsWesternArabicDigit(string s)
		{
			return StringTool.IsCharacterInCodePointInRange(s, CodePointOfWesternArabicZero, CodePointOfWesternArabicNine);
		}

		public static bool IsArabicIndicDigit(string s)
		{
			return StringTool.IsCharacterInCodePointInRange(s, CodePointOfArabicIndicZero, CodePointOfArabicIndicNine);
		}

		public static bool IsDevanagariDigit(string s)
		{
			return StringTool.IsCharacterInCodePointInRange(s, CodePointOfDevanagariZero, CodePointOfDevanagariNine);
		}

		public static bool IsDecimalMark(string s)
		{
			return DecimalMarks.Contains(s);
		}

		public static bool IsWhiteSpace(string s)
		{
			// All is true for an empty sequence, so an empty string counts as white space.
			return s.All(char.IsWhiteSpace);
		}

		public static bool IsValidNonNumberCharacter(string s)
		{
			// Digits and decimal marks are not part of this test, so a character that belongs to a
			// number yields false here.
			return IsWhiteSpace(s)
				|| IsOpenParanthesis(s)
				|| IsClosedParanthesis(s)
				|| IsPlusSign(s)
				|| IsMinusSign(s)
				|| IsTimesSign(s)
				|| IsDivisionSign(s)
				|| IsBasicLatinLetter(s);
		}
	}
}

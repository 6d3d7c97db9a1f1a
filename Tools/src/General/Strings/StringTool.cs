using System;
using System.Text;

namespace Tools.General.Strings
{
    /// <summary>
    /// Whitespace, wildcard and character-range helpers for strings.
    /// </summary>
    public static class StringTool
    {
        /// <summary>
        /// Trims text and replaces every inner run of whitespace by one space,
        /// for example "  -a   -b\t x " gives "-a -b x".
        /// </summary>
        public static string SimplifyWhiteSpace(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            var sb = new StringBuilder(text.Length);
            bool pendingSpace = false;
            foreach (char c in text)
            {
                if (char.IsWhiteSpace(c))
                {
                    pendingSpace = sb.Length > 0;
                    continue;
                }
                if (pendingSpace)
                {
                    sb.Append(' ');
                    pendingSpace = false;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Removes every whitespace character from text.
        /// </summary>
        public static string RemoveWhiteSpace(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            var sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (!char.IsWhiteSpace(c))
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Wildcard match of the whole text: '*' matches any run of characters (also none), '?'
        /// exactly one character. A null text or pattern never matches.
        /// </summary>
        public static bool StrMatchWild(string text, string pattern, bool caseSensitive)
        {
            if (text == null || pattern == null)
                return false;
            if (!caseSensitive)
            {
                text = text.ToUpperInvariant();
                pattern = pattern.ToUpperInvariant();
            }
            int t = 0, p = 0;
            int starP = -1, starT = 0;
            while (t < text.Length)
            {
                if (p < pattern.Length && (pattern[p] == '?' || pattern[p] == text[t]))
                {
                    t++;
                    p++;
                }
                else if (p < pattern.Length && pattern[p] == '*')
                {
                    starP = p++;
                    starT = t;
                }
                else if (starP >= 0)
                {
                    // let the last '*' swallow one more character
                    p = starP + 1;
                    t = ++starT;
                }
                else
                {
                    return false;
                }
            }
            while (p < pattern.Length && pattern[p] == '*')
                p++;
            return p == pattern.Length;
        }

        /// <summary>
        /// True if text is exactly one character (one code point, also a surrogate pair) whose
        /// code point lies in [first, last].
        /// </summary>
        public static bool IsCharacterInCodePointInRange(string text, int first, int last)
        {
            if (string.IsNullOrEmpty(text))
                return false;
            int codePoint = char.ConvertToUtf32(text, 0);
            int length = char.IsSurrogatePair(text, 0) ? 2 : 1;
            if (text.Length != length)
                return false;
            return first <= codePoint && codePoint <= last;
        }
    }
}

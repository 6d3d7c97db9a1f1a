namespace Tools.General.Strings
{
    /// <summary>Text pattern matching.</summary>
    public static class Patterns
    {
        /// <summary>
        /// Wildcard match of the whole text ('*' any run of characters, '?' one character), see
        /// <see cref="StringTool.StrMatchWild"/>. With <paramref name="nullIsEmpty"/> a null text
        /// is matched as an empty text (so "*" matches it); otherwise a null text never matches.
        /// </summary>
        public static bool IsWildcardMatch(string pattern, string text, bool caseSensitive, bool nullIsEmpty)
        {
            if (text == null && nullIsEmpty)
                text = string.Empty;
            return StringTool.StrMatchWild(text, pattern, caseSensitive);
        }
    }
}

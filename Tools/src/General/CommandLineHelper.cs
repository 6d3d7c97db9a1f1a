namespace Tools.General
{
    /// <summary>
    /// Helpers for building command lines.
    /// </summary>
    public static class CommandLineHelper
    {
        /// <summary>
        /// Makes value safe as the value part of "-name=value" in a command line that is split on
        /// spaces outside double quotes: double quotes in the value are dropped (they cannot be
        /// escaped there) and a value holding whitespace is enclosed in double quotes.
        /// </summary>
        public static string SanitizeArgument(string value)
        {
            if (value == null)
                return null;
            value = value.Replace("\"", "");
            foreach (char c in value)
            {
                if (char.IsWhiteSpace(c))
                    return "\"" + value + "\"";
            }
            return value;
        }
    }
}

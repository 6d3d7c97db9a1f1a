/*
 * Assembles a command line from the properties that hold values, as "-name=value " pieces using
 * the short names that Options parses (a, u, p, host, port, c, goto, login). Null values are left
 * out, as are whitespace-only values while SkipWhitespaceArguments is true. Each value passes
 * through CommandLineHelper.SanitizeArgument before it is appended. The result keeps a trailing
 * space.
 */
using System;
using System.Globalization;
using System.Text;
using Tools.General;
using log4net;
using System.Reflection;

namespace VELNENEX.Core
{
    public class OptionsArgumentsBuilder
    {
        // ReSharper disable once NotAccessedField.Local
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public bool SkipWhitespaceArguments { get; set; } = true;

        /// <summary>
        /// A null value is always skipped. An empty or whitespace-only value is only written when
        /// SkipWhitespaceArguments is false.
        /// </summary>
        private void AddArgument(StringBuilder builder, string argumentName, string argumentValue)
        {
            if (argumentValue == null)
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(argumentValue) && SkipWhitespaceArguments)
            {
                return;
            }
            VerifyArgumentName(argumentName);
            argumentValue = CommandLineHelper.SanitizeArgument(argumentValue);
            builder.Append("-" + argumentName + "=" + argumentValue + " ");
        }

        private void AddArgument(StringBuilder builder, string argumentName)
        {
            VerifyArgumentName(argumentName);
            builder.Append("-" + argumentName + " ");
        }

        /// <summary>
        /// Names containing a double quote, space or backslash throw ArgumentException instead of
        /// producing a malformed argument.
        /// </summary>
        private static void VerifyArgumentName(string argumentName)
        {
            if (argumentName.Contains("\"") || argumentName.Contains(" ") || argumentName.Contains("\\"))
            {
                throw new ArgumentException("Invalid argument name: " + argumentName);
            }
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            AddArgument(builder, "a", Application);
            AddArgument(builder, "u", User);
            AddArgument(builder, "p", Password);
            AddArgument(builder, "host", Host);
            // The invariant culture keeps the port free of culture-specific formatting, so 1958
            // becomes -port=1958. A null Port gives a null string, which is skipped.
            AddArgument(builder, "port", Port?.ToString(CultureInfo.InvariantCulture));
            AddArgument(builder, "c", Command);
            AddArgument(builder, "goto", GoTo);
            // Both null and false leave out the -login flag.
            if (ShowLoginDialog == true)
            {
                AddArgument(builder, "login");
            }
            return builder.ToString();
        }

        #region Properties

        public string Application { get; set; }

        public string User { get; set; }

        public string Password { get; set; }

        public string Host { get; set; }

        public int? Port { get; set; }

        public string Command { get; set; }

        public bool? ShowLoginDialog { get; set; }

        public string GoTo { get; set; }

        #endregion
    }
}

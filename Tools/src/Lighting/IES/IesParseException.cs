/*
 * IesDocument's Parse and ReadNumber throw this error, and its message names the offending line,
 * token or expected item.
 */
using System;

namespace Tools.Lighting.IES
{
    /// <summary>The text is no valid IES document.</summary>
    public class IesParseException : Exception
    {
        public IesParseException(string message)
            : base(message)
        {
        }

        public IesParseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

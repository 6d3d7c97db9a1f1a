using System;
using TORDAVAN.UserClient.Commands;

namespace TORDAVAN.UserClient.VirtualGoniometer.Exceptions
{
    /// <summary>
    /// Thrown by Convert when a source command cannot be converted into the target command.
    /// </summary>
    public class ConversionNotSupportedException : Exception
    {
        public ConversionNotSupportedException(string message, Command source, Command target) : base(message)
        {
        }
    }
}

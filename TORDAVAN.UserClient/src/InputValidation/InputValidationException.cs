/*
 * Base of the validation errors. It keeps the failing command and an optional property name; a
 * null message gives Exception's default text.
 */
using System;
using TORDAVAN.UserClient.Commands;

namespace TORDAVAN.UserClient.InputValidation
{
    public class InputValidationException : Exception
    {
        public InputValidationException(Command command, string propertyName = null, string message = null) : base(message)
        {
            Command = command;
            PropertyName = propertyName;
        }

        public Command Command { get; }

        public string PropertyName { get; }
    }
}

/*
 * Wraps one InputValidationException so that it can be passed to handlers of a standard
 * EventHandler event.
 */
using System;

namespace TORDAVAN.UserClient.InputValidation
{
    public class InputValidationExceptionEventArgs : EventArgs
    {
        public InputValidationExceptionEventArgs(InputValidationException exception)
        {
            Exception = exception;
        }

        public InputValidationException Exception { get; }
    }
}

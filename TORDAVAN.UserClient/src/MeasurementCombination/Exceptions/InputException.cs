/*
 * Wraps a failure tied to one CombinerInput and keeps that input for the catcher. The message
 * defaults to an empty string and the inner exception to null.
 */
using System;
using TORDAVAN.UserClient.MeasurementCombination.Input;

namespace TORDAVAN.UserClient.MeasurementCombination.Exceptions
{
    public class InputException : CombinationException
    {
        internal InputException(Input.CombinerInput input, string message = "",
            Exception innerException = null) : base(message, innerException)
        {
            this.Input = input;
        }

        public Input.CombinerInput Input { get; private set; }
    }
}

using System;
using TORDAVAN.UserClient.MeasurementCombination.Input;

namespace TORDAVAN.UserClient.MeasurementCombination.Exceptions
{
    public class InputException : CombinationException
    {
        /// <summary>
        /// Holds the CombinerInput the error refers to; the message defaults to empty.
        /// </summary>
        internal InputException(CombinerInput input, string message = "",
            Exception innerException = null) : base(message, innerException)
        {
            this.Input = input;
        }

        public CombinerInput Input { get; private set; }
    }
}

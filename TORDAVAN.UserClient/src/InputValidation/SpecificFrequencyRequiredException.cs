/*
 * Input validation error holding the actual frequency and the allowed values. params lets callers
 * list any number of values, and passing none yields an empty array.
 */
using TORDAVAN.UserClient.Commands;

namespace TORDAVAN.UserClient.InputValidation
{
    public class SpecificFrequencyRequiredException : InputValidationException
    {
        public float ActualValue { get; }

        public float[] RequiredValues { get; }

        public SpecificFrequencyRequiredException(Command command, float actualValue, params float[] requiredValues) : base(command)
        {
            ActualValue = actualValue;
            RequiredValues = requiredValues;
        }
    }
}

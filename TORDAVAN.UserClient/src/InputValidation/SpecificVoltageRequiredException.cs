/*
 * Input validation error holding the actual voltage and the allowed values. params lets callers
 * list any number of values, and passing none yields an empty array.
 */
using TORDAVAN.UserClient.Commands;

namespace TORDAVAN.UserClient.InputValidation
{
    public class SpecificVoltageRequiredException : InputValidationException
    {
        public float ActualValue { get; }

        public float[] RequiredValues { get; }

        public SpecificVoltageRequiredException(Command command, float actualValue, params float[] requiredValues) : base(command)
        {
            ActualValue = actualValue;
            RequiredValues = requiredValues;
        }
    }
}

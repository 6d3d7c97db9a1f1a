/*
 * Input validation error that carries the rejected manual ratio value with the command, so a
 * handler can show it.
 */
using TORDAVAN.UserClient.Commands;

namespace TORDAVAN.UserClient.InputValidation
{
    public class InvalidManualRatioException : InputValidationException
    {
        public float ManualRatio { get; }

        public InvalidManualRatioException(Command command, float manualRatio) : base(command)
        {
            ManualRatio = manualRatio;
        }
    }
}

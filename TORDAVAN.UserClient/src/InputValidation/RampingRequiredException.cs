/*
 * Input validation error for missing ramping; it carries only the command.
 */
using TORDAVAN.UserClient.Commands;

namespace TORDAVAN.UserClient.InputValidation
{
    public class RampingRequiredException : InputValidationException
    {
        public RampingRequiredException(Command command) : base(command)
        {
        }
    }
}

/*
 * Input validation error for a missing voltage; it carries only the command.
 */
using TORDAVAN.UserClient.Commands;

namespace TORDAVAN.UserClient.InputValidation
{
    public class VoltageRequiredException : InputValidationException
    {
        public VoltageRequiredException(Command command) : base(command)
        {
        }
    }
}

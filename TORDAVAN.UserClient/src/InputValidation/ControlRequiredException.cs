/*
 * Input validation error for a missing control; it carries only the offending command.
 */
using TORDAVAN.UserClient.Commands;

namespace TORDAVAN.UserClient.InputValidation
{
    public class ControlRequiredException : InputValidationException
    {
        public ControlRequiredException(Command command) : base(command)
        {
        }
    }
}

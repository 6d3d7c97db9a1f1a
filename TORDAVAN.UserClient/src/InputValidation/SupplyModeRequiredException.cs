/*
 * Input validation error for a missing supply mode; it carries only the command.
 */
using TORDAVAN.UserClient.Commands;

namespace TORDAVAN.UserClient.InputValidation
{
    public class SupplyModeRequiredException : InputValidationException
    {
        public SupplyModeRequiredException(Command command) : base(command)
        {
        }
    }
}

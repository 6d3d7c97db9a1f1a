/*
 * Input validation error for a missing light function; it carries only the command.
 */
using TORDAVAN.UserClient.Commands;

namespace TORDAVAN.UserClient.InputValidation
{
    public class LightFunctionRequiredException : InputValidationException
    {
        public LightFunctionRequiredException(Command command) : base(command)
        {
        }
    }
}

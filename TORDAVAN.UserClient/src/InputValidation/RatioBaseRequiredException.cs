/*
 * Input validation error for a missing ratio base; it carries only the command.
 */
using TORDAVAN.UserClient.Commands;

namespace TORDAVAN.UserClient.InputValidation
{
    public class RatioBaseRequiredException : InputValidationException
    {
        public RatioBaseRequiredException(Command command) : base(command)
        {
        }
    }
}

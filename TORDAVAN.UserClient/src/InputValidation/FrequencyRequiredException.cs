/*
 * Input validation error for a missing frequency; it carries only the command.
 */
using TORDAVAN.UserClient.Commands;

namespace TORDAVAN.UserClient.InputValidation
{
    public class FrequencyRequiredException : InputValidationException
    {
        public FrequencyRequiredException(Command command) : base(command)
        {
        }
    }
}

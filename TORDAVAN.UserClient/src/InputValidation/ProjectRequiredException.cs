/*
 * Input validation error for a missing project; it carries only the command.
 */
using TORDAVAN.UserClient.Commands;

namespace TORDAVAN.UserClient.InputValidation
{
    public class ProjectRequiredException : InputValidationException
    {
        public ProjectRequiredException(Command command) : base(command)
        {
        }
    }
}

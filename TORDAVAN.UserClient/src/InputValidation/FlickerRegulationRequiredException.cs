/*
 * Input validation error for missing flicker regulation; it carries only the command.
 */
using TORDAVAN.UserClient.Commands;

namespace TORDAVAN.UserClient.InputValidation
{
    public class FlickerRegulationRequiredException : InputValidationException
    {
        public FlickerRegulationRequiredException(Command command) : base(command)
        {
        }
    }
}

/*
 * Input validation error for an empty program; it carries only the command concerned.
 */
using TORDAVAN.UserClient.Commands;

namespace TORDAVAN.UserClient.InputValidation
{
    public class EmptyProgramException : InputValidationException
    {
        public EmptyProgramException(Command command) : base(command)
        {
        }
    }
}

/*
 * Input validation error for an unsupported hierarchy; it carries only the command.
 */
using TORDAVAN.UserClient.Commands;

namespace TORDAVAN.UserClient.InputValidation
{
    public class UnsupportedHierarchyException : InputValidationException
    {
        public UnsupportedHierarchyException(Command command) : base(command)
        {
        }
    }
}

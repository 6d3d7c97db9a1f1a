/*
 * An input-validation exception for a command that needs an Ac value; it stores only that command.
 */
namespace TORDAVAN.UserClient.InputValidation
{
    using TORDAVAN.UserClient.Commands;

    public class AcRequiredException : InputValidationException
    {
        public AcRequiredException(Command command)
            : base(command)
        { }
    }
}

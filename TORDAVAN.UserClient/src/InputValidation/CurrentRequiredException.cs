/*
 * An input-validation exception that holds nothing but the command handed to its base class.
 */
namespace TORDAVAN.UserClient.InputValidation
{
    using TORDAVAN.UserClient.Commands;

    public class CurrentRequiredException : InputValidationException
    {
        public CurrentRequiredException(Command command)
            : base(command)
        { }
    }
}

/*
 * An input-validation exception that carries only the command it concerns.
 */
namespace TORDAVAN.UserClient.InputValidation
{
    using TORDAVAN.UserClient.Commands;

    public class CustomerRequiredException(Command command) : InputValidationException(command)
    { }
}

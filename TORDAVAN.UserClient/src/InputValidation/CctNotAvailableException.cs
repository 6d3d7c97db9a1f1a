/*
 * An input-validation exception for a command that also records the object ID of the laboratory
 * involved.
 */
namespace TORDAVAN.UserClient.InputValidation
{
    using VELNENEX.Core;

    using TORDAVAN.UserClient.Commands;

    public class CctNotAvailableException(Command command, ObjectID laboratory) : InputValidationException(command)
    {
        public ObjectID Laboratory { get; } = laboratory;
    }
}

/*
 * Input validation error naming the laboratory that was checked for a goniometer, alongside the
 * command.
 */
using TORDAVAN.UserClient.Commands;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.InputValidation
{
    public class GoniometerNotAvailableException : InputValidationException
    {
        public GoniometerNotAvailableException(Command command, ObjectID laboratory) : base(command)
        {
            Laboratory = laboratory;
        }

        public ObjectID Laboratory { get; }
    }
}

/*
 * Input validation error holding the ID of the bulb that lacks a working point, alongside the
 * command.
 */
using TORDAVAN.UserClient.Commands;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.InputValidation
{
    public class WorkingPointRequiredException : InputValidationException
    {
        public ObjectID Bulb { get; }

        public WorkingPointRequiredException(Command command, ObjectID bulb) : base(command)
        {
            Bulb = bulb;
        }
    }
}

/*
 * Input validation error holding the bulb, working point and ratio base IDs for which a working
 * point flux is missing, alongside the command.
 */
using TORDAVAN.UserClient.Commands;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.InputValidation
{
    public class WorkingPointFluxRequiredException : InputValidationException
    {
        public ObjectID Bulb { get; }

        public ObjectID WorkingPoint { get; }

        public ObjectID RatioBase { get; }

        public WorkingPointFluxRequiredException(Command command, ObjectID bulb, ObjectID workingPoint, ObjectID ratioBase) : base(command)
        {
            Bulb = bulb;
            WorkingPoint = workingPoint;
            RatioBase = ratioBase;
        }
    }
}

/*
 * Input validation error naming the Mux ID and the logical and physical power supplies involved,
 * so a handler can report which combination failed for the command.
 */
using TORDAVAN.UserClient.Commands;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.InputValidation
{
    public class MuxNotAvailableException : InputValidationException
    {
        public ObjectID Mux { get; }
        public ObjectID LogicalPowerSupply { get; }
        public ObjectID PhysicalPowerSupply { get; }

        public MuxNotAvailableException(Command command, ObjectID mux, ObjectID logicalPowerSupply, ObjectID physicalPowerSupply) : base(command)
        {
            Mux = mux;
            LogicalPowerSupply = logicalPowerSupply;
            PhysicalPowerSupply = physicalPowerSupply;
        }

    }
}

/*
 * Input validation error holding the unavailable supply mode ID and the logical and physical power
 * supplies it was checked on. A handler can report all three alongside the command.
 */
using TORDAVAN.UserClient.Commands;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.InputValidation
{
    public class SupplyModeNotAvailableException : InputValidationException
    {
        public ObjectID SupplyMode { get; }
        public ObjectID LogicalPowerSupply { get; }
        public ObjectID PhysicalPowerSupply { get; }

        public SupplyModeNotAvailableException(Command command, ObjectID supplyMode, ObjectID logicalPowerSupply, ObjectID physicalPowerSupply) : base(command)
        {
            SupplyMode = supplyMode;
            LogicalPowerSupply = logicalPowerSupply;
            PhysicalPowerSupply = physicalPowerSupply;
        }

    }
}

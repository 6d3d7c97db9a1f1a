/*
 * Input validation error holding the logical and physical power supply IDs that lack the required
 * pulse voltage support, alongside the command.
 */
using TORDAVAN.UserClient.Commands;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.InputValidation
{
    public class PulseVoltageSupportRequiredException : InputValidationException
    {
        public ObjectID LogicalPowerSupply { get; }
        public ObjectID PhysicalPowerSupply { get; }

        public PulseVoltageSupportRequiredException(Command command, ObjectID logicalPowerSupply, ObjectID physicalPowerSupply) : base(command)
        {
            LogicalPowerSupply = logicalPowerSupply;
            PhysicalPowerSupply = physicalPowerSupply;
        }
    }
}

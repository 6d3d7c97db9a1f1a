/*
 * Input validation error holding both the logical and the physical power supply IDs, together with
 * the current and the maximum current. A handler can therefore name the device and both values
 * alongside the command.
 */
using TORDAVAN.UserClient.Commands;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.InputValidation
{
    public class MaxPowerSupplyCurrentExceededException : InputValidationException
    {
        public MaxPowerSupplyCurrentExceededException(Command command, ObjectID logicalPowerSupply, ObjectID physicalPowerSupply, float current, float maxCurrent) : base(command)
        {
            LogicalPowerSupply = logicalPowerSupply;
            PhysicalPowerSupply = physicalPowerSupply;
            Current = current;
            MaxCurrent = maxCurrent;
        }

        public ObjectID LogicalPowerSupply { get; }
        public ObjectID PhysicalPowerSupply { get; }

        public float Current { get; }

        public float MaxCurrent { get; }
    }
}

/*
 * Input validation error holding both the logical and the physical power supply IDs, together with
 * the voltage and the maximum voltage. A handler can therefore name the device and both values
 * alongside the command.
 */
using TORDAVAN.UserClient.Commands;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.InputValidation
{
    public class MaxPowerSupplyVoltageExceededException : InputValidationException
    {
        public MaxPowerSupplyVoltageExceededException(Command command, ObjectID logicalPowerSupply, ObjectID physicalPowerSupply, float voltage, float maxVoltage) : base(command)
        {
            LogicalPowerSupply = logicalPowerSupply;
            PhysicalPowerSupply = physicalPowerSupply;
            Voltage = voltage;
            MaxVoltage = maxVoltage;
        }

        public ObjectID LogicalPowerSupply { get; }
        public ObjectID PhysicalPowerSupply { get; }

        public float Voltage { get; }

        public float MaxVoltage { get; }
    }
}

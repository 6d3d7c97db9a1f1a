using TORDAVAN.UserClient.Data;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.Devices
{
    public interface ILaboratoryValidationContext
    {
        void ValidateDeviceIsAvailable(ObjectID logicalDevice);
        void ValidatePowerSupplyHasPulseVoltageSupport(ObjectID logicalPowerSupply);
        void ValidatePowerSupplySupportsSupplyMode(ObjectID logicalPowerSupply, ObjectID supplyMode);
        void ValidatePowerSupplySupportsVoltage(ObjectID logicalPowerSupply, float voltage);
        void ValidatePowerSupplySupportsCurrent(ObjectID logicalPowerSupply, float current);
        /// <summary>
        /// X, Y and Z are checked against a MovingTable position; ValidateXYZ checks the whole
        /// position at once.
        /// </summary>
        void ValidateX(float x, MovingTable position);
        void ValidateY(float y, MovingTable position);
        void ValidateZ(float z, MovingTable position);
        void ValidateXYZ(MovingTable position);
        /// <summary>
        /// isAbsolute defaults to false, so h and v count as not absolute unless the caller says
        /// otherwise.
        /// </summary>
        void ValidateH(float h, bool isAbsolute = false);
        void ValidateV(float v, bool isAbsolute = false);
    }
}

/*
 * Implements ILaboratoryValidationContext with empty methods. Every check of devices, power
 * supplies, table coordinates and H/V angles returns without throwing, so any value passes.
 */
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Devices;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.VirtualGoniometer
{
    /// <summary>
    /// Validation context of the virtual goniometer: it re-evaluates stored data, so every
    /// device, position and supply setting is accepted.
    /// </summary>
    internal class VirtualValidationContext : ILaboratoryValidationContext
    {
        /// <summary>
        /// The ObjectIDs are never resolved, so a null or unknown device passes too.
        /// </summary>
        public void ValidateDeviceIsAvailable(ObjectID logicalDevice) { }
        public void ValidatePowerSupplyHasPulseVoltageSupport(ObjectID logicalPowerSupply) { }
        public void ValidatePowerSupplySupportsSupplyMode(ObjectID logicalPowerSupply, ObjectID supplyMode) { }
        public void ValidatePowerSupplySupportsVoltage(ObjectID logicalPowerSupply, float voltage) { }
        public void ValidatePowerSupplySupportsCurrent(ObjectID logicalPowerSupply, float current) { }
        /// <summary>
        /// Coordinates pass unchecked, whatever table position is given.
        /// </summary>
        public void ValidateX(float x, MovingTable position) { }
        public void ValidateY(float y, MovingTable position) { }
        public void ValidateZ(float z, MovingTable position) { }
        public void ValidateXYZ(MovingTable position) { }
        public void ValidateH(float h, bool isAbsolute = false) { }
        public void ValidateV(float v, bool isAbsolute = false) { }
    }
}

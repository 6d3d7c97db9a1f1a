// Part of the laboratory stand-in (see SimulatedLaboratory): the input checks a laboratory makes
// before a run, against the simulated laboratory's devices and limits.
namespace Laboratory
{
    using TORDAVAN.UserClient.Commands;
    using TORDAVAN.UserClient.Data;
    using TORDAVAN.UserClient.Devices;
    using TORDAVAN.UserClient.InputValidation;
    using VELNENEX.Core;

    /// <summary>
    /// Checks a command's inputs against its SimulatedLaboratory and throws the matching exception
    /// on failure. Devices are checked only when the laboratory lists some, voltage and current
    /// against its maxima, H and V within ±MaxH and ±MaxV; the pulse, supply-mode and table checks
    /// accept anything.
    /// </summary>
    internal class SimulatedValidationContext : ILaboratoryValidationContext
    {
        private readonly SimulatedLaboratory m_Lab;
        private readonly Command m_Command;

        public SimulatedValidationContext(SimulatedLaboratory lab, Command command)
        {
            m_Lab = lab;
            m_Command = command;
        }

        public void ValidateDeviceIsAvailable(ObjectID logicalDevice)
        {
            if (m_Lab.AvailableDevices.Count > 0 && !m_Lab.AvailableDevices.Contains(logicalDevice))
                throw new DeviceNotAvailableException(m_Command, logicalDevice, m_Lab.ObjectID);
        }

        public void ValidatePowerSupplyHasPulseVoltageSupport(ObjectID logicalPowerSupply) { }

        public void ValidatePowerSupplySupportsSupplyMode(ObjectID logicalPowerSupply, ObjectID supplyMode) { }

        public void ValidatePowerSupplySupportsVoltage(ObjectID logicalPowerSupply, float voltage)
        {
            if (voltage > m_Lab.MaxVoltage)
                throw new MaxPowerSupplyVoltageExceededException(m_Command, logicalPowerSupply, m_Lab.ObjectID, voltage, m_Lab.MaxVoltage);
        }

        public void ValidatePowerSupplySupportsCurrent(ObjectID logicalPowerSupply, float current)
        {
            if (current > m_Lab.MaxCurrent)
                throw new MaxPowerSupplyCurrentExceededException(m_Command, logicalPowerSupply, m_Lab.ObjectID, current, m_Lab.MaxCurrent);
        }

        public void ValidateX(float x, MovingTable position) { }
        public void ValidateY(float y, MovingTable position) { }
        public void ValidateZ(float z, MovingTable position) { }
        public void ValidateXYZ(MovingTable position) { }

        public void ValidateH(float h, bool isAbsolute = false)
        {
            if (h < -m_Lab.MaxH || h > m_Lab.MaxH)
                throw new GoniometerCoordidateOutOfRangeException(m_Command, AxisHV.H, h, -m_Lab.MaxH, m_Lab.MaxH);
        }

        public void ValidateV(float v, bool isAbsolute = false)
        {
            if (v < -m_Lab.MaxV || v > m_Lab.MaxV)
                throw new GoniometerCoordidateOutOfRangeException(m_Command, AxisHV.V, v, -m_Lab.MaxV, m_Lab.MaxV);
        }
    }
}

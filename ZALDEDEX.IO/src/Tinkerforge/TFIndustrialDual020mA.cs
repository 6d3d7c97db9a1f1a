using System;
using Tinkerforge;
using ZALDEDEX.Quantities;

namespace ZALDEDEX.IO.Tinkerforge
{
    public sealed class TFIndustrialDual020mA : TFBricklet<ResponseData<ElectricCurrent>, BrickletIndustrialDual020mA>
    {
        private byte currentSensor = 0;

        protected override void GetData(ITF adapter, ResponseData<ElectricCurrent> response)
        {
            // The raw value is divided by 1e9 to get amperes, e.g. 20000000 gives 0.02 A (20 mA).
            response.SetData(new ElectricCurrent { Value = bricklet.GetCurrent(currentSensor) / 1e9f });
        }

        protected override void GetData(IFNGEN adapter, ResponseData<ElectricCurrent> response)
        {
            response.SetData(new ElectricCurrent { Value = adapter.F() });
        }

        /// <summary>
        /// default = 0
        /// The Industrial Dual 0-20mA Bricklet comes with two native 0-20mA current channels.
        /// Use this property to switch between these channels.
        /// </summary>
        public byte CurrentSensor
        {
            get => currentSensor;
            // Only channels 0 and 1 exist; any other value throws and leaves the channel as it
            // was.
            set => currentSensor = value <= 1
                ? value
                : throw new ArgumentOutOfRangeException("Sensor can only be 0 or 1");
        }

        /// <summary>
        /// Reads both current channels of the bricklet at once.
        /// </summary>
        /// <param name="CurrentSensor0"></param>
        /// <param name="CurrentSensor1"></param>
        public void GetCurrent(out float CurrentSensor0, out float CurrentSensor1)
        {
            // Reads both channels whatever CurrentSensor is set to.
            CurrentSensor0 = bricklet.GetCurrent(0) / 1e9f;
            CurrentSensor1 = bricklet.GetCurrent(1) / 1e9f;
        }
    }
}

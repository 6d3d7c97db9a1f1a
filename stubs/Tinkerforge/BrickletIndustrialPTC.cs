// Stand-in for the Tinkerforge C# API bindings: Industrial PTC Bricklet (only GetTemperature and
// IsSensorConnected).
using System;

namespace Tinkerforge
{
    public class BrickletIndustrialPTC : Device
    {
        public const byte FUNCTION_GET_TEMPERATURE = 1;
        public const byte FUNCTION_IS_SENSOR_CONNECTED = 9;

        public BrickletIndustrialPTC(string uid, IPConnection ipcon) : base(uid, ipcon) { }

        /// <summary>Temperature in 1/100 °C.</summary>
        public int GetTemperature()
        {
            return BitConverter.ToInt32(SendRequest(FUNCTION_GET_TEMPERATURE), 0);
        }

        public bool IsSensorConnected()
        {
            return SendRequest(FUNCTION_IS_SENSOR_CONNECTED)[0] != 0;
        }
    }
}

// Stand-in for the Tinkerforge C# API bindings: Humidity Bricklet 2.0 (only GetHumidity).
using System;

namespace Tinkerforge
{
    public class BrickletHumidityV2 : Device
    {
        public const byte FUNCTION_GET_HUMIDITY = 1;

        public BrickletHumidityV2(string uid, IPConnection ipcon) : base(uid, ipcon) { }

        /// <summary>Relative humidity in 1/100 %RH.</summary>
        public int GetHumidity()
        {
            return BitConverter.ToUInt16(SendRequest(FUNCTION_GET_HUMIDITY), 0);
        }
    }
}

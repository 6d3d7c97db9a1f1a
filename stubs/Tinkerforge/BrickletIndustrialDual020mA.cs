// Stand-in for the Tinkerforge C# API bindings: Industrial Dual 0-20mA Bricklet (only GetCurrent).
using System;

namespace Tinkerforge
{
    public class BrickletIndustrialDual020mA : Device
    {
        public const byte FUNCTION_GET_CURRENT = 1;

        public BrickletIndustrialDual020mA(string uid, IPConnection ipcon) : base(uid, ipcon) { }

        /// <summary>Current of sensor 0 or 1 in nA.</summary>
        public int GetCurrent(byte sensor)
        {
            return BitConverter.ToInt32(SendRequest(FUNCTION_GET_CURRENT, sensor), 0);
        }
    }
}

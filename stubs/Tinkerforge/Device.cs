// Stand-in for the Tinkerforge C# API bindings: base class of all bricks and bricklets.
// Keeps the numeric UID (decoded from the base58 text) and the IPConnection.
using System;

namespace Tinkerforge
{
    public abstract class Device
    {
        const string Base58 = "123456789abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ";

        protected readonly uint uid;
        protected readonly IPConnection ipcon;

        protected Device(string uid, IPConnection ipcon)
        {
            this.uid = Base58Decode(uid);
            this.ipcon = ipcon;
        }

        public static uint Base58Decode(string encoded)
        {
            ulong value = 0;
            foreach (var c in encoded)
            {
                int digit = Base58.IndexOf(c);
                if (digit < 0) throw new ArgumentException("UID \"" + encoded + "\" contains invalid character");
                value = value * 58 + (ulong)digit;
            }
            if (value > uint.MaxValue) throw new ArgumentException("UID \"" + encoded + "\" is too big");
            return (uint)value;
        }

        protected byte[] SendRequest(byte functionId, params byte[] payload)
        {
            return ipcon.SendRequest(uid, functionId, payload);
        }
    }
}

/*
 * Holds one measuring device found by the bus library so that a link can address it; its text form
 * is the device name.
 */
using Wyler.WyBus;

namespace ZALDEDEX.IO.Wyler
{
    public class WYDLLAddress : IAddress
    {
        internal WyBusMeasuringDevice WyBusMeasuringDevice { get; private set; }

        internal WYDLLAddress(WyBusMeasuringDevice dev)
        {
            WyBusMeasuringDevice = dev;
        }

        public override string ToString()
        {
            return WyBusMeasuringDevice.Name;
        }
    }
}

// Stand-in for the laboratory's GPIB bus and interface card: instruments are attached by
// primary address, and the bus moves messages between the controller and them.
using System.Collections.Generic;

namespace GPIBBus
{
    public class Bus
    {
        private readonly Dictionary<int, IGPIBDevice> m_Devices = new Dictionary<int, IGPIBDevice>();

        public void Attach(int pad, IGPIBDevice device)
        {
            lock (m_Devices)
                m_Devices[pad] = device;
        }

        /// <summary>The device listening at the primary address, or null.</summary>
        public IGPIBDevice this[int pad]
        {
            get
            {
                lock (m_Devices)
                    return m_Devices.TryGetValue(pad, out IGPIBDevice device) ? device : null;
            }
        }
    }
}

// Stand-in for the laboratory's GPIB bus: the interface that an instrument simulator offers
// to the simulated bus in place of a real device at a GPIB address.
namespace GPIBBus
{
    /// <summary>
    /// An instrument on the simulated GPIB bus.
    /// </summary>
    public interface IGPIBDevice
    {
        /// <summary>The controller sent a message (one write, ended by EOI) to the device.</summary>
        void Write(byte[] message);

        /// <summary>The device's next output message, or null while it has none.</summary>
        byte[] Read();

        /// <summary>Selected device clear.</summary>
        void Clear();

        /// <summary>Go to local.</summary>
        void Local();
    }
}

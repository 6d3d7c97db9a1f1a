namespace Tools.General.IOAdapter
{
    /// <summary>
    /// A GPIB controller: opens devices by address and moves messages to and from them.
    /// </summary>
    public interface IController
    {
        /// <summary>
        /// Opens the device at primary address pad (secondary sad, 0 = none). timeout is the
        /// device timeout in milliseconds, eoi whether EOI is asserted with the last byte written.
        /// Returns a device descriptor (0 or more), or -1 when no device answers at the address.
        /// </summary>
        int Open(int pad, int sad, int timeout, bool eoi);

        void Close(int ud);

        /// <summary>Sends count bytes of buffer from offset; returns the bytes sent, -1 on error.</summary>
        int Write(int ud, byte[] buffer, int offset, int count);

        /// <summary>
        /// Reads at most count bytes into buffer from offset, up to the end of the device's
        /// message or the byte term (0 = none). Returns the bytes read, 0 on timeout.
        /// </summary>
        int Read(int ud, byte[] buffer, int offset, int count, int timeout, byte term);

        /// <summary>Selected device clear: the device drops its pending input and output.</summary>
        void Clear(int ud);

        /// <summary>Go to local.</summary>
        void Local(int ud);
    }
}

using System;
using System.Collections.Generic;
using Wyler.WyBus;
using ThreadPriority = System.Threading.ThreadPriority;

namespace ZALDEDEX.IO.Wyler
{
    [IsAdapterType]
    public class WYDLL : AdapterBus<IWYDLL, WYDLLAddress>, IWYDLL
    {
        private static readonly Dictionary<string, string> DeviceTypeNameDict = new Dictionary<string, string>();

        public WYDLL(Uri uri) : base(uri)
        {
        }

        /// <summary>
        /// The WyBus library is loaded on first access; if loading fails the list is empty and a
        /// later access tries again.
        /// </summary>
        public static string[] Available
        {
            get
            {
                if (WyBus == null)
                {
                    try
                    {
                        Log.Debug("Try to load WyBusCLR.dll");
                        WyBus = new global::Wyler.WyBus.WyBus(false);
                    }
                    catch (Exception e)
                    {
                        Log.Error($"Can't load WyBus: {e.GetType()} {e.Message}");
                    }
                }
                return WyBus != null ? new[] {"WYDLL"} : new string[] {};
            }
        }

        internal static global::Wyler.WyBus.WyBus WyBus = null;

        #region IAdapter

        /// <summary>
        /// Open means only that the library could be loaded; no port is involved.
        /// </summary>
        public override bool IsOpen => Available.Length > 0;

        public override int ReadTimeout { get; set; }
        public override int WriteTimeout { get; set; }

        /// <summary>
        /// Always true, because the data comes through the WyBus library instead of a byte stream.
        /// </summary>
        public override bool DataAvailable => true;

        #endregion

        #region IAdapterBus

        public override WYDLLAddress GetAddressFromString(string name)
        {
            List<ScanRange> scanRange = new List<ScanRange>();
            // Only "wyler USB" interfaces are scanned, at bus addresses 1 to 20.
            for(int j = 0; j < WyBus.AvailableInterfaces.Count; j++)
                if (WyBus.AvailableInterfaces[j].TypeName == "wyler USB")
                    scanRange.Add(new ScanRange(1, 20, global::Wyler.WyBus.WyBusProtocolType.Bus, WyBus.AvailableInterfaces[j]));

            // A new device scan runs on every call.
            WyBus.ListDevices(scanRange.ToArray());
            foreach (WyBusMeasuringDevice dev in WyBus.AvailableMeasuringDevices)
                if (string.IsNullOrEmpty(name) || name == "*" || name == dev.Name)
                    return new WYDLLAddress(dev);

            string msg = "WYDLL.GetAddressFromString(\"" + name + "\" - Can't create address";
            Log.Error(msg);
            throw new ArgumentException(msg);
        }

        /// <summary>
        /// TX via a device e.g via the Bus.
        /// Get an address via GetAddressFromString first.
        /// </summary>
        /// <param name="device">TX Data to a device</param>
        /// <param name="buffer">the byte array to be send</param>
        public override void Send(WYDLLAddress device, byte[] buffer)
        {
            // Raw byte transfer is not used; devices are read through WyBus calls.
            Log.Warn("WYDLL.DoWrite(...) - noop");
        }

        /// <summary>
        /// Read up to N bytes into a buffer. Returns the number of bytes
        /// actually read from the serial port.
        /// </summary>
        /// <param name="device">Destination address for the bytes read</param>
        /// <param name="buffer">is the buffer used for receiving the data</param>
        /// <param name="size">holds the number of bytes to be received</param>
        /// <returns>Returns the amount of bytes actually received</returns>
        public override int Receive(WYDLLAddress device, byte[] buffer, int size)
        {
            Log.Warn("WYDLL.Read(...) - noop");
            return 0;
        }

        /// <summary>
        /// Returns the number of bytes of data currently
        /// available in the stream's read buffer.
        /// </summary>
        /// <param name="device">Address of the device to be queried</param>
        /// <returns>the amount of bytes available</returns>
        public override int BytesToRead(WYDLLAddress device)
        {
            Log.Warn("WYDLL.BytesToRead(...) - noop");
            return 0;
        }

        public override void Open()
        {
            Log.Warn("WYDLL.Open() - noop");
        }

        public override void Close()
        {
            Log.Warn("WYDLL.Close() - noop");
        }

        #endregion
    }
}

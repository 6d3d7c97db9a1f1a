/*
 * Drives instruments on a GPIB board through NI-488.2 calls, each device by its own unit
 * descriptor. Open only marks the adapter open. A device is opened when its address string is
 * parsed: that calls ibdev with the current ReadTimeout and records the address, so Close can
 * later take it offline. Send, Receive and the static trigger, clear, local and remote helpers all
 * pass the status word through Check, which turns timeout and error bits into exceptions.
 */
using System;
using System.Collections.Generic;
using NI4882;

namespace ZALDEDEX.IO
{
    /// <summary>
    /// GPIB board adapter over the NI-488.2 library ("GPIB0:///5" is primary address 5 on board 0,
    /// "GPIB0:///5,96" with secondary address). Devices share the board.
    /// </summary>
    [IsAdapterType]
    public class GPIB : AdapterBus<IGPIB, GpibAddr>, IGPIB
    {
        /// <summary>
        /// Board index taken from the adapter name after its four-letter prefix, e.g. "GPIB1" gives
        /// 1; a name without a number there makes the constructor throw.
        /// </summary>
        readonly int board;
        /// <summary>
        /// Every device opened by GetAddressFromString, kept so that Close can release each
        /// descriptor.
        /// </summary>
        readonly List<GpibAddr> addresses = new List<GpibAddr>();
        bool open;

        /// <summary>
        /// A fixed list of board names; the library is not asked which boards exist.
        /// </summary>
        public static string[] Available => new[] { "GPIB0", "GPIB1", "GPIB2", "GPIB3" };

        public GPIB(Uri uri) : base(uri)
        {
            board = int.Parse(Name.Substring(4));
        }

        public override bool IsOpen => open;

        public override void Open()
        {
            open = true;
        }

        /// <summary>
        /// Takes all devices of the board offline.
        /// </summary>
        public override void Close()
        {
            foreach (var a in addresses)
                Ni4882.ibonl(a.Ud, 0);
            // Clearing the list means that after a reopen every device needs a new
            // GetAddressFromString call.
            addresses.Clear();
            open = false;
        }

        public override int ReadTimeout { get; set; } = 3000;
        public override int WriteTimeout { get; set; } = 3000;

        /// <summary>
        /// GPIB can't tell without reading.
        /// </summary>
        public override bool DataAvailable => false;

        /// <summary>
        /// Smallest NI timeout code that covers ms.
        /// </summary>
        static int TimeoutCode(int ms)
        {
            // Returns the first index whose time is at least ms, skipping index 0; a value beyond
            // the table gives the last index.
            if (ms < 0) return 0;
            for (int i = 1; i < Ni4882.TimeoutMs.Length; i++)
                if (Ni4882.TimeoutMs[i] >= ms) return i;
            return Ni4882.TimeoutMs.Length - 1;
        }

        static void Check(int status, string what, GpibAddr address)
        {
            // The timeout bit is tested before the error bit, so a call that sets both raises
            // TimeoutException.
            if ((status & Ni4882.TIMO) != 0)
                throw new TimeoutException($"GPIB {what} {address}: timeout");
            if ((status & Ni4882.ERR) != 0)
                throw new IOException($"GPIB {what} {address}: error {Ni4882.ThreadIberr()}");
        }

        public override GpibAddr GetAddressFromString(string addressString)
        {
            var address = new GpibAddr(addressString);
            // The timeout code comes from ReadTimeout as it stands now, so a later change to
            // ReadTimeout does not reach devices that are already open; use SetReadTimeout for
            // those.
            address.Ud = Ni4882.ibdev(board, address.PA, address.SA, TimeoutCode(ReadTimeout), 1, 0);
            if (address.Ud < 0)
                throw new IOException($"GPIB{board}: can't open device {address} (error {Ni4882.ThreadIberr()})");
            addresses.Add(address);
            return address;
        }

        public override void Send(GpibAddr address, byte[] buffer)
        {
            Check(Ni4882.ibwrt(address.Ud, buffer, buffer.Length), "write", address);
        }

        public override int Receive(GpibAddr address, byte[] buffer, int size)
        {
            Check(Ni4882.ibrd(address.Ud, buffer, size), "read", address);
            // The byte count is the library's per-thread count from the read just made.
            return Ni4882.ThreadIbcnt();
        }

        public override int BytesToRead(GpibAddr address) => 0;

        public override void SetReadTimeout(GpibAddr address, int timeout)
        {
            base.SetReadTimeout(address, timeout);
            Ni4882.ibtmo(address.Ud, TimeoutCode(timeout));
        }

        static GpibAddr AddressOf(Device device)
        {
            // The device's link must be a bus link with a GPIB address, or the cast throws
            // InvalidCastException.
            return ((LinkBus<IGPIB, GpibAddr>)((IDevice)device).Link).Address;
        }

        /// <summary>
        /// Group execute trigger to the device.
        /// </summary>
        public static void Trigger(Device device)
        {
            var a = AddressOf(device);
            Check(Ni4882.ibtrg(a.Ud), "trigger", a);
        }

        public static void Clear(Device device)
        {
            var a = AddressOf(device);
            Check(Ni4882.ibclr(a.Ud), "clear", a);
        }

        public static void Local(Device device)
        {
            var a = AddressOf(device);
            Check(Ni4882.ibloc(a.Ud), "local", a);
        }

        public static void Remote(Device device)
        {
            var a = AddressOf(device);
            // The address is packed as primary in the low byte and secondary above it, e.g. PA 5,
            // SA 96 gives 5 | 96 << 8 = 24581; the status is then taken from the thread status
            // word.
            Ni4882.EnableRemote(((GPIB)((IDevice)device).Link.Adapter).board, new short[] { (short)(a.PA | a.SA << 8) });
            Check(Ni4882.ThreadIbsta(), "remote", a);
        }
    }
}

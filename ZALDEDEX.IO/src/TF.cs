/*
 * Holds one Tinkerforge IPConnection to a brick daemon, which the bricklet drivers take from the
 * adapter. Address strings become bricklet UIDs without any check. Send and Receive only log a
 * warning and move no data.
 */
using System;
using ZALDEDEX.IO.Tinkerforge;

namespace ZALDEDEX.IO
{
    /// <summary>
    /// Tinkerforge brick daemon adapter ("TF://localhost:4223/UID"; the UID selects the bricklet).
    /// The readings go through the bricklet objects of the Tinkerforge API, not through Send/Receive.
    /// </summary>
    [IsAdapterType]
    public class TF : AdapterBus<ITF, TFAddress>, ITF
    {
        public static string[] Available => new[] { "TF" };

        public TF(Uri uri) : base(uri) { }

        public global::Tinkerforge.IPConnection IPConnection { get; private set; }

        /// <summary>
        /// A connection that has dropped counts as closed even while the object is still held.
        /// </summary>
        public override bool IsOpen => IPConnection != null && IPConnection.GetConnectionState() == global::Tinkerforge.IPConnection.CONNECTION_STATE_CONNECTED;

        public override void Open()
        {
            var ipcon = new global::Tinkerforge.IPConnection();
            // An URI without a port gives -1, which is replaced by the daemon's default port 4223.
            ipcon.Connect(Uri.Host, Uri.Port < 0 ? 4223 : Uri.Port);
            IPConnection = ipcon;
        }

        public override void Close()
        {
            if (IPConnection == null) return;
            IPConnection.Disconnect();
            // Nulling the connection makes IsOpen false and a second Close a no-op.
            IPConnection = null;
        }

        public override int ReadTimeout
        {
            // While connected, the SDK's own timeout is read and written; without a connection
            // only the stored value, 2500 by default, is kept.
            get => IPConnection?.GetTimeout() ?? readTimeout;
            set { readTimeout = value; IPConnection?.SetTimeout(value); }
        }
        int readTimeout = 2500;
        public override int WriteTimeout { get; set; }
        public override bool DataAvailable => IsOpen;

        public override TFAddress GetAddressFromString(string addressString) => new TFAddress(addressString);

        public override void Send(TFAddress address, byte[] buffer)
        {
            Log.Warn("TF.Send(...) - noop");
        }

        public override int Receive(TFAddress address, byte[] buffer, int size)
        {
            Log.Warn("TF.Receive(...) - noop");
            // Always reports zero bytes received.
            return 0;
        }

        public override int BytesToRead(TFAddress address) => 0;
    }
}

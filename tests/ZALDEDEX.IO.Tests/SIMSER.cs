/*
 * Carries the ISERIAL interface over a TCP connection to a loopback peer, so serial drivers can be
 * tested with Peer handlers. Open connects to the URI's host and port and applies the stored
 * ReadTimeout. Sends and receives go straight to the socket stream, and the serial line settings
 * are stored without effect.
 */
using System;
using System.IO.Ports;
using System.Net.Sockets;
using System.Text;

namespace ZALDEDEX.IO.Tests
{
    /// <summary>
    /// Test adapter: a serial line (ISERIAL) carried over TCP to a peer on 127.0.0.1
    /// ("SIMSER://127.0.0.1:port"), because Mono's SerialPort can't open a pseudo terminal.
    /// The line settings are only kept.
    /// </summary>
    [IsAdapterType]
    public class SIMSER : AdapterDirect<ISERIAL>, ISERIAL
    {
        TcpClient client;

        public static string[] Available => new[] { "SIMSER" };

        public SIMSER(Uri uri) : base(uri) { }

        /// <summary>
        /// The open state depends only on client, which Close sets back to null.
        /// </summary>
        public override bool IsOpen => client != null;
        public override void Open()
        {
            client = new TcpClient();
            client.Connect(Uri.Host, Uri.Port);
            client.ReceiveTimeout = ReadTimeout;
        }
        public override void Close()
        {
            client?.Close();
            client = null;
        }
        int readTimeout = 2000;
        public override int ReadTimeout
        {
            get => readTimeout;
            // A timeout set while closed is kept and applied at the next Open; an open client gets
            // the change at once.
            set { readTimeout = value; if (client != null) client.ReceiveTimeout = value; }
        }
        public override int WriteTimeout { get; set; }
        public override bool DataAvailable => client != null && client.Available > 0;
        /// <summary>
        /// Reads and drops whatever the socket has buffered; needs an open client.
        /// </summary>
        public override void DiscardInBuffer()
        {
            while (client.Available > 0) client.GetStream().Read(new byte[client.Available], 0, client.Available);
        }

        public int BaudRate { get; set; }
        public int DataBits { get; set; }
        public Parity Parity { get; set; }
        public StopBits StopBits { get; set; }
        public Handshake Handshake { get; set; }
        public bool DtrEnable { get; set; }

        public override void Send(byte[] buffer) => client.GetStream().Write(buffer, 0, buffer.Length);

        /// <summary>
        /// A read timeout arrives as an IOException wrapping a SocketException and is turned into a
        /// TimeoutException.
        /// </summary>
        public override int Receive(byte[] buffer, int size)
        {
            try
            {
                return client.GetStream().Read(buffer, 0, size);
            }
            catch (System.IO.IOException e) when (e.InnerException is SocketException)
            {
                throw new TimeoutException("SIMSER: no data");
            }
        }

        protected override int BytesToRead() => client.Available;

        /// <summary>
        /// Delegates to the base class's ReadTo with the given encoding and end marker.
        /// </summary>
        public string ReceiveTo(Encoding encoding, string EOD) => ReadTo(encoding, EOD);
    }
}

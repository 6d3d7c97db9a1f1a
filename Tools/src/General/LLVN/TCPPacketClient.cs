using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tools.General.LLVN
{
    /// <summary>
    /// One end of a TCP connection that carries whole packets: each packet goes over the wire as
    /// its length (4-byte little-endian Int32) followed by its bytes. Received packets are handed
    /// to Receive on the receive thread; Closed is called once when the connection ends, from
    /// either side. TConnection is the application object attached to the connection.
    /// </summary>
    public class TCPPacketClient<TConnection>
    {
        private readonly object m_WriteLock = new object();
        private Thread m_ReceiveThread;
        private int m_Closed;

        public TCPPacketClient()
        {
        }

        /// <summary>
        /// Wraps a connected socket; Start begins receiving.
        /// </summary>
        public TCPPacketClient(Socket socket)
        {
            Socket = socket;
        }

        public Socket Socket { get; internal set; }

        public TConnection Connection { get; set; }

        /// <summary>
        /// Connects to a packet server and starts receiving.
        /// </summary>
        public void Connect(string host, int port)
        {
            var addresses = Dns.GetHostAddresses(host);
            SocketException last = null;
            foreach (var address in addresses)
            {
                var socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    socket.Connect(address, port);
                }
                catch (SocketException e)
                {
                    socket.Close();
                    last = e;
                    continue;
                }
                socket.NoDelay = true;
                Socket = socket;
                Start();
                return;
            }
            throw last ?? new SocketException((int)SocketError.HostNotFound);
        }

        /// <summary>
        /// Starts the background thread that reads packets from Socket.
        /// </summary>
        public void Start()
        {
            m_ReceiveThread = new Thread(ReceiveLoop) { IsBackground = true, Name = "TCPPacketClient receive" };
            m_ReceiveThread.Start();
        }

        /// <summary>
        /// Sends data as one packet. Several threads may write at once.
        /// </summary>
        public void Write(byte[] data)
        {
            var packet = new byte[4 + data.Length];
            BitConverter.GetBytes(data.Length).CopyTo(packet, 0);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(packet, 0, 4);
            Buffer.BlockCopy(data, 0, packet, 4, data.Length);
            lock (m_WriteLock)
            {
                int sent = 0;
                while (sent < packet.Length)
                    sent += Socket.Send(packet, sent, packet.Length - sent, SocketFlags.None);
            }
        }

        /// <summary>
        /// Closes the connection; Closed is called if it was not closed before.
        /// </summary>
        public void Close()
        {
            try
            {
                Socket?.Shutdown(SocketShutdown.Both);
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            Socket?.Close();
            SignalClosed();
        }

        /// <summary>Called with each received packet (buffer[offset .. offset+length)).</summary>
        public virtual void Receive(byte[] buffer, int offset, int length)
        {
        }

        /// <summary>Called on the server side when the connection has been accepted.</summary>
        public virtual void Accepted()
        {
        }

        /// <summary>Called once when the connection has ended.</summary>
        public virtual void Closed()
        {
        }

        private void SignalClosed()
        {
            if (Interlocked.Exchange(ref m_Closed, 1) == 0)
                Closed();
        }

        private void ReceiveLoop()
        {
            var header = new byte[4];
            try
            {
                while (true)
                {
                    if (!ReadExactly(header, 4))
                        break;
                    if (!BitConverter.IsLittleEndian)
                        Array.Reverse(header);
                    int length = BitConverter.ToInt32(header, 0);
                    if (length < 0)
                        break;
                    var buffer = new byte[length];
                    if (!ReadExactly(buffer, length))
                        break;
                    Receive(buffer, 0, length);
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            catch (IOException) { }
            try
            {
                Socket.Close();
            }
            catch (ObjectDisposedException) { }
            SignalClosed();
        }

        private bool ReadExactly(byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = Socket.Receive(buffer, read, count - read, SocketFlags.None);
                if (n <= 0)
                    return false;
                read += n;
            }
            return true;
        }
    }
}

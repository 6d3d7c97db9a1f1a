using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tools.General.LLVN
{
    /// <summary>
    /// Accepts TCP connections on one address and port and gives each its own packet client of
    /// type TClient: first Accepted(client) of the server runs, then client.Accepted(), then the
    /// client starts receiving.
    /// </summary>
    public class TCPServer<TClient, TConnection> where TClient : TCPPacketClient<TConnection>, new()
    {
        private Socket m_Listener;
        private Thread m_AcceptThread;

        public TCPServer()
        {
        }

        /// <summary>
        /// Starts listening on address:port and accepting connections on a background thread.
        /// </summary>
        public void Start(IPAddress address, int port)
        {
            m_Listener = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            m_Listener.Bind(new IPEndPoint(address, port));
            m_Listener.Listen(100);
            m_AcceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "TCPServer accept " + address + ":" + port };
            m_AcceptThread.Start();
        }

        /// <summary>
        /// Stops accepting new connections; connections already accepted stay open.
        /// </summary>
        public void Stop()
        {
            m_Listener?.Close();
        }

        /// <summary>Called for each accepted connection before the client itself is told.</summary>
        protected virtual void Accepted(TClient client)
        {
        }

        private void AcceptLoop()
        {
            while (true)
            {
                Socket socket;
                try
                {
                    socket = m_Listener.Accept();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                socket.NoDelay = true;
                var client = new TClient();
                client.Socket = socket;
                Accepted(client);
                client.Accepted();
                client.Start();
            }
        }
    }
}

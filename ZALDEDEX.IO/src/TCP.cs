using System;
using System.Net.Sockets;

namespace ZALDEDEX.IO
{
    [IsAdapterType]
    public class TCP : SocketAdapter<ITCP>, ITCP
    {
        /// <summary>
        /// Adapter type names this class answers to.
        /// </summary>
        public static string[] Available => new string[] { "TCP" };
        public TCP(Uri TcpUri) : base (TcpUri, SocketType.Stream, ProtocolType.Tcp) {}
    }
}

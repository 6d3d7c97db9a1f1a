using System;
using System.Net.Sockets;

namespace ZALDEDEX.IO
{
    [IsAdapterType]
    public class UDP : SocketAdapter<IUDP>, IUDP
    {
        /// <summary>
        /// Adapter type names this class answers to.
        /// </summary>
        public static string[] Available => new string[] { "UDP" };

        public UDP(Uri UdpUri) : base(UdpUri, SocketType.Dgram, ProtocolType.Udp) {}
    }
}

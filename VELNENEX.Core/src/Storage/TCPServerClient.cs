/*
 * Server-side end of one client connection. Each received packet is turned into a message and
 * passed, together with this client, to the connection manager set through Connectionmanager.
 * Replies go back through the IServerClient Write. On accept it resolves the remote host name and
 * registers with the manager, and on close it unregisters.
 */
using Lang = System.Linq;
using log4net;
using VELNENEX.Core.Storage.Message;
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace VELNENEX.Core.Storage
{
    public class TCPServerClient<TConnection> : Tools.General.LLVN.TCPPacketClient<TConnection>, IServerClient<TConnection>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public TCPServerClient() { }

        public TCPServerClient(Socket socket) : base(socket) { }

        /// <summary>
        /// Falls back to a fixed text when reading the endpoints throws, as happens after the
        /// socket is disposed.
        /// </summary>
        public override string ToString()
        {
            try
            {
                return $"on: {Socket.LocalEndPoint.ToString()} from: {Socket.RemoteEndPoint.ToString()}";
            }
            catch (Exception)
            {
                return "INFO: TCPServerClient disposed";
            }
        }

        private IConnectionManager<TConnection> m_TransportManager;
        private IRepository m_Repository;
        private static object m_ThreadSync = new object();

        public IConnectionManager<TConnection> Connectionmanager
        {
            get { return m_TransportManager; }
            set { m_TransportManager = value; }
        }

        public IRepository Repository
        {
            get { return m_Repository; }
            set { m_Repository = value; }
        }

        public override void Receive(Byte[] buffer, Int32 offset, Int32 length)
        {
            // Connectionmanager must be set before packets arrive; TCPServer.Accepted assigns it.
            Message.Message request = Message.Message.Create(buffer, offset, length);
            this.Connectionmanager.Request(request, this);

        }

        #region IServerClient<TConnection> Members

        void IServerClient<TConnection>.Write(Byte[] buffer)
        {
            Write(buffer);
        }

        TConnection IServerClient<TConnection>.Connection
        {
            get { return this.Connection; }
            set { this.Connection = value; }
        }

        #endregion

        public override void Accepted()
        {
            Log.Info($"({this.GetType().Name}.Accepted) Client connection accepted    on: {Socket.LocalEndPoint}    from: {Socket.RemoteEndPoint}");
            string ip= Socket.RemoteEndPoint.ToString();
            // Keeps the text before the last colon and drops the port, so host:5000 becomes host.
            ip=ip.Substring(0,ip.LastIndexOf(':'));


            string hostname="<UnknownHostname>";
            // A failed reverse lookup is logged and the placeholder name is kept, so registration
            // still takes place.
            try
            {
                IPHostEntry phe = Dns.GetHostEntry(ip);
                hostname=phe.HostName;
                Log.Info($"({this.GetType().Name}.Accepted) Remote Name: {hostname}");
            }
            catch(Exception ex)
            {
                Log.Error($"({this.GetType().Name}.Accepted) {ex.Message} -- {ex.GetType().Name}");
            }

            Connectionmanager.Register(this, ip, hostname);
        }

        public override void Closed()
        {
            this.Connectionmanager.Unregister(this);
        }

    }
}

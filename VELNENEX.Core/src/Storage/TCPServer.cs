/*
 * Server listener that hands each accepted client the shared connection manager and repository.
 * Both are given at construction and can be replaced through the properties. Accepted copies the
 * current values into the client, so a later change affects only clients accepted after it.
 */
using Lang = System.Linq;
using VELNENEX.Core.Storage.Message;
using log4net;
using System.Net.Sockets;
using System.Reflection;

namespace VELNENEX.Core.Storage
{
    /// <summary>
    /// The new() constraint requires TClient to be a TCPServerClient with a parameterless
    /// constructor.
    /// </summary>
    public class TCPServer<TClient, TConnection> : Tools.General.LLVN.TCPServer<TClient, TConnection> where TClient : TCPServerClient<TConnection>, new()
    {
        IConnectionManager<TConnection> m_TransportManager;
        IRepository m_Repository;
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public TCPServer(IConnectionManager<TConnection> transportManager, IRepository repository)
            : base()
        {
            m_TransportManager = transportManager;
            m_Repository = repository;
            Log.Info($"Creating TCP-Server with Repository: {repository.Name}");
        }


        public IConnectionManager<TConnection> TransportManager
        {
            get { return m_TransportManager; }
            set { m_TransportManager = value; }
        }

        public IRepository Repository
        {
            get { return m_Repository; }
            set { m_Repository = value; }
        }




        /// <summary>
        /// Also logs the local and remote endpoints of the accepted socket.
        /// </summary>
        protected override void Accepted(TClient client)
        {
            client.Connectionmanager = TransportManager;
            client.Repository = Repository;
            Log.Info($"Client connection accepted    on: {client.Socket.LocalEndPoint}    from: {client.Socket.RemoteEndPoint}");
        }
    }
}

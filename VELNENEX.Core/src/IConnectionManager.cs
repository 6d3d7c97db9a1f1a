using System.Net.Sockets;
using log4net;
using VELNENEX.Core.Storage.Message;
using VELNENEX.Core.Storage;
using VELNENEX.Core.Storage.Net;
using VELNENEX.Core.Types.Persistence;
using VELNENEX.Core.Types;

namespace VELNENEX.Core
{
	/// <summary> base class of the connection manager </summary>
	public interface IConnectionManager<TConnection> : IModificationAgent
	{
		/// <summary> start the connection manager </summary>
		void Start(Options options);

		/// <summary> add the connection to the watch list </summary>
		void Register(IServerClient<TConnection> client, string source, string sourceName);

		/// <summary> remove the connection from the watch list </summary>
		void Unregister(IServerClient<TConnection> client);

		/// <summary> push new requests </summary>
		void Request(Message msg, IServerClient<TConnection> client);

		/// <summary> server implementation: invoked by some thread to serve some request queues </summary>
		void ProcessRequests();
	}
}

using System;
using System.Collections.Generic;
using VELNENEX.Core.Types;
using Tools.General.Network;
using Tools.General.LLVN;
using Tools.General.Synchronized;
using System.Net;
using System.Reflection;
using log4net;
using VELNENEX.Core.Storage;
using VELNENEX.Core.Storage.Message;
using VELNENEX.Core.Modification;

namespace VELNENEX.Core
{
	/// <summary>
	/// The main connection manager that gets instantiated with the database.
	/// </summary>
	public class ConnectionManager : Dictionary, IConnectionManager<Connection>, IModificationAgent
	{
		private static readonly ILog Log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		#region Public Types
		/// <summary>
		/// A class representing a request in the request queue 
		/// </summary>
		public class RequestEntry
		{
			public Message Msg;
			public IServerClient<Connection> Client;

			public RequestEntry(Message msg, IServerClient<Connection> client)
			{
				Msg = msg;
				Client = client;
			}
		}
		#endregion
		#region Request queue event
		/// <summary>
		/// The delegate representing the RequestPresent event of the Connection Manager.
		/// </summary>
		/// <param name="sender">The object raising the event.</param>
		public delegate void RequestPresentEventHandler(IConnectionManager<Connection> sender);
		#endregion
		#region Connection creation Link

		/// <summary>
		/// Static ID of the class offering a link to the <see cref="ConnectionManager"/>.
		/// </summary>
		public static readonly ObjectID _ClassID = new ObjectID("04101B22-FC06-46FE-B834-A10F3DC26877");

		#endregion

		#region Constructors

		public ConnectionManager(IComplexProperty parent) : base(parent) {}

		#endregion
		#region Overrides

		public override void _Initialize()
		{
			base._Initialize();
			Name = "Connections";
			// Registers this manager as the modification agent of the base repository, so pushes
			// go through PushModification.
			m_Repository = _Repository.BaseRepository;
			m_Repository.ModificationAgent = this;
			m_Clients = new List<IServerClient<Connection>>();
			m_RequestQueue = new Tools.General.Synchronized.Queue<RequestEntry>();
		}
		#endregion

		#region Public Members

		public IRepository Repository
		{
			get { return m_Repository; }
		}


		/// <summary>
		///  The message queue.
		/// </summary>
		public Tools.General.Synchronized.Queue<RequestEntry> RequestQueue
		{
			get { return m_RequestQueue; }
		}


		public event RequestPresentEventHandler RequestPresent;

		/// <summary>
		/// Starts the connection manager with the informationprovided within the options.
		/// </summary>
		/// <param name="options">The set of valid options for this instance of the connection manager.</param> 
		public void Start(Options options)
		{
			// With "*", one server is started on each local unicast address, all on the same port.
			if (options.Host.Equals("*"))
			{
				List<IPAddress> allAdresses = LocalMachine.UnicastAddresses;

				foreach(IPAddress address in allAdresses)
				{
					var server = new VELNENEX.Core.Storage.TCPServer<TCPServerClient<Connection>, Connection>(this,m_Repository);
					server.Start(address, options.Port);
				}
			}
			else
			{
				IPAddress[] allAddresses = null;

				try
				{
					allAddresses = Dns.GetHostAddresses(options.Host);
				}
				catch(System.Net.Sockets.SocketException exc)
				{
					if(exc.SocketErrorCode.Equals(System.Net.Sockets.SocketError.HostNotFound))
					{
						// Log a hint on the host option before the exception is rethrown.

						Log.FatalFormat("Wrong option host! host {0} can not be connected here, set option -host=* or -host=localhost", options.Host);
					}
					// A host name that cannot be resolved stops startup; the log line only adds a
					// hint before the exception is rethrown.
					throw;
				}

				if(allAddresses != null)
				{
					foreach(IPAddress address in allAddresses)
					{
						var server = new VELNENEX.Core.Storage.TCPServer<TCPServerClient<Connection>, Connection>(this,m_Repository);
						server.Start(address, options.Port);
					}
				}
			}
		}

		/// <summary>
		/// Registers a client to the connection manager.
		/// </summary>
		/// <param name="client">The client instance.</param>
		/// <param name="source">The source of the client.</param>
		/// <param name="sourceName">The name of the client source.</param>
		public void Register(IServerClient<Connection> client, string source, string sourceName)
		{
			Log.InfoFormat("({0}.Register) Client registered.", GetType());
			m_Clients.Add(client);

			Connection	connection = _Repository.create<Connection>(Connection._ClassID, false);

			connection._Client		= client;
			connection.Source			= source;
			connection.SourceName		= sourceName;
			// Each new connection gets the root user's world-readable ACL.
			connection.ACL				= _Repository.tryGet<User>(_Repository.Root)._ACL_RW_World_R;			
			client.Connection		= connection;

			((IContainerBase)Objects).Append(Standard.ObjectTypeID, connection.ObjectID);
		}

		/// <summary>
		/// Unregisters a client from the connection manager.
		/// </summary>
		/// <param name="client">The client instance.</param>
		public void Unregister(IServerClient<Connection> client)
		{
			// Removal is posted to the application thread through BeginInvoke, so the client list
			// and the container change on that thread and not on the network thread that calls
			// Unregister.
			_Application.BeginInvoke(new Action(() =>
			{
				IRepository repository = _Repository;
				Log.InfoFormat("({0}.Unregister) Client unregistered.", GetType());

				m_Clients.Remove(client);


				/*
				 * Find the corresponding object to the client and
				 * remove it from the container.
				 */

				for (int i = 0; i < Objects.Count; ++i)
				{
					Connection connobj = repository.tryGet<Connection>(Objects[i]);
					if (connobj == null)
						continue;

					if (connobj._Client == client)
					{
						Log.InfoFormat("Removing Connection #{0}", i);
						Objects.Remove(i);
						// Only the first matching connection is removed. Stopping here also avoids
						// going on with indices that shift after Remove.
						break;
					}
				}
			}));
		}

		/// <summary>
		/// Issues a new request. This method is called from the ClientDispatchers
		/// when a new request or response has arrived. It is put to the end of the
		/// request queue backlog.
		/// </summary>
		/// <param name="msg">The new reuest.</param>
		/// <param name="client">The client issuing the request.</param>
		public void Request(Message msg, IServerClient<Connection> client)
		{
			// Enqueue happens before the event is raised, so a handler that calls ProcessRequests
			// sees the new entry.
			m_RequestQueue.Enqueue(new RequestEntry(msg, client));

			if (RequestPresent != null)
			{
				RequestPresent(this);
			}
		}

		/// <summary>
		/// Processes all pending requests. This is normally and idempotent event,
		/// but it can be called more times if it is deemed possible that we won't
		/// get a RequestPresent event between the execution of this methods and
		/// the entry of new requests.
		/// </summary>

		public void ProcessRequests()
		{
			// The loop ends at the first null entry or an entry with no message. An entry with a
			// null message therefore ends the pass, and anything queued after it stays until the
			// next call.
			for(RequestEntry entry = RequestQueue.Dequeue(); entry != null && entry.Msg != null; entry = RequestQueue.Dequeue())
			{
				entry.Msg.ProcessMessage(this, m_Repository, entry.Client);
			}
		}

		/// <summary>
		/// Checks whether a client has interest in a given property.
		/// </summary>
		/// <param name="objectID">The guid of the object.</param>
		/// <param name="fieldID">The guid of the field.</param>
		/// <returns><code>True</code> if a client has interest in the given object, <code>False</code> otherwise.</returns>
		public virtual bool ClientHasInterest(ObjectID objectID, System.Guid fieldID)
		{
			Connection connectionObject;
			foreach (var client in m_Clients)
			{
				connectionObject = client.Connection;
				if (connectionObject != null && connectionObject._HasInterestOnObject.Contains(objectID))
				{
					return true;
				}
			}
			
			return false;
		}

		public virtual void PushModification(IRepository repository, Core.Modification.Modification modification)
		{
			ModificationAdvise ma;
			if (modification.ConnectionID.IsValid())
			{
				ma = new ModificationAdvise(modification, repository._RepositoryID, modification.ConnectionID, modification.SequenceNo);
			}
			else
			{
				// A modification without its own connection id is sent with the adapter's
				// connection id and a fixed sequence number.
				ma = new ModificationAdvise(modification, repository._RepositoryID, m_Repository.Adapter.ConnectionID, 777);
			}

			// The message is serialized once and the same bytes go to every interested client.
			byte [] msg = ma.ToArray();

			// A snapshot of the client list is iterated, so a register or unregister during the
			// push does not break the loop.
			List<IServerClient<Connection>> recv = new List<IServerClient<Connection>>(m_Clients);

			// Only object modifications that link to a field detail are pushed; any other
			// modification is sent to no client.
			if (modification.Detail is ObjectDetail)
			{
				ObjectDetail od = modification.Detail as ObjectDetail;
				if (od.Link is FieldDetail)
				{
					FieldDetail fd = (od.Link as FieldDetail);
					bool fIsHeaderField = Core.Object._IsHeaderField(fd.FieldID);
					foreach (IServerClient<Connection> recvClient in recv)
					{
						if (recvClient.Connection != null
						    && recvClient.Connection._HasInterest(od.ObjectID, fd.FieldID, fIsHeaderField))
						{
							recvClient.Write(msg);
						}
					}
				}
			}
		}

		public virtual void ApplyModification(Core.Modification.Modification modification, Core.Modification.Detail detail)
		{
			m_Repository.ApplyModification(modification, detail);
		}
		#endregion
		#region Private Members

		IRepository m_Repository;
		Tools.General.Synchronized.Queue<RequestEntry> m_RequestQueue;

		List<IServerClient<Connection>> m_Clients;

		#endregion
	}
}

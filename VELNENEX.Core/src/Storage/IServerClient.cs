namespace VELNENEX.Core.Storage
{
	using log4net;
	using VELNENEX.Core.Storage.Message;
	using VELNENEX.Core.Types;
	using System.Net.Sockets;

	/// <summary> server data structure for incomming client connections </summary>
	public interface IServerClient<TConnection>
	{
		/// <summary>
		/// Server-side client state: its manager, repository and raw connection.
		/// </summary>
		IConnectionManager<TConnection> Connectionmanager { get; set; }
		IRepository Repository { get; set; }

		/// <summary>
		/// Sends raw bytes to the client.
		/// </summary>
		void Write(byte[] buffer);

		TConnection Connection { get; set; }
	}
}

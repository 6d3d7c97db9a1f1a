/*
 * A round-trip check: the server answers every NoopRequest with a NoopResponse that carries only
 * the envelope, with repository ID Null.
 */
using System.IO;

namespace VELNENEX.Core.Storage.Message
{
	public class NoopRequest : Request
	{
		public NoopRequest(ObjectID clientID, uint sequence)
			: base(Message.msgNoopRequest, ObjectID.Null, clientID, sequence)
		{
		}

		public NoopRequest(BinaryReader reader)
			: base(Message.msgNoopRequest, reader)
		{
		}

		public override void ProcessMessage(IConnectionManager<Connection> transportManager, IRepository repository, IServerClient<Connection> client)
		{
			client.Write(new NoopResponse().ToArray());
		}

	}
}

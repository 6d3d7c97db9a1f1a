/*
 * Asks for the repository's root object ID; the server replies on the same client with a
 * GetRootResponse whose ID is repository.Root.
 */
using System.IO;

namespace VELNENEX.Core.Storage.Message
{
	public class GetRootRequest : Request
	{
		public GetRootRequest(ObjectID clientID, uint sequence)
			: base(Message.msgGetRootRequest, ObjectID.Null, clientID, sequence)
		{
		}

		public GetRootRequest(BinaryReader reader)
			: base(Message.msgGetRootRequest, reader)
		{
		}

		public override void ProcessMessage(IConnectionManager<Connection> transportManager, IRepository repository, IServerClient<Connection> client)
		{
			client.Write(new GetRootResponse(repository.Root).ToArray());
		}

	}
}

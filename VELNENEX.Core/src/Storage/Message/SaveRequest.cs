/*
 * Asks the server to save its repository; ProcessMessage calls repository.Save and writes no reply
 * to the client.
 */
using System.IO;

namespace VELNENEX.Core.Storage.Message
{
	public class SaveRequest : Request
	{
		public SaveRequest(ObjectID clientID, uint sequence)
			: base(Message.msgSaveRequest, ObjectID.Null, clientID, sequence) { }

		public SaveRequest(BinaryReader reader)
			: base(Message.msgSaveRequest, reader)
		{
		}

		public override void ProcessMessage(IConnectionManager<Connection> transportManager, IRepository repository, IServerClient<Connection> client)
		{
			repository.Save();
		}
	}
}

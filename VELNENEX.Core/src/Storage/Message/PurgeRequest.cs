/*
 * Tells the server to purge the repository, passing beforeDays as an Int32 after the repository
 * envelope. ProcessMessage calls repository.Purge with that value and writes no reply.
 */
using System.IO;

namespace VELNENEX.Core.Storage.Message
{
	public class PurgeRequest : Request
	{
		private int m_beforeDays = 999;
		
		public PurgeRequest(ObjectID clientID, int beforedays, uint sequence)
			: base(Message.msgPurgeRequest, ObjectID.Null, clientID, sequence)
		{
			m_beforeDays = beforedays;
		}

		public PurgeRequest(BinaryReader reader)
			: base(Message.msgPurgeRequest, reader)
		{
			m_beforeDays = reader.ReadInt32();
		}

		public override void Output(BinaryWriter writer)
		{
			base.Output(writer);

			writer.Write(m_beforeDays);

		}
		
		public override void ProcessMessage(IConnectionManager<Connection> transportManager, IRepository repository, IServerClient<Connection> client)
		{
			repository.Purge(m_beforeDays);
		}
	}
}

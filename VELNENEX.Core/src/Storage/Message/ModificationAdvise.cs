/*
 * Pushes one modification to a repository. The sender stamps the modification with the connection
 * ID and sequence, and Output appends the modification's own serialization after the repository
 * envelope. On receipt, ProcessMessage applies it to the repository and sends no reply.
 */
using System.IO;

namespace VELNENEX.Core.Storage.Message
{
	public class ModificationAdvise : RepositoryMessage
	{
		private Modification.Modification m_Modification;

		public ModificationAdvise(Modification.Modification modification, ObjectID repositoryID, ObjectID connectionID, uint sequence)
			:
			base(Message.msgModificationAdvise,
				 repositoryID,
				 connectionID,
				 sequence)
		{
			m_Modification = modification;
			m_Modification.ConnectionID = connectionID;
			m_Modification.SequenceNo = sequence;
		}

		public ModificationAdvise(BinaryReader reader)
			:
			base(Message.msgModificationAdvise,
				 reader)
		{
			// Modification.Create reads the rest of the message; Message.Create then restamps the
			// connection ID and sequence from the envelope.
			m_Modification = VELNENEX.Core.Modification.Modification.Create(reader);
		}

		public VELNENEX.Core.Modification.Modification Modification
		{
			get
			{
				return m_Modification;
			}
		}

		public override void Output(BinaryWriter writer)
		{
			base.Output(writer);
			m_Modification.Output(writer);
		}

		public override void ProcessMessage(IConnectionManager<Connection> transportManager, IRepository repository, IServerClient<Connection> client)
		{
			repository.ApplyModification(m_Modification, m_Modification.Detail);
		}

	}
}

/*
 * Adds a 16-byte repository ID after the common envelope. This makes the header 37 bytes for every
 * request and response: type byte, connection ID, sequence and repository ID.
 */
using System.IO;

namespace VELNENEX.Core.Storage.Message
{
	public class RepositoryMessage : Message
	{
		public ObjectID RepositoryID;

		/// <summary>
		/// Used by responses; the connection ID and sequence keep their defaults.
		/// </summary>
		public RepositoryMessage(byte msgType, ObjectID repositoryID)
			:
			base(msgType)
		{
			RepositoryID = repositoryID;
		}

		public RepositoryMessage(byte msgType, ObjectID repositoryID, ObjectID connectionID, uint sequence)
			:
			base(msgType, connectionID, sequence)
		{
			RepositoryID = repositoryID;
		}

		public RepositoryMessage(byte msgType, BinaryReader reader)
			:
			base(msgType, reader)
		{
			RepositoryID = new ObjectID(reader.ReadBytes(16));
		}

		public override void Output(BinaryWriter writer)
		{
			base.Output(writer);

			writer.Write(RepositoryID.ToByteArray(), 0, 16);
		}

	}
}

/*
 * Base of client-to-server messages; the client ID travels as the envelope's connection ID,
 * together with the sequence number, and Output adds nothing.
 */
using System.IO;

namespace VELNENEX.Core.Storage.Message
{
	public class Request : RepositoryMessage
	{
		public Request(byte msgType, ObjectID repositoryID, ObjectID clientID, uint sequence)
			: base(msgType, repositoryID, clientID, sequence)
		{
		}

		public Request(byte msgType, BinaryReader reader)
			: base(msgType, reader)
		{
		}

		public override void Output(BinaryWriter writer)
		{
			base.Output(writer);
		}
	}
}

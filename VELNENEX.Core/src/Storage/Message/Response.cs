/*
 * Base of replies; it adds no fields, and its main constructor leaves the connection ID and
 * sequence at their defaults.
 */
using System.IO;

namespace VELNENEX.Core.Storage.Message
{
	public class Response : RepositoryMessage
	{
		public Response(byte msgType, ObjectID repositoryID)
			: base(msgType, repositoryID)
		{

		}

		public Response(byte msgType, BinaryReader reader)
			: base(msgType, reader) { }

		public override void Output(BinaryWriter writer)
		{
			base.Output(writer);
		}
	}
}

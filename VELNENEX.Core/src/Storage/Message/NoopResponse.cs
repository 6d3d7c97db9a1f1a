/*
 * Envelope-only reply to NoopRequest; it has no fields of its own.
 */
using System.IO;

namespace VELNENEX.Core.Storage.Message
{
	public class NoopResponse : Response
	{
		public NoopResponse()
			: base(Message.msgNoopResponse, ObjectID.Null) { }

		public NoopResponse(BinaryReader reader)
			: base(Message.msgNoopResponse, reader) { }
	}
}

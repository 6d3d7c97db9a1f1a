/*
 * Envelope-only success reply with repository ID ObjectID.Null and no payload.
 */
using System.IO;

namespace VELNENEX.Core.Storage.Message
{
	public class ResponseOk : Response
	{
		public ResponseOk()
			: base(Message.msgResponseOk, ObjectID.Null) { }

		public ResponseOk(BinaryReader reader)
			: base(Message.msgResponseOk, reader) { }
	}
}

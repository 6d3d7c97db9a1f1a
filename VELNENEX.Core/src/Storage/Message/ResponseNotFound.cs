/*
 * Envelope-only reply sent when a requested object or field is not found, with repository ID
 * ObjectID.Null.
 */
using System.IO;

namespace VELNENEX.Core.Storage.Message
{
	public class ResponseNotFound : Response
	{
		public ResponseNotFound()
			: base(Message.msgResponseNotFound, ObjectID.Null) { }

		public ResponseNotFound(BinaryReader reader)
			: base(Message.msgResponseNotFound, reader) { }
	}
}

/*
 * Envelope-only reply signalling refused access, with repository ID ObjectID.Null.
 */
using System.IO;

namespace VELNENEX.Core.Storage.Message
{
	public class ResponseNoAccess : Response
	{
		public ResponseNoAccess()
			: base(Message.msgResponseNoAccess, ObjectID.Null) { }

		public ResponseNoAccess(BinaryReader reader)
			: base(Message.msgResponseNoAccess, reader) { }
	}
}

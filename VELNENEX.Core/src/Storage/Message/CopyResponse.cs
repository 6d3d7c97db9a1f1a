/*
 * Reply to a copy request carrying the new object ID, the repository ID and a status ID.
 */
using System.IO;

namespace VELNENEX.Core.Storage.Message
{
	public class CopyResponse : ObjectIDResponse
	{
		public CopyResponse(ObjectID newObjectID, ObjectID repositoryID, ObjectID statusID) : base(8, newObjectID, repositoryID, statusID) { }
		public CopyResponse(BinaryReader reader) : base(8, reader) { }
	}
}

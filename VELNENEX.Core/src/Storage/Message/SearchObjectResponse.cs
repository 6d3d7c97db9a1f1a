/*
 * Search reply: ID holds the result object ID, and StatusID holds the outcome, either Null on
 * success or RepositoryNotFound.
 */
using System.IO;

namespace VELNENEX.Core.Storage.Message
{
	public class SearchObjectResponse : ObjectIDResponse
	{
		public SearchObjectResponse(ObjectID newObjectID, ObjectID repositoryID, ObjectID statusID)
			: base(Message.msgSearchObjectResponse, newObjectID, repositoryID, statusID) { }

		public SearchObjectResponse(BinaryReader reader)
			: base(Message.msgSearchObjectResponse, reader) { }
	}
}

/*
 * Reply carrying the root ID in ObjectIDResponse.ID, with the repository and status IDs both set
 * to ObjectID.Null.
 */
using System.IO;

namespace VELNENEX.Core.Storage.Message
{
	public class GetRootResponse : ObjectIDResponse
	{
		public GetRootResponse(ObjectID root)
			:
			base(Message.msgGetRootResponse,
				 root,
				 ObjectID.Null,
				 ObjectID.Null)
		{
		}

		public GetRootResponse(BinaryReader reader)
			:
			base(Message.msgGetRootResponse,
				 reader)
		{
		}

	}
}

/*
 * Asks for a whole object by ID. On the server, ProcessMessage looks the object up and answers
 * with a GetObjectResponse tagged with the object's own repository ID, or with ResponseNotFound
 * when the lookup returns null.
 */
using System;
using System.IO;

namespace VELNENEX.Core.Storage.Message
{
	public class GetObjectRequest : ObjectIDRequest
	{
		public GetObjectRequest(ObjectID id, ObjectID clientID, uint sequence)
			: base(Message.msgGetObjectRequest, id, ObjectID.Null, clientID, sequence) { }

		public GetObjectRequest(BinaryReader reader)
			: base(Message.msgGetObjectRequest, reader) { }


		public override void ProcessMessage(IConnectionManager<Connection> transportManager, IRepository repository, IServerClient<Connection> client)
		{
			Object obj = repository.tryGet<Object>(ID);

			if (obj != null)
			{
				if (obj != null)
				{
					client.Write(new GetObjectResponse(obj, obj._Repository._RepositoryID).ToArray());
					// Recording the ID in both interest sets marks the object as held by this
					// connection, and PreloadRequest skips IDs already in the header set.
					client.Connection._HasInterestOnHeader.Add(ID);
					client.Connection._HasInterestOnObject.Add(ID);
				}
				else
					client.Write(new ResponseNoAccess().ToArray());
			}
			else
				client.Write(new ResponseNotFound().ToArray());
		}

	}
}

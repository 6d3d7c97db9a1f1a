/*
 * Requests an object's header from the receiving repository. A found object yields a
 * GetHeaderResponse and its ID is added to the connection's header-interest list; a missing one
 * yields ResponseNotFound.
 */
using Type=VELNENEX.Core.Types.Type;

using System;
using System.IO;

namespace VELNENEX.Core.Storage.Message
{
	public class GetHeaderRequest : ObjectIDRequest
	{
		public GetHeaderRequest(ObjectID id, ObjectID clientID, uint sequence) : base(23, id, ObjectID.Null, clientID, sequence) { }

		public GetHeaderRequest(BinaryReader reader) : base(23, reader) { }


		public override void ProcessMessage(IConnectionManager<Connection> transportManager, IRepository repository, IServerClient<Connection> client)
		{
			Core.Object targetObject = repository.tryGet<Core.Object>(ID);
			if (targetObject != null)
			{
				if (targetObject != null)
				{
					// The repository ID in the response is taken from the object itself rather
					// than from the request.
					GetHeaderResponse response = new GetHeaderResponse(targetObject, targetObject._Repository._RepositoryID);
					client.Write(response.ToArray());
					// Add to Interesting Objectslist, to receive a out of band-msg as soon as the object changes
					client.Connection._HasInterestOnHeader.Add(ID);
				}
				else
					client.Write(new ResponseNoAccess().ToArray());
			}
			else
				client.Write(new ResponseNotFound().ToArray());
		}

	}
}

/*
 * Requests an object's body. On success it sends a GetBodyResponse and records the ID in the
 * connection's body-interest list; otherwise it sends ResponseNotFound.
 */
using ObjectAccess=VELNENEX.Core.ObjectAccess;
using Type=VELNENEX.Core.Types.Type;
using Lang = System.Linq;
using System;
using System.IO;

namespace VELNENEX.Core.Storage.Message
{
	public class GetBodyRequest : ObjectIDRequest
	{
		/// <summary>
		/// No repository ID is sent, so the object is looked up in whichever repository receives
		/// the request.
		/// </summary>
		public GetBodyRequest(ObjectID id, ObjectID clientID, uint sequence) : base(25, id, ObjectID.Null, clientID, sequence) { }

		public GetBodyRequest(BinaryReader reader) : base(25, reader) { }


		public override void ProcessMessage(IConnectionManager<Connection> transportManager, IRepository repository, IServerClient<Connection> client)
		{
			Core.Object targetObject = repository.tryGet<Core.Object>(ID);
			if (targetObject != null)
			{
				if (targetObject != null)
				{
					client.Write(new GetBodyResponse(targetObject, targetObject._Repository._RepositoryID).ToArray());
					// Add to Interesting Objectslist, to receive a out of band-msg as soon as the object changes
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

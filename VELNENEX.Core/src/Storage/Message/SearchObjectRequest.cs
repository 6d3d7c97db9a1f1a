/*
 * Runs a search on the server. The inherited ID carries the search context object's ID,
 * RepositoryID names the repository to search, and MaxCount follows as an Int32. ProcessMessage
 * answers with one SearchObjectResponse holding the result object ID.
 */
using System;
using System.IO;

namespace VELNENEX.Core.Storage.Message
{
	public class SearchObjectRequest : ObjectIDRequest
	{
		public Int32 MaxCount;

		public SearchObjectRequest(ObjectID repositoryID, ObjectID searchObjectContextID, Int32 maxCount, ObjectID clientID, uint sequence)
			: base(Message.msgSearchObjectRequest, searchObjectContextID, repositoryID, clientID, sequence)
		{
			MaxCount = maxCount;
		}

		public SearchObjectRequest(BinaryReader reader)
			: base(Message.msgSearchObjectRequest, reader)
		{
			MaxCount = reader.ReadInt32();
		}

		public override void Output(BinaryWriter writer)
		{
			base.Output(writer);

			writer.Write(MaxCount);
		}

		public override void ProcessMessage(IConnectionManager<Connection> transportManager, IRepository repository, IServerClient<Connection> client)
		{
			IRepository effectiveRepo;
			// The target is either the receiving repository itself or one of its base repository's
			// child repositories. An unknown ID gets a response with a Null object ID and status
			// RepositoryNotFound.
			if (RepositoryID == repository._RepositoryID)
				effectiveRepo = repository;
			else if (!repository.BaseRepository._ChildRepositories.TryGetValue(RepositoryID, out effectiveRepo))
			{
				Console.WriteLine("ERROR: ({0}.ProcessMessage) Repository: {1} not found !", this.GetType().Name, RepositoryID);
				client.Write(new SearchObjectResponse(ObjectID.Null, RepositoryID, Status.ID.RepositoryNotFound).ToArray());
				return;
			}


			ObjectID resultObjectID = effectiveRepo.SearchObject(ID, MaxCount);
			// A Null status marks success.
			ObjectID status = ObjectID.Null;

			client.Write(new SearchObjectResponse(resultObjectID, effectiveRepo._RepositoryID, status).ToArray());
		}
	}
}

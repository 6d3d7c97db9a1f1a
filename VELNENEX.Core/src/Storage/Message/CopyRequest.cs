/*
 * Asks the server to copy an object into a repository and answers with a CopyResponse. After the
 * base ID fields come a new ACL ID, a full-copy flag and an excluded catalog ID. Output writes
 * them and the reader constructor reads them back in the same order, 16 bytes per ID. Processing
 * picks the target repository, calls its Copy and returns the new ID.
 */
using Status=VELNENEX.Core.Status;
using Types=VELNENEX.Core.Types;
using Lang = System.Linq;
using System;
using System.IO;

namespace VELNENEX.Core.Storage.Message
{
	public class CopyRequest : ObjectIDRequest
	{
		#region  Member for copy object

		private ObjectID m_NewACLID;
		private Boolean m_FullCopy;
		private ObjectID m_ExcludeID;



		#endregion

		public CopyRequest(ObjectID objectID, ObjectID repositoryID, ObjectID newACL, Boolean fullCopy, ObjectID excludeCatalogID, ObjectID clientID, UInt32 sequence) : base(7, objectID, repositoryID, clientID, sequence)
		{
			this.NewACLID = newACL;
			this.FullCopy = fullCopy;
			this.ExcludeID = excludeCatalogID;
		}

		public CopyRequest(BinaryReader reader) : base(7, reader)
		{
			NewACLID = new ObjectID(reader.ReadBytes(16));
			FullCopy = reader.ReadBoolean();
			ExcludeID = new ObjectID(reader.ReadBytes(16));
		}

		#region Properties

		public ObjectID NewACLID
		{
			get { return m_NewACLID; }
			set { m_NewACLID = value; }
		}

		public Boolean FullCopy
		{
			get { return m_FullCopy; }
			set { m_FullCopy = value; }
		}

		public ObjectID ExcludeID
		{
			get { return m_ExcludeID; }
			set { m_ExcludeID = value; }
		}
		#endregion

		public override void Output(BinaryWriter writer)
		{
			base.Output(writer);

			writer.Write(NewACLID.ToByteArray(), 0, 16);
			writer.Write(FullCopy);
			writer.Write(ExcludeID.ToByteArray(), 0, 16);
		}

		public override void ProcessMessage(IConnectionManager<Connection> transportManager, IRepository repository, IServerClient<Connection> client)
		{

			IRepository destationRepository;
			// The target is the receiving repository when the IDs match, otherwise a child found
			// through the base repository. An unknown ID is answered with null object and status
			// IDs.
			if (this.RepositoryID == repository._RepositoryID)
				destationRepository = repository;
			else if (!repository.BaseRepository._ChildRepositories.TryGetValue(RepositoryID, out destationRepository))
			{
				Console.WriteLine("ERROR: ({0}.ProcessMessage) Repository: {1} not found !", this.GetType().Name, this.RepositoryID);
				client.Write(new CopyResponse(ObjectID.Null, this.RepositoryID, ObjectID.Null).ToArray());
				return;
			}

			// Whatever ID Copy returns is sent back as is, with a null status on this path.
			ObjectID newID = destationRepository.Copy(this.ID, this.NewACLID, this.FullCopy, this.ExcludeID);

			ObjectID status = ObjectID.Null;

			CopyResponse response = new CopyResponse(newID, destationRepository._RepositoryID, status);
			client.Write(response.ToArray());

		}
	}
}

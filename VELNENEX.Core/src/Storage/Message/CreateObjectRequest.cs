/*
 * Asks the server to create an object of a given class, optionally under a caller-chosen ID and
 * frozen, and replies with a CreateObjectResponse. The class ID travels as the base request ID,
 * followed by the 16-byte new object ID and the frozen flag. Processing resolves the target
 * repository and creates the object. It then sets the object's ACL from the connected user's
 * default ACL and reports either the new ID or a status.
 */
using ObjectAccess = VELNENEX.Core.ObjectAccess;
using Status=VELNENEX.Core.Status;
using RepositoryType=VELNENEX.Core.Repository;
using Types=VELNENEX.Core.Types;
using Lang = System.Linq;
using System;
using System.IO;
using log4net;
using System.Reflection;

namespace VELNENEX.Core.Storage.Message
{
	public class CreateObjectRequest : ObjectIDRequest
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#region Member for create object

		private ObjectID m_NewObjectID;
		public bool Frozen { get; private set; }

		#endregion

		public CreateObjectRequest(ObjectID classID, ObjectID newObjectID, bool frozen, ObjectID repositoryID, ObjectID clientID, UInt32 sequence) : base(5, classID, repositoryID, clientID, sequence)
		{
			this.NewObjectID = newObjectID;
			Frozen=frozen;
		}
		public CreateObjectRequest(ObjectID classID, bool frozen, ObjectID repositoryID, ObjectID clientID, UInt32 sequence) : this(classID, ObjectID.Null, frozen, repositoryID, clientID, sequence) { }

		public CreateObjectRequest(BinaryReader reader) : base(5, reader)
		{
			NewObjectID = new ObjectID(reader.ReadBytes(16));
			Frozen = reader.ReadBoolean();
		}

		#region Properties

		public ObjectID NewObjectID
		{
			get { return m_NewObjectID; }
			set { m_NewObjectID = value; }
		}

		#endregion

		public override void Output(BinaryWriter writer)
		{
			base.Output(writer);
			writer.Write(NewObjectID.ToByteArray(), 0, 16);
			writer.Write(Frozen);
		}

		public override void ProcessMessage(IConnectionManager<Connection> transportManager, IRepository repository, IServerClient<Connection> client)
		{

			IRepository destationRepository;
			if (this.RepositoryID == repository._RepositoryID)
				destationRepository = repository;
			else if (!repository.BaseRepository._ChildRepositories.TryGetValue(RepositoryID, out destationRepository))
			{
				Console.WriteLine("ERROR: ({0}.ProcessMessage) Repository: {1} not found !", this.GetType().Name, this.RepositoryID);
			}

			// destationRepository is null here only when the child lookup failed, because
			// TryGetValue sets its out value to the default on a miss.
			if (destationRepository != null)
			{
				if (NewObjectID.IsValid())
				{
					// Existence of the requested ID is checked in the receiving repository, not
					// the target. A hit is answered with ObjectAlreadyExists and a null object ID
					// instead of creating anything.
					Core.Object obj = repository.tryGet<Core.Object>(NewObjectID);
					if (obj == null)
					{
						obj = destationRepository.create<Core.Object>(this.ID, this.NewObjectID, Frozen);
						ApplyDefaultAcl(obj, destationRepository, client);
						client.Write(new CreateObjectResponse(obj.ObjectID, obj._Repository._RepositoryID, ObjectID.Null).ToArray());
					}
					else
						client.Write(new CreateObjectResponse(ObjectID.Null, RepositoryID, Status.ID.ObjectAlreadyExists).ToArray());
				}
				else
				{
					Core.Object obj = destationRepository.create<Core.Object>(this.ID, Frozen);
					ApplyDefaultAcl(obj, destationRepository, client);
					client.Write(new CreateObjectResponse(obj.ObjectID, obj._Repository._RepositoryID, ObjectID.Null).ToArray());
				}
			}
			else
				client.Write(new CreateObjectResponse(ObjectID.Null, RepositoryID, Status.ID.RepositoryNotFound).ToArray());
		}


		/// <summary>
		/// Sets the new object's ACL to the default ACL of the user tied to this connection. If
		/// that user is not found in the repository, only an error is logged and the object keeps
		/// the ACL it was created with.
		/// </summary>
		private void ApplyDefaultAcl(Core.Object newObject, IRepository repository, IServerClient<Connection> client)
		{
			ObjectID id = client.Connection.User;
			Core.User user = ((IObjectAccess)repository).TryGet<Core.User>(id);
			if (user == null)
			{
				Log.Error("Cannot apply default ACL: User not found");
				return;
			}
			newObject.ACL = user._DefaultACLID;

		}
	}
}

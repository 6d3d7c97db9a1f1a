#define MainRepo

using log4net;
using VELNENEX.Core.Storage.Message;
using VELNENEX.Core.Types;
using static VELNENEX.Core.Types.Blob;
using System;
using System.Collections.Generic;
using System.Threading;

namespace VELNENEX.Core.Storage
{
	using Options2 = VELNENEX.Core.Options;
#if MainRepo
#endif

	/// <summary>
	/// implement the message sending and receiving methods to be used directly
	/// by the ObjectAccess.
	/// </summary>
	/// <NOTE>
	/// Subscription mechanism provides temporary ownership to accessed items.
	/// Hence they are not swappable until they are changebale by their owner.
	/// Once a log-off event occurs for unsubscribe all temporarily owned objects
	/// should be flushed.
	/// </NOTE>
	/// 
	/// <summary> handle out-of-band call from server </summary>
	public delegate void OutOfBandEventHandler(IClientAdapter sender);

	/// <summary> define a standard client adapter functionality </summary>
	public interface IClientAdapter
	{
		Dictionary<ObjectID, IRepository> _Repositories { get; }
		IRepository _Repository { get; set; }

		ObjectID ConnectionID { get; }

		/// <summary> get logged in user </summary>
		ObjectID UserID { get; set; }

		ObjectID MainRepositoryID { get; }
		ObjectID TempRepositoryID { get; }

		/// <summary>
		/// Connect the client adapter to server channel
		/// </summary>
		/// <param name="location">server access string (IP, port)</param>
		/// <returns>Success status</returns>
		bool Connect(string location, CancellationToken token);

		bool IsConnected();

		/// <summary>
		/// Disconnect the client adapter from the server channel
		/// </summary>
		void Disconnect();

		ObjectID Login(string username, string password, CancellationToken token);

		IEnumerable<ObjectID> KnownObjects { get; }

		IObjectProperty getObject(ObjectID objectID);
		IObjectProperty GetHeader(ObjectID objectID);
		IObjectProperty GetBody(ObjectID objectID);

		GroupMemberData GetGroupData(ObjectID groupID);
		BlobData GetBlob(BlobID blobID);
		bool WriteBlob(ObjectID repositoryID, BlobData blob);
		bool DisposeBlob(ObjectID repositoryID, BlobData blob);

		void Preload(ObjectID objectID, Guid containerFieldID, bool getGroup, bool headerOnly);

		CreateObjectResponse TryCreateObject(ObjectID repositoryID, ObjectID classID, ObjectID newObjectID, bool frozen = false);
		CreateObjectResponse TryCreateObject(ObjectID repositoryID, ObjectID classID, bool frozen = false);

		ObjectID createObject(IRepository repository, ObjectID classID, ObjectID newObjectID, bool frozen = false);
		ObjectID createObject(IRepository repository, ObjectID classID, bool frozen = false);

		ObjectID searchObject(IRepository repository, ObjectID searchObjectContextID, int maxCount);

		ObjectID Copy(IRepository repository, ObjectID objectID, ObjectID newACL, bool fullCopy, ObjectID excludeCatalogID);

		ObjectID getRoot();

		void Save();
		void Compact(bool separateUnused);
		void Purge(int beforedays);
		void ShowFileInfo(ObjectID objectID);

		/// <summary>
		/// event for out of band messages from the server
		/// </summary>
		event OutOfBandEventHandler OutOfBand;

		/// <summary> incoming server message </summary>
		VELNENEX.Core.Storage.Message.Message OutOfBandDequeue();

		/// <summary>
		/// event for lost connection
		/// </summary>
		event OutOfBandEventHandler ConnectionLost;

		/// <summary> serialize an object modification towards the server </summary>
		void ApplyModification(IRepository repository, VELNENEX.Core.Modification.Modification modification);

		/// <summary>
		/// re-acquire from server all objects that we have modified but were not sent.
		/// </summary>
		void Synchronize();

		Statistics Statistics { get; }
	}
}

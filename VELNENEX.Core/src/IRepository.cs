using VELNENEX.Core.Storage;
using VELNENEX.Core.Storage.Message;
using VELNENEX.Core.Types;
using static VELNENEX.Core.Types.Blob;
using System;
using System.Collections.Generic;
using System.Threading;
using Type = VELNENEX.Core.Types.Type;

namespace VELNENEX.Core
{
	/// <summary> repository hosting the object tree and its access functions </summary>
	public interface IRepository : IPropertyBase, IModificationAgent, IPropertyFactory, IPropertyDirector, IObjectAccess
	{
		/// <summary>
		/// Repository is itself a property root, a factory and an object access point at once.
		/// </summary>
		string Name { get; set; }
		ObjectID _RepositoryID { get; set; }
		Application _Application { get; set; }
		/// <summary>
		/// Child repositories keyed by their repository ID; ParentRepository points back up.
		/// </summary>
		Dictionary<ObjectID, IRepository> _ChildRepositories { get; }
		IRepository ParentRepository { get; }
		IClientAdapter Adapter { get; }

		/// <summary>
		/// Applies queued modifications; _Synchronize re-fetches unsent changes through the
		/// adapter.
		/// </summary>
		void _ApplyModifications();
		void _Synchronize();

		IModificationAgent ModificationAgent { get; set; }
		IRepository BaseRepository { get; }
		/// <summary>
		/// MainRepository, LocalTempRepository and TempRepository are the distinct stores an object
		/// can live in.
		/// </summary>
		IRepository MainRepository { get; }
		IRepository LocalTempRepository { get; }
		IRepository TempRepository { get; }
		IGroupManager GroupManager { get; }

		ObjectID Root { get; set; }
		/// <summary>
		/// Root holds the ID of the root dictionary and _Root the loaded dictionary itself.
		/// </summary>
		Dictionary _Root { get; }

		IEnumerable<IObjectProperty> LocalObjects { get; }
		IEnumerable<IObjectProperty> ModifiedObjects { get; }

		bool EnableCaching { get; set; }
		/// <summary>
		/// Object cache; EnableCaching toggles it.
		/// </summary>
		ILaxCache<ObjectID, IObjectProperty> ObjectCache { get; }
		int LocalCount { get; }

		event Action<Object, bool> _ObjectModifiedChanged;
		void _OnObjectModifiedChanged(Object obj, bool modified);

		/// <summary>
		/// Release lets a cached object be held weakly, and Hold pins it strongly again.
		/// </summary>
		void Release(ObjectID id);
		void Hold(ObjectID id);

		ObjectID Login(string username, string password, CancellationToken token);

		/// <summary>
		/// Lowercase get variants coexist with PascalCase ones; try variants are the lookups that
		/// may fail without throwing.
		/// </summary>
		IObjectProperty getLocalObject(ObjectID objectID);
		IObjectProperty getObject(ObjectID objectID);
		IObjectProperty tryGetObject(ObjectID objectID);
		IObjectProperty TryGetObject(ObjectID objectID);
		T tryGet<T>(ObjectID objectID) where T : Object;
		T get<T>(ObjectID objectID) where T : Object;

		IObjectProperty GetLocalHeader(ObjectID objectID);
		IObjectProperty GetHeader(ObjectID objectID);
		IObjectProperty TryGetHeader(ObjectID objectID);
		IObjectProperty GetBody(ObjectID objectID);
		T GetHeader<T>(ObjectID objectID) where T : Object;
		T TryGetHeader<T>(ObjectID objectID) where T : Object;

		/// <summary>
		/// When set, blob contents are not loaded with objects.
		/// </summary>
		bool SkipBlobData { get; set; }
		BlobData GetBlob(BlobID blobID);
		void WriteBlob(BlobData blob);
		void DisposeBlob(BlobData blob);

		void Preload(ObjectID objectID, Guid containerFieldID, bool getGroup, bool headerOnly);
		void Preload(ObjectID objectID);

		void RegisterChildObject(IRepository childRepository, ObjectID id, IObjectProperty obj);
		void AddObject(ObjectID objectID, IObjectProperty obj);

		/// <summary>
		/// Low-level local creation; the flags default to mObjectPresent only.
		/// </summary>
		IObjectProperty CreateLocal(ObjectID classID, ObjectID newObjectID, bool newObject, ComplexValue._CreateReason reason, bool initModified, Object._ObjectFlags flags = Object._ObjectFlags.mObjectPresent);
		IObjectProperty createLocal(ObjectID classID, ObjectID newObjectID, bool frozen = false);

		/// <summary>
		/// Try variants return a response instead of the created object.
		/// </summary>
		CreateObjectResponse TryCreateObject(ObjectID classID, ObjectID newObjectID, bool frozen = false);
		CreateObjectResponse TryCreateObject(ObjectID classID, bool frozen = false);

		IObjectProperty createObject(ObjectID classID, ObjectID newObjectID, bool frozen = false);
		IObjectProperty createObject(ObjectID classID, bool frozen = false);

		T create<T>(ObjectID classID, ObjectID newObjectID, bool frozen = false) where T : Object;
		T create<T>(ObjectID classID, bool frozen = false) where T : Object;

		ObjectID SearchLocal(ObjectID searchObjectContextID, int maxCount);
		ObjectID SearchObject(ObjectID searchObjectContextID, int maxCount);

		/// <summary>
		/// Full copy with a new ACL, optionally excluding one catalog; the single-argument overload
		/// copies with defaults.
		/// </summary>
		ObjectID Copy(ObjectID objectID, ObjectID newACL, bool fullCopy, ObjectID excludeCatalogID);
		ObjectID Copy(ObjectID objectID);
		T Copy<T>(ObjectID objectID) where T : Object;

		void Save();
		void Compact(bool separateUnused);
		/// <summary>
		/// Removes data older than the given number of days.
		/// </summary>
		void Purge(int beforedays);
		void ShowFileInfo(ObjectID objectID);

		/// <summary>
		/// Standard primitive types used when an expression literal needs a concrete repository
		/// type.
		/// </summary>
		Type StandardInt32Type { get; set; }
		Type StandardInt64Type { get; set; }
		Type StandardBoolType { get; set; }
		Type StandardFloatType { get; set; }
		Type StandardDoubleType { get; set; }
		Type StandardStringType { get; set; }
		ComplexType StandardObjectType { get; set; }
	}
}

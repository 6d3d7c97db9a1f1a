using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using log4net;
using VELNENEX.Core.Modification;
using VELNENEX.Core.Storage;
using VELNENEX.Core.Storage.Message;
using VELNENEX.Core.Types;
using static VELNENEX.Core.Types.Blob;
using Type = VELNENEX.Core.Types.Type;

namespace VELNENEX.Core
{
    /// <summary>
    /// Base of all object stores. A repository holds the object properties of the objects that
    /// live in it (in a lax cache when caching is on), creates new ones through the
    /// ObjectProperty class given to the constructor, reads missing ones through its storage
    /// adapter and otherwise asks the top repository (BaseRepository), so every repository can
    /// reach all objects of the conglomerate it belongs to. It is also the root property of its
    /// objects and the director that decides which property classes their fields get.
    /// </summary>
    public abstract class Repository : IRepository
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly System.Type m_PropertyClass;
        private readonly Dictionary<ObjectID, IObjectProperty> m_Objects = new Dictionary<ObjectID, IObjectProperty>();
        private readonly LaxCache<ObjectID, IObjectProperty> m_ObjectCache;
        private readonly Dictionary<ObjectID, IRepository> m_ChildRepositories = new Dictionary<ObjectID, IRepository>();
        private bool m_EnableCaching = true;
        private ObjectID m_RepositoryID;
        private ObjectID m_Root = ObjectID.Null;
        private IRepository m_ParentRepository;
        private IRepository m_MainRepository;
        private IClientAdapter m_Adapter;
        private Application m_Application;
        private IGroupManager m_GroupManager;
        private Type m_StandardInt32Type, m_StandardInt64Type, m_StandardBoolType, m_StandardFloatType, m_StandardDoubleType, m_StandardStringType;
        private ComplexType m_StandardObjectType;

        /// <param name="propertyClass">open generic ObjectProperty class (e.g. ActiveObjectProperty&lt;&gt;) of the objects created here</param>
        protected Repository(string name, IRepository parentRepository, IClientAdapter adapter, System.Type propertyClass)
        {
            Name = name;
            m_PropertyClass = propertyClass;
            m_RepositoryID = ObjectID.New();
            m_ObjectCache = new LaxCache<ObjectID, IObjectProperty>(name);
            ParentRepository = parentRepository;
            m_Adapter = adapter;
            if (adapter != null)
            {
                // the first repository on an adapter is the one it reads into (a proxy's temp store shares it)
                if (adapter._Repository == null)
                    adapter._Repository = this;
                adapter._Repositories[m_RepositoryID] = this;
            }
        }

        public override string ToString()
        {
            return Name;
        }

        #region Identity and structure

        public string Name { get; set; }

        /// <summary> changing the ID re-files the repository with its parent and adapter </summary>
        public ObjectID _RepositoryID
        {
            get { return m_RepositoryID; }
            set
            {
                if (m_RepositoryID == value)
                    return;
                if (m_ParentRepository != null)
                {
                    m_ParentRepository._ChildRepositories.Remove(m_RepositoryID);
                    m_ParentRepository._ChildRepositories[value] = this;
                }
                if (m_Adapter != null && m_Adapter._Repositories.Remove(m_RepositoryID))
                {
                    m_Adapter._Repositories[value] = this;
                }
                m_RepositoryID = value;
            }
        }

        /// <summary> the top repository's application, unless one was set here </summary>
        public Application _Application
        {
            get
            {
                if (m_Application == null && m_ParentRepository != null)
                    return m_ParentRepository._Application;
                return m_Application;
            }
            set { m_Application = value; }
        }

        public Dictionary<ObjectID, IRepository> _ChildRepositories
        {
            get { return m_ChildRepositories; }
        }

        public IRepository ParentRepository
        {
            get { return m_ParentRepository; }
            protected set
            {
                if (m_ParentRepository != null)
                    m_ParentRepository._ChildRepositories.Remove(m_RepositoryID);
                m_ParentRepository = value;
                if (value != null)
                    value._ChildRepositories[m_RepositoryID] = this;
            }
        }

        /// <summary> a conglomerate without an adapter of its own uses the adapter of its main repository </summary>
        public virtual IClientAdapter Adapter
        {
            get
            {
                if (m_Adapter == null && this is RepositoryConglomerate)
                {
                    IRepository main = MainRepository;
                    if (main != null && main != this)
                        return main.Adapter;
                }
                return m_Adapter;
            }
            protected set { m_Adapter = value; }
        }

        public IModificationAgent ModificationAgent { get; set; }

        /// <summary> top of the repository tree; objects are looked up across the whole tree from here </summary>
        public IRepository BaseRepository
        {
            get { return m_ParentRepository != null ? m_ParentRepository.BaseRepository : this; }
        }

        public virtual IRepository MainRepository
        {
            get
            {
                if (m_MainRepository != null)
                    return m_MainRepository;
                return m_ParentRepository != null ? m_ParentRepository.MainRepository : this;
            }
            protected set { m_MainRepository = value; }
        }

        public virtual IRepository LocalTempRepository
        {
            get { return m_ParentRepository != null ? m_ParentRepository.LocalTempRepository : this; }
        }

        public virtual IRepository TempRepository
        {
            get { return m_ParentRepository != null ? m_ParentRepository.TempRepository : LocalTempRepository; }
        }

        public IGroupManager GroupManager
        {
            get
            {
                if (m_GroupManager == null)
                    m_GroupManager = new GroupManager(this);
                return m_GroupManager;
            }
        }

        /// <summary>
        /// Root dictionary of the database: set explicitly, else read from the storage adapter;
        /// repositories other than the main one use the main repository's root.
        /// </summary>
        public virtual ObjectID Root
        {
            get
            {
                if (m_Root.IsValid())
                    return m_Root;
                if (m_Adapter != null && MainRepository == this)
                {
                    ObjectID root = m_Adapter.getRoot();
                    if (root.IsValid())
                        m_Root = root;
                    return root;
                }
                IRepository main = MainRepository;
                if (main != null && main != this)
                    return main.Root;
                return m_Root;
            }
            set { m_Root = value; }
        }

        public Dictionary _Root
        {
            get { return tryGet<Dictionary>(Root); }
        }

        #endregion

        #region Local object store

        public bool EnableCaching
        {
            get { return m_EnableCaching; }
            set
            {
                if (m_EnableCaching == value)
                    return;
                m_EnableCaching = value;
                if (value)
                {
                    foreach (var pair in m_Objects)
                        m_ObjectCache.Add(pair.Key, pair.Value);
                    m_Objects.Clear();
                }
                else
                {
                    foreach (ObjectID key in m_ObjectCache.Keys.ToList())
                    {
                        IObjectProperty obj = m_ObjectCache.GetValue(key);
                        if (obj != null)
                            m_Objects[key] = obj;
                        m_ObjectCache.Remove(key);
                    }
                }
            }
        }

        public ILaxCache<ObjectID, IObjectProperty> ObjectCache
        {
            get { return m_ObjectCache; }
        }

        public IEnumerable<IObjectProperty> LocalObjects
        {
            get
            {
                if (!m_EnableCaching)
                    return m_Objects.Values.ToList();
                return m_ObjectCache.Values.Where(o => o != null).ToList();
            }
        }

        public IEnumerable<IObjectProperty> ModifiedObjects
        {
            get { return LocalObjects.Where(o => o.Modified || o.ForceModified); }
        }

        public int LocalCount
        {
            get { return m_EnableCaching ? m_ObjectCache.Count : m_Objects.Count; }
        }

        private IObjectProperty LocalLookup(ObjectID objectID)
        {
            IObjectProperty result;
            if (m_EnableCaching)
            {
                result = m_ObjectCache.GetValue(objectID);
            }
            else
            {
                m_Objects.TryGetValue(objectID, out result);
            }
            return result;
        }

        public virtual void AddObject(ObjectID objectID, IObjectProperty obj)
        {
            if (m_EnableCaching)
                m_ObjectCache.Add(objectID, obj);
            else
                m_Objects[objectID] = obj;
            if (m_ParentRepository != null)
                m_ParentRepository.RegisterChildObject(this, objectID, obj);
        }

        /// <summary> a repository below this one announces an object it holds; plain repositories keep no index </summary>
        public virtual void RegisterChildObject(IRepository childRepository, ObjectID id, IObjectProperty obj)
        {
            if (m_ParentRepository != null)
                m_ParentRepository.RegisterChildObject(childRepository, id, obj);
        }

        public event Action<Object, bool> _ObjectModifiedChanged;

        /// <summary> modified objects are marked dirty in the cache so they are never released before they are saved </summary>
        public void _OnObjectModifiedChanged(Object obj, bool modified)
        {
            if (obj != null && m_EnableCaching)
                m_ObjectCache.MarkDirty(obj.ObjectID, modified);
            _ObjectModifiedChanged?.Invoke(obj, modified);
        }

        public void Release(ObjectID id)
        {
            m_ObjectCache.Release(id);
        }

        public void Hold(ObjectID id)
        {
            m_ObjectCache.Hold(id);
        }

        #endregion

        #region Object access

        public virtual ObjectID Login(string username, string password, CancellationToken token)
        {
            return m_Adapter != null ? m_Adapter.Login(username, password, token) : ObjectID.Null;
        }

        public virtual IObjectProperty getLocalObject(ObjectID objectID)
        {
            if (!objectID.IsValid())
                return null;
            return LocalLookup(objectID);
        }

        /// <summary>
        /// Own store first, then the top of the repository tree (which knows the objects of all its
        /// repositories), then the storage adapter(s) - also for objects the lax cache has let go.
        /// </summary>
        public virtual IObjectProperty tryGetObject(ObjectID objectID)
        {
            if (!objectID.IsValid())
                return null;
            IObjectProperty result = LocalLookup(objectID);
            if (result != null)
                return result;
            IRepository baseRepository = BaseRepository;
            if (baseRepository != this)
            {
                result = baseRepository.tryGetObject(objectID);
                if (result == null && m_Adapter != null)
                    result = ReadThroughAdapter(m_Adapter, objectID);
                return result;
            }
            result = getLocalObject(objectID);
            if (result == null)
            {
                if (this is RepositoryConglomerate)
                {
                    foreach (IRepository child in m_ChildRepositories.Values.ToList())
                    {
                        IClientAdapter adapter = child.Adapter;
                        if (adapter != null && (result = ReadThroughAdapter(adapter, objectID)) != null)
                            break;
                    }
                }
                else if (m_Adapter != null)
                {
                    result = ReadThroughAdapter(m_Adapter, objectID);
                }
            }
            return result;
        }

        private IObjectProperty ReadThroughAdapter(IClientAdapter adapter, ObjectID objectID)
        {
            try
            {
                return adapter.getObject(objectID);
            }
            catch (Exception e)
            {
                Log.Error(string.Format("({0}) reading object {1}: {2}", Name, objectID, e.Message));
                return null;
            }
        }

        public virtual IObjectProperty getObject(ObjectID objectID)
        {
            return tryGetObject(objectID);
        }

        public IObjectProperty TryGetObject(ObjectID objectID)
        {
            return tryGetObject(objectID);
        }

        public T tryGet<T>(ObjectID objectID) where T : Object
        {
            IObjectProperty prop = tryGetObject(objectID);
            return prop != null ? prop.ObjectValue as T : null;
        }

        public T get<T>(ObjectID objectID) where T : Object
        {
            IObjectProperty prop = getObject(objectID);
            return prop != null ? prop.ObjectValue as T : null;
        }

        public T getLocal<T>(ObjectID objectID) where T : Object
        {
            IObjectProperty prop = getLocalObject(objectID);
            return prop != null ? prop.ObjectValue as T : null;
        }

        public T TryGet<T>(ObjectID objectId) where T : Object
        {
            return tryGet<T>(objectId);
        }

        public virtual IObjectProperty GetLocalHeader(ObjectID objectID)
        {
            return getLocalObject(objectID);
        }

        public virtual IObjectProperty TryGetHeader(ObjectID objectID)
        {
            if (!objectID.IsValid())
                return null;
            IObjectProperty result = LocalLookup(objectID);
            if (result != null)
                return result;
            IRepository baseRepository = BaseRepository;
            if (baseRepository != this)
                return baseRepository.TryGetHeader(objectID);
            result = GetLocalHeader(objectID);
            if (result == null && m_Adapter != null && !(this is RepositoryConglomerate))
                result = m_Adapter.GetHeader(objectID);
            return result;
        }

        public virtual IObjectProperty GetHeader(ObjectID objectID)
        {
            IObjectProperty result = TryGetHeader(objectID);
            if (result == null)
                Log.Error(string.Format("({0}) header of object {1} not found", Name, objectID));
            return result;
        }

        /// <summary> the object with its body; a body not yet present is read through the adapter </summary>
        public virtual IObjectProperty GetBody(ObjectID objectID)
        {
            IObjectProperty result = tryGetObject(objectID);
            if (result != null && !result.BodyPresent && !result.BodyLoading && m_Adapter != null)
            {
                IObjectProperty body = m_Adapter.GetBody(objectID);
                if (body != null)
                    result = body;
            }
            return result;
        }

        public T GetHeader<T>(ObjectID objectID) where T : Object
        {
            IObjectProperty prop = GetHeader(objectID);
            return prop != null ? prop.ObjectValue as T : null;
        }

        public T TryGetHeader<T>(ObjectID objectID) where T : Object
        {
            IObjectProperty prop = TryGetHeader(objectID);
            return prop != null ? prop.ObjectValue as T : null;
        }

        /// <summary> object held in this repository </summary>
        public virtual bool Contains(ObjectID objectID)
        {
            return objectID.IsValid() && LocalLookup(objectID) != null;
        }

        /// <summary> object held here or obtainable through the repository tree </summary>
        public virtual bool Exists(ObjectID objectID)
        {
            return Contains(objectID) || tryGetObject(objectID) != null;
        }

        public virtual void Preload(ObjectID objectID, Guid containerFieldID, bool getGroup, bool headerOnly)
        {
            if (m_Adapter != null)
                m_Adapter.Preload(objectID, containerFieldID, getGroup, headerOnly);
        }

        public virtual void Preload(ObjectID objectID)
        {
            Preload(objectID, Dictionary._fieldID_Objects, false, true);
        }

        #endregion

        #region Blobs

        public bool SkipBlobData { get; set; }

        /// <summary> from the blob cache, else read through the adapter and cached </summary>
        public BlobData GetBlob(BlobID blobID)
        {
            if (BlobCache.Cache.Exists(blobID))
                return BlobCache.Cache[blobID];
            BlobData result = default(BlobData);
            if (!SkipBlobData)
            {
                IClientAdapter adapter = m_Adapter ?? (MainRepository != this ? MainRepository.Adapter : null);
                if (adapter != null)
                {
                    result = adapter.GetBlob(blobID);
                    if (result.ID.IsValid())
                    {
                        BlobCache.Cache.Add(blobID, result, result.Data != null ? result.Data.LongLength : 0);
                        BlobCache.Cache.MarkDirty(blobID, false);
                    }
                }
            }
            return result;
        }

        /// <summary> puts the blob into the blob cache (dirty until saved) and hands it to the adapter </summary>
        public void WriteBlob(BlobData blob)
        {
            if (!blob.ID.IsValid())
                return;
            BlobCache.Cache.Add(blob.ID, blob, blob.Data != null ? blob.Data.LongLength : 0);
            BlobCache.Cache.MarkDirty(blob.ID, true);
            if (m_Adapter != null)
                m_Adapter.WriteBlob(m_RepositoryID, blob);
        }

        public void DisposeBlob(BlobData blob)
        {
            if (m_Adapter != null && blob.ID.IsValid())
                m_Adapter.DisposeBlob(m_RepositoryID, blob);
        }

        #endregion

        #region Object creation

        /// <summary>
        /// Creates the object property of class classID here: the property class given to the
        /// constructor, closed over the CLR class of the object class. Null when the class is not
        /// known.
        /// </summary>
        public virtual IObjectProperty CreateLocal(ObjectID classID, ObjectID newObjectID, bool newObject, ComplexValue._CreateReason reason, bool initModified, Object._ObjectFlags flags = Object._ObjectFlags.mObjectPresent)
        {
            ComplexType classType = tryGet<ComplexType>(classID);
            if (classType == null)
            {
                Log.Error(string.Format("({0}.CreateLocal) class {1} not found", Name, classID));
                return null;
            }
            System.Type underlying = classType._UnderlyingType;
            if (underlying == null || !typeof(Object).IsAssignableFrom(underlying))
            {
                Log.Error(string.Format("({0}.CreateLocal) class {1} has no object class", Name, classType.Name));
                return null;
            }
            System.Type propertyClass = m_PropertyClass.MakeGenericType(underlying);
            try
            {
                return (IObjectProperty)Activator.CreateInstance(propertyClass, this, newObjectID, classID, classType, newObject, reason, initModified, flags);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException ?? e;
            }
        }

        public IObjectProperty createLocal(ObjectID classID, ObjectID newObjectID, bool frozen = false)
        {
            Object._ObjectFlags flags = Object._ObjectFlags.mObjectPresent;
            if (frozen)
                flags |= Object._ObjectFlags.mFrozen;
            return CreateLocal(classID, newObjectID, true, ComplexValue._CreateReason.New, true, flags);
        }

        public virtual CreateObjectResponse TryCreateObject(ObjectID classID, ObjectID newObjectID, bool frozen = false)
        {
            if (BaseRepository.Contains(newObjectID))
                return new CreateObjectResponse(newObjectID, m_RepositoryID, VELNENEX.Core.Status.ID.ObjectAlreadyExists);
            if (tryGet<ComplexType>(classID) == null)
                return new CreateObjectResponse(ObjectID.Null, m_RepositoryID, VELNENEX.Core.Status.ID.ClassNotFound);
            IObjectProperty obj = createObject(classID, newObjectID, frozen);
            if (obj == null)
                return new CreateObjectResponse(ObjectID.Null, m_RepositoryID, VELNENEX.Core.Status.ID.ClassNotFound);
            return new CreateObjectResponse(obj.ObjectValue.ObjectID, m_RepositoryID, VELNENEX.Core.Status.ID.Success);
        }

        public CreateObjectResponse TryCreateObject(ObjectID classID, bool frozen = false)
        {
            return TryCreateObject(classID, ObjectID.New(), frozen);
        }

        public virtual IObjectProperty createObject(ObjectID classID, ObjectID newObjectID, bool frozen = false)
        {
            return createLocal(classID, newObjectID, frozen);
        }

        public virtual IObjectProperty createObject(ObjectID classID, bool frozen = false)
        {
            return createObject(classID, ObjectID.New(), frozen);
        }

        public T create<T>(ObjectID classID, ObjectID newObjectID, bool frozen = false) where T : Object
        {
            IObjectProperty prop = createObject(classID, newObjectID, frozen);
            return prop != null ? prop.ObjectValue as T : null;
        }

        public T create<T>(ObjectID classID, bool frozen = false) where T : Object
        {
            IObjectProperty prop = createObject(classID, frozen);
            return prop != null ? prop.ObjectValue as T : null;
        }

        /// <summary> class ID declared by the CLR class (its static _ClassID) </summary>
        private static ObjectID ClassIDOf(System.Type type)
        {
            FieldInfo field = type.GetField("_ClassID", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            if (field == null || field.FieldType != typeof(ObjectID))
                throw new ArgumentException(string.Format("{0} declares no _ClassID", type.FullName));
            return (ObjectID)field.GetValue(null);
        }

        public T Create<T>() where T : Object
        {
            return create<T>(ClassIDOf(typeof(T)));
        }

        public T Create<T>(ObjectID classId) where T : Object
        {
            return create<T>(classId);
        }

        public T Create<T>(ObjectID classId, ObjectID objectId) where T : Object
        {
            return create<T>(classId, objectId);
        }

        #endregion

        #region Search, copy, persistence

        public virtual ObjectID SearchLocal(ObjectID searchObjectContextID, int maxCount)
        {
            return new LocalSearchContext(this, searchObjectContextID, maxCount).SearchNext();
        }

        public virtual ObjectID SearchObject(ObjectID searchObjectContextID, int maxCount)
        {
            return SearchLocal(searchObjectContextID, maxCount);
        }

        public virtual ObjectID Copy(ObjectID objectID, ObjectID newACL, bool fullCopy, ObjectID excludeCatalogID)
        {
            return new LocalCopyContext(this, newACL, fullCopy, excludeCatalogID).Copy(objectID);
        }

        public ObjectID Copy(ObjectID objectID)
        {
            return Copy(objectID, ObjectID.Null, false, ObjectID.Null);
        }

        public T Copy<T>(ObjectID objectID) where T : Object
        {
            return tryGet<T>(Copy(objectID));
        }

        public virtual void Save()
        {
            if (m_Adapter != null)
                m_Adapter.Save();
        }

        public virtual void Compact(bool separateUnused)
        {
            if (m_Adapter != null)
                m_Adapter.Compact(separateUnused);
        }

        public virtual void Purge(int beforedays)
        {
            if (m_Adapter != null)
                m_Adapter.Purge(beforedays);
        }

        public virtual void ShowFileInfo(ObjectID objectID)
        {
            if (m_Adapter != null)
                m_Adapter.ShowFileInfo(objectID);
        }

        #endregion

        #region Modifications

        /// <summary> modifications the adapter received from elsewhere (server advises) are applied to their repositories </summary>
        public void _ApplyModifications()
        {
            if (m_Adapter == null)
                return;
            for (Message msg = m_Adapter.OutOfBandDequeue(); msg != null; msg = m_Adapter.OutOfBandDequeue())
            {
                ModificationAdvise advise = msg as ModificationAdvise;
                if (advise == null)
                    continue;
                IRepository target;
                if (!m_Adapter._Repositories.TryGetValue(advise.RepositoryID, out target))
                    target = this;
                target.ApplyModification(advise.Modification, advise.Modification.Detail);
            }
        }

        public virtual void _Synchronize()
        {
            if (m_Adapter != null)
            {
                m_Adapter.Synchronize();
                _ApplyModifications();
            }
        }

        public virtual bool ClientHasInterest(ObjectID objectID, Guid fieldID)
        {
            IModificationAgent agent = ModificationAgent;
            return agent != null && agent != this && agent.ClientHasInterest(objectID, fieldID);
        }

        public virtual void PushModification(IRepository repository, VELNENEX.Core.Modification.Modification modification)
        {
            IModificationAgent agent = ModificationAgent;
            if (agent != null && agent != this)
                agent.PushModification(repository, modification);
        }

        /// <summary> property-side push (from babbling properties): handed on as a push of this repository </summary>
        public virtual void PushModification(VELNENEX.Core.Modification.Modification modification)
        {
            PushModification(this, modification);
        }

        /// <summary> a modification of an object is applied to the object it names </summary>
        public virtual void ApplyModification(VELNENEX.Core.Modification.Modification modification, Detail detail)
        {
            ObjectDetail objectDetail = detail as ObjectDetail;
            if (objectDetail != null)
            {
                IComplexProperty o = getObject(objectDetail.ObjectID);
                if (o != null)
                    o.ApplyModification(modification, objectDetail.Link);
            }
        }

        #endregion

        #region IPropertyBase (the repository is the root of its objects' properties)

        public IRepository _Repository
        {
            get { return this; }
        }

        public Object _This
        {
            get { return null; }
        }

        public ComplexValue _ComplexScope
        {
            get { return null; }
        }

        public IObjectProperty _Object
        {
            get { return null; }
        }

        public Guid _GetTopField(Guid candidate)
        {
            return candidate;
        }

        public Guid _TopField
        {
            get { return Guid.Empty; }
        }

        public void PropertyModified(IPropertyBase sender, object oldValue)
        {
        }

        /// <summary> children of a repository are objects, indexed by ObjectID </summary>
        public Type _GetChildType(object childIndex)
        {
            if (childIndex is ObjectID)
            {
                Object obj = tryGet<Object>((ObjectID)childIndex);
                return obj != null ? obj._ComplexType : null;
            }
            return null;
        }

        public IPropertyBase _Parent
        {
            get { return null; }
        }

        public void OnChildValueChanged(object oldValue, IPropertyBase origin)
        {
        }

        public Type PropertyType
        {
            get { return null; }
        }

        public bool IsEmpty
        {
            get { return LocalCount == 0; }
        }

        public bool ClientHasInterest()
        {
            return false;
        }

        public bool ClientHasInterest(Guid fieldID)
        {
            return false;
        }

        #endregion

        #region IPropertyFactory (the value type is the factory) and IPropertyDirector

        public IPropertyBase _DelegateCreateProperty(Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex)
        {
            return valueType._DelegateCreateProperty(valueType, parent, parentIndexType, parentIndex);
        }

        public IPropertyBase _DelegateCreateProperty(IDependenceTarget target, Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex)
        {
            return valueType._DelegateCreateProperty(target, valueType, parent, parentIndexType, parentIndex);
        }

        public void _DelegateCreateProperty<T>(Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex, ref T prop) where T : class, IPropertyBase
        {
            valueType._DelegateCreateProperty<T>(valueType, parent, parentIndexType, parentIndex, ref prop);
        }

        public IPropertyBase _CreateSourceProperty(Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex, object initExpression, Delegate expression)
        {
            return valueType._CreateSourceProperty(valueType, parent, parentIndexType, parentIndex, initExpression, expression);
        }

        public IPropertyBase _CreateBabblingProperty(Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex, object initExpression, Delegate expression)
        {
            return valueType._CreateBabblingProperty(valueType, parent, parentIndexType, parentIndex, initExpression, expression);
        }

        public IPropertyBase _CreateProxyProperty(Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex)
        {
            return valueType._CreateProxyProperty(valueType, parent, parentIndexType, parentIndex);
        }

        /// <summary> plain repositories give their objects source properties </summary>
        public virtual IPropertyBase _DirectPropertyCreation(IPropertyFactory factory, Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex)
        {
            return factory._CreateSourceProperty(valueType, parent, parentIndexType, parentIndex, null, null);
        }

        public virtual void _DirectPropertyCreation<T>(IPropertyFactory factory, bool isHeaderProperty, Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex, ref T prop) where T : class, IPropertyBase
        {
            prop = factory._CreateSourceProperty(valueType, parent, parentIndexType, parentIndex, null, null) as T;
        }

        #endregion

        #region Standard types used by expression literals

        public Type StandardInt32Type
        {
            get { return m_StandardInt32Type ?? (m_StandardInt32Type = tryGet<Type>(Standard.Int32TypeID)); }
            set { m_StandardInt32Type = value; }
        }

        public Type StandardInt64Type
        {
            get { return m_StandardInt64Type ?? (m_StandardInt64Type = tryGet<Type>(Standard.Int64TypeID)); }
            set { m_StandardInt64Type = value; }
        }

        public Type StandardBoolType
        {
            get { return m_StandardBoolType ?? (m_StandardBoolType = tryGet<Type>(Standard.BoolTypeID)); }
            set { m_StandardBoolType = value; }
        }

        public Type StandardFloatType
        {
            get { return m_StandardFloatType ?? (m_StandardFloatType = tryGet<Type>(Standard.FloatTypeID)); }
            set { m_StandardFloatType = value; }
        }

        public Type StandardDoubleType
        {
            get { return m_StandardDoubleType ?? (m_StandardDoubleType = tryGet<Type>(Standard.DoubleTypeID)); }
            set { m_StandardDoubleType = value; }
        }

        public Type StandardStringType
        {
            get { return m_StandardStringType ?? (m_StandardStringType = tryGet<Type>(Standard.StringTypeID)); }
            set { m_StandardStringType = value; }
        }

        public ComplexType StandardObjectType
        {
            get { return m_StandardObjectType ?? (m_StandardObjectType = tryGet<ComplexType>(Standard.ObjectClassID)); }
            set { m_StandardObjectType = value; }
        }

        #endregion
    }
}

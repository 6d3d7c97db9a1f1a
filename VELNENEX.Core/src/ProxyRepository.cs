using log4net;
using VELNENEX.Core.Modification;
using VELNENEX.Core.Storage;
using VELNENEX.Core.Storage.Message;
using VELNENEX.Core.Types;
using System;
using System.Reflection;
using System.Threading;


namespace VELNENEX.Core
{
    public class ProxyRepository : Repository
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IRepository m_TempRepository;
        private int m_LoadBody_Counter;
        private int m__DirectPropertyCreation;

        public ProxyRepository(string name, IRepository parentRepository, IClientAdapter adapter)
        : base(name, parentRepository, adapter, typeof(ProxyObjectProperty<>))
        {
            // nothing
        }

        public override ObjectID Login(string username, string password, CancellationToken token)
        {
            var id = ((IClientAdapter)Adapter).Login(username, password, token);
            if (id.IsValid())
            {
                // The store IDs come from the adapter only after the server accepts the login.
                _RepositoryID = Adapter.MainRepositoryID;
                // The temp store shares this adapter and has this store as its parent. It exists
                // only after a successful login, so TempRepository is null before that.
                m_TempRepository = new ProxyRepository($"PROXY({"?"})", this, Adapter);
                m_TempRepository._RepositoryID = Adapter.TempRepositoryID;
            }
            return id;
        }

        public override IRepository TempRepository => m_TempRepository;

        public override IObjectProperty getLocalObject(ObjectID objectID)
        {
            IObjectProperty obj;
            if (objectID.IsValid())
            {
                // The root alias is mapped to the real root ID before lookup, so the local cache
                // and the server always see the same ID.
                if (objectID == Standard.RootAliasID)
                {
                    objectID = Root;
                }

                obj = base.getLocalObject(objectID);

                // This is a cache miss, so the object is fetched from the server. Any fetch error
                // is logged and turned into null, which callers already handle as "not found".
                if (obj == null)
                {
                    try
                    {
                        obj = Adapter.getObject(objectID);
                    }
                    catch (Exception e)
                    {
                        Log.ErrorFormat(" reading Object ID: {0} : {1}\n{2}", objectID.ToString(), e.Message,
                            e.InnerException != null ? e.InnerException.Message : "");
                        return null;
                    }
                }
            }
            else
            {
                obj = null;
            }
            return obj;
        }


        public override CreateObjectResponse TryCreateObject(ObjectID classID, ObjectID newObjectID, bool frozen = false)
        {
            var result = Adapter.TryCreateObject(_RepositoryID, classID, newObjectID, frozen);
            return result;
        }

        public override IObjectProperty createObject(ObjectID classID, ObjectID newObjectID, bool frozen = false)
        {
            var objectID = Adapter.createObject(this, classID, newObjectID, frozen);
            return getLocalObject(objectID);
        }

        public override IObjectProperty createObject(ObjectID classID, bool frozen = false)
        {
            var objectID = Adapter.createObject(this, classID, frozen);
            var obj = getLocalObject(objectID);
            return obj;
        }

        public override ObjectID Copy(ObjectID objectID, ObjectID newACL, bool fullCopy, ObjectID excludeCatalogID)
        {
            ObjectID res;
            var objProperty = BaseRepository.tryGet<Object>(objectID);
            if (objProperty != null)
            {
                var remoteRepository = objProperty._Repository;
                // If both stores use the same adapter, the server copies on its own side.
                // Otherwise the copy is done object by object across the stores.
                if (remoteRepository.Adapter == Adapter)
                {
                    res = Adapter.Copy(this, objectID, newACL, fullCopy, excludeCatalogID);
                }
                else
                {
                    var copyContext = new RemoteCopyContext(remoteRepository, this, newACL);
                    res = copyContext.Copy(objectID);
                }
            }
            else
            {
                // An unknown source object gives ObjectID.Null rather than an exception.
                res = ObjectID.Null;
            }

            return res;
        }

        public override ObjectID SearchObject(ObjectID searchObjectContextID, int maxCount)
        {
            ObjectID res;
            var curObj = BaseRepository.tryGet<Object>(searchObjectContextID);
            if (curObj != null)
            {
                var curRepo = curObj._Repository;
                // Searches go through the adapter of the store that owns the search context, not
                // through this store.
                if (curRepo.Adapter == Adapter)
                {
                    res = Adapter.searchObject(curRepo, searchObjectContextID, maxCount);
                }
                else
                {
                    res = new RemoteSearchContext(curRepo, searchObjectContextID, maxCount).SearchNext();
                }
            }
            else
            {
                res = ObjectID.Null;
            }

            return res;
        }

        private void _LoadBody(IObjectProperty obj)
        {
            if (obj != null && !obj.BodyPresent && !obj.BodyLoading)
            {
                try
                {
                    // This counts nested body loads, since GetBody may come back here while it
                    // builds properties. It is undone in finally, so a failed load does not leave
                    // the count raised.
                    m_LoadBody_Counter++;
                    if (m_LoadBody_Counter > 20)
                    {
                        Log.DebugFormat("(m_LoadBody_Counter)");
                    }
                    obj = Adapter.GetBody(obj.ObjectValue.ObjectID);
                    return;
                }
                catch (Exception e)
                {
                    // A failed body load is logged and swallowed. The object stays without a body,
                    // and the caller sees no error.
                    Log.ErrorFormat("(ProxyRepository._LoadBody) Error reading Object ID: {0} : {1}\n{2}", obj.ObjectValue.ObjectID.ToString(), e.Message, (e.InnerException != null) ? e.InnerException.Message : "");
                    return;
                }
                finally
                {
                    m_LoadBody_Counter--;
                }

            }
            return;


        }

        public override IPropertyBase _DirectPropertyCreation(IPropertyFactory factory, VELNENEX.Core.Types.Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex)
        {
            throw new Exception("ProxyProperty._DirectPropertyCreation\n" + Environment.StackTrace);
        }

        public override void _DirectPropertyCreation<T>(IPropertyFactory factory, bool isHeaderProperty, VELNENEX.Core.Types.Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex, ref T prop)
        {
            m__DirectPropertyCreation++;

            // The counter counts nested calls that are in progress, so a value above 20 means deep
            // re-entry. The warning fires only for depths 21 to 23, so a runaway recursion logs
            // three lines instead of flooding the log.
            if (m__DirectPropertyCreation >= 21 && m__DirectPropertyCreation <= 23)
            {
                Log.WarnFormat("{0}:  (ProxyRepository.DirectPropertyCreation) Overflow", m__DirectPropertyCreation - 20);
            }

            var checkParent = parent as IObjectProperty;
            // Before a proxy property is created, the owning object must have the part it belongs
            // to. Header properties need only the header. Any other property needs the body, or
            // the whole object if even the header is absent.
            if (checkParent != null && checkParent.ObjectValue != null)
            {
                if (isHeaderProperty)
                {
                    // The Loading checks stop a fetch that is already in progress from fetching
                    // again when it creates its own properties.
                    if (!checkParent.HeaderPresent && !checkParent.HeaderLoading)
                    {
                        checkParent = Adapter.GetHeader(checkParent.ObjectValue.ObjectID);
                    }
                }
                else
                {
                    if (!checkParent.BodyLoading)
                    {
                        if (checkParent.HeaderPresent)
                        {
                            checkParent = Adapter.GetBody(checkParent.ObjectValue.ObjectID);
                        }
                        else
                        {
                            checkParent = Adapter.getObject(checkParent.ObjectValue.ObjectID);
                        }
                    }
                }
            }


            if (prop == null)
            {
                prop = factory._CreateProxyProperty(valueType, parent, parentIndexType, parentIndex) as T;
            }

            // This runs only on a normal return. An exception from the adapter skips it and leaves
            // the nesting count one too high.
            m__DirectPropertyCreation--;

        }

        /// <summary>
        /// Local changes are not applied here. They are sent to the server, which applies them and
        /// reports them back through ApplyModification.
        /// </summary>
        public override void PushModification(Modification.Modification modification)
        {
            Adapter.ApplyModification(this, modification);
        }

        /// <summary>
        /// Only details that refer to an object are applied. Any other detail, and any object that
        /// cannot be found, is ignored.
        /// </summary>
        public override void ApplyModification(Modification.Modification modification, Detail detail)
        {
            var objectDetail = detail as ObjectDetail;
            if (objectDetail != null)
            {
                var objectProperty = getObject(objectDetail.ObjectID);
                if (objectProperty != null)
                {
                    objectProperty.ApplyModification(modification, objectDetail.Link);
                }
            }
        }

    }
}

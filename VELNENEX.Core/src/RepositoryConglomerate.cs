/*
 * Combines several child repositories behind one Repository so callers can look objects up without
 * knowing which child owns them. KnownObjects maps each ObjectID to the first child registered for
 * it; RegisterChildRepository fills it in bulk and RegisterChildObject adds one entry at a time.
 * Lookups go through this map and, on a miss, ask each child's adapter in turn. Creation, search,
 * copy and Root are passed to MainRepository, which a subclass must assign before they are used.
 * Save, Compact, Purge and ShowFileInfo go to every child, and Preload requests are remembered so
 * each distinct request reaches an adapter at most once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using VELNENEX.Core.Storage;
using VELNENEX.Core.Modification;
using System.IO.Compression;
using System.Reflection;


namespace VELNENEX.Core
{
    public class RepositoryConglomerate: Repository
    {
        // a wrapper to encapsulate the objects/repository dictionaries and handle the storage.

        private IRepository m_MainRepository;
        /// <summary>
        /// Ownership map from object to child repository: the first repository registered for an ID
        /// keeps it, and later registrations of the same ID are ignored.
        /// </summary>
        private Dictionary<ObjectID, IRepository> m_KnownObjects = new Dictionary<ObjectID, IRepository>(131072);
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Preload requests already handled. A key is added before the object is looked up, so a
        /// request whose object is not found is not tried again with the same options.
        /// </summary>
        private HashSet<PreloadHashKey> m_Preloaded = new HashSet<PreloadHashKey>();

        public RepositoryConglomerate(string name) : base(name, null,null, null)
        {
            this.EnableCaching = false; // don't need caching on conglomerate level
        }

        public override IRepository MainRepository
        {
            // Null until a subclass assigns it; Root and the create, search and copy methods below
            // use it without a null check, so calling them earlier throws.
            get => m_MainRepository;
            protected set { m_MainRepository = value; }
        }
        
        Dictionary<ObjectID, IRepository> KnownObjects => m_KnownObjects;


        /// <summary>
        /// Identifies a preload request by object, container field and both flags, so preloading
        /// the same object with different options counts as a separate request.
        /// </summary>
        private class PreloadHashKey : IEquatable<PreloadHashKey>
        {
            public ObjectID ID;
            public Guid ContainerFieldID;
            public bool GetGroup;
            public bool HeaderOnly;
            public PreloadHashKey(ObjectID objectID, Guid containerFieldID, bool getGroup, bool headerOnly)
            {
                ID = objectID;
                ContainerFieldID = containerFieldID;
                GetGroup = getGroup;
                HeaderOnly = headerOnly;
            }
            public bool Equals(PreloadHashKey other)
            {
                if (other == null)
                {
                    return false;
                }

                return ID == other.ID && ContainerFieldID == other.ContainerFieldID  && GetGroup == other.GetGroup && HeaderOnly == other.HeaderOnly;
    

            }

            public override bool Equals(object obj)
            {
                return Equals(obj as PreloadHashKey);
            }

            /// <summary>
            /// Combines only ID and ContainerFieldID, each times its own multiplier, wrapping on
            /// overflow. Keys that differ only in GetGroup or HeaderOnly get the same hash code,
            /// and Equals tells them apart.
            /// </summary>
            public override int GetHashCode()
            {
                int hashCode = 0;
                unchecked
                {
                    hashCode += 1000000007 * ID.GetHashCode();
                    hashCode += 1000000009 * ContainerFieldID.GetHashCode();
                }
                return hashCode;
            }
        }

        public override void RegisterChildObject(IRepository childRepository, ObjectID id, IObjectProperty obj)
        {
            // First registration wins, so a later child holding the same ID does not take over
            // ownership; without this check Dictionary.Add would throw on the duplicate.
            if (!KnownObjects.ContainsKey(id))
            {
                KnownObjects.Add(id, childRepository);
            }

            
        }

        protected void RegisterChildRepository(IRepository childRepository)
        {


         // Copies only the objects the child holds right now; objects it gains later must be added
         // through RegisterChildObject or they are looked up through the adapters instead.
         foreach (IObjectProperty prop in childRepository.LocalObjects)
            {
                if (!KnownObjects.ContainsKey(prop.ObjectValue.ObjectID))
                {
                    KnownObjects.Add(prop.ObjectValue.ObjectID, childRepository);

                }
            }
        }


        public override IObjectProperty getLocalObject(ObjectID objectID)
        {
            // An invalid ID returns null before any map lookup or adapter call is made.
            if (!objectID.IsValid()) return null;

            if (KnownObjects.TryGetValue(objectID, out IRepository repo))
            {
                // this will always be true if the property is IPersistent. If an ObjectID is persistent, the repo will have been registered in createobject,LoadRecord and CommitProperty
                return repo.getLocalObject(objectID);
            }
            else
            {
                // if its not in local, try the remote tempbuffers and return null otherwise
                return GetRemoteObject(objectID);
                
            }
        }

        /// <summary>
        /// Asks each child's adapter in the enumeration order of _ChildRepositories and returns the
        /// first non-null result. It returns null when every adapter misses or no child has an
        /// adapter.
        /// </summary>
        private IObjectProperty GetRemoteObject(ObjectID objectID)
        {
            if (!objectID.IsValid()) return null;
 
            IObjectProperty result = null;

            foreach(var repo in this._ChildRepositories)
            {
                result = GetRemoteObject(repo.Value, objectID);
                if (result != null)
                {
                    break;
                }
                    
            }
 
            return result;
        }

        private IObjectProperty GetRemoteObject(IRepository repository, ObjectID objectID)
        {
            if (!objectID.IsValid()) return null;
 
            IObjectProperty result = null;

            if (repository != null && repository.Adapter != null)
            {
                try
                {
                    result = repository.Adapter.getObject(objectID);
                }
                catch (Exception Ex)
                {
                    int i = 0;
                    Exception E = Ex;
                    while (E != null)
                    {
                        Log.Error(String.Format("Error reading Object ID: {0} :{1}:{2}", objectID, i, E.Message));
                        E = E.InnerException;
                        i++;
                    }
                }
            }

            return result;
         }

        /// <summary>
        /// Uses the same routing as getLocalObject but fetches only the header: from the owning
        /// child if one is registered, otherwise through GetHeader on each child's adapter.
        /// </summary>
        public override IObjectProperty GetLocalHeader(ObjectID objectID)
        {
            if (!objectID.IsValid()) return null;

            if (KnownObjects.TryGetValue(objectID, out IRepository repo))
            {
                // this will always be true if the property is IPersistent. If an ObjectID is persistent, the repo will have been registered in createobject,LoadRecord and CommitProperty
                return repo.GetLocalHeader(objectID);
            }
            else
            {
                // if its not in local, try the remote tempbuffers and return null otherwise
                return GetRemoteHeader(objectID);
                
            }
        }

        private IObjectProperty GetRemoteHeader(ObjectID objectID)
        {
            if (!objectID.IsValid()) return null;
 
            IObjectProperty result = null;

            foreach(var repo in this._ChildRepositories)
            {
                result = GetRemoteHeader(repo.Value, objectID);
                if (result != null)
                {
                    break;
                }
                    
            }
 
            return result;
        }

        private IObjectProperty GetRemoteHeader(IRepository repository, ObjectID objectID)
        {
            if (!objectID.IsValid()) return null;
 
            IObjectProperty result = null;

            if (repository != null && repository.Adapter != null)
            {
                try
                {
                    result = repository.Adapter.GetHeader(objectID);
                }
                catch (Exception Ex)
                {
                    int i = 0;
                    Exception E = Ex;
                    while (E != null)
                    {
                        Log.Error(String.Format("Error reading header of Object ID: {0} :{1}:{2}", objectID, i, E.Message));
                        E = E.InnerException;
                        i++;
                    }
                }
            }

            return result;
        }

        public override ObjectID Root
        {
            get =>  MainRepository.Root;
            set { MainRepository.Root = value; }
        }

        public override bool Contains(ObjectID objectID)
        {
            bool result = false;

            // Unlike getLocalObject there is no remote fallback: an invalid or unregistered ID
            // gives false. The owning child gives the final answer, so a registered ID can still
            // give false.
            if (objectID.IsValid() && KnownObjects.TryGetValue(objectID, out IRepository repo))
            {
                result = repo.Contains(objectID);
            }
            return result;
        }

        public override bool Exists(ObjectID objectID)
        {
            // Answers from the ownership map alone, without asking the owning child.
            return KnownObjects.ContainsKey(objectID);
        }


        public override IObjectProperty CreateLocal(ObjectID classID, ObjectID newObjectID, bool newObject, ComplexValue._CreateReason reason, bool initModified, Object._ObjectFlags flags = Object._ObjectFlags.mObjectPresent)
        {

            // Logged at info level on each call, then delegated to MainRepository.
            Log.InfoFormat("RepositoryConglomerate.CreateLocal called.");
    
            return MainRepository.CreateLocal(classID, newObjectID, newObject,  reason, initModified, flags);

        }

        public override IObjectProperty createObject(ObjectID classID, ObjectID newObjectID, bool frozen = false)
        {

            return MainRepository.createObject(classID, newObjectID, frozen);

        }

        public override IObjectProperty createObject(ObjectID classID, bool frozen = false)
        {

            return MainRepository.createObject(classID, frozen);

        }
        
        public override ObjectID SearchLocal(ObjectID searchObjectContextID, int maxCount)
        {    
            return MainRepository.SearchLocal(searchObjectContextID, maxCount);
        }
        
        public override ObjectID Copy(ObjectID objectID, ObjectID newACL, bool fullCopy, ObjectID excludeCatalogID)
        {
            return MainRepository.Copy(objectID, newACL, fullCopy, excludeCatalogID);
        }
 

        public override void Preload(ObjectID objectID)
        {
            // Defaults to the objects container field, no group and header only.
            Preload(objectID, Dictionary._fieldID_Objects, false, true);
        }


        public override void Preload(ObjectID objectID, Guid containerFieldID, bool getGroup, bool headerOnly)
        {
            PreloadHashKey key = new PreloadHashKey(objectID, containerFieldID , getGroup, headerOnly);

           if (!this.m_Preloaded.Contains(key)) 
            {
                 m_Preloaded.Add(key);
            
                // TryGet may itself load the object. The preload is then done by the adapter of
                // the repository the object belongs to; nothing happens if the object is not found
                // or that repository has no adapter.
                Object prop = TryGet<Object>(objectID);

                if (prop != null)
                {
                    IRepository repo = prop._Repository;
                    if (repo.Adapter != null)
                    {
                        repo.Adapter.Preload(objectID, containerFieldID, getGroup, headerOnly);
                    }
                }
          }
        }


        public override void Save()
        {
            // Each child saves separately, in enumeration order; an exception from one child ends
            // the loop before the remaining children are saved. Compact, Purge and ShowFileInfo
            // below fan out the same way.
            foreach(var repo in this._ChildRepositories)
            {
                repo.Value.Save();
            }
        }

        public override void Compact(bool separateUnused)
        {
            foreach(var repo in this._ChildRepositories)
            {
                repo.Value.Compact(separateUnused);
            }
        }


        public override void Purge(int beforedays)
        {
            foreach(var repo in this._ChildRepositories)
            {
                repo.Value.Purge(beforedays);
            }
        }

        public override void ShowFileInfo(ObjectID objectID)
        {
            foreach(var repo in this._ChildRepositories)
            {
                repo.Value.ShowFileInfo(objectID);
            }
        }


    }
}

/*
 * Builds two ready-made repository setups, one for a server and one for a standalone process. Each
 * is a RepositoryConglomerate with three children registered in the same order: a
 * StandardRepository holding the framework objects, a temporary repository without an adapter, and
 * the MainRepository that receives the caller's adapter. Each constructor also sets a release rule
 * on the shared LaxCacheController singleton and registers the main repository's object cache with
 * it. Both classes resolve the root alias before lookup, fall back to MainRepository when the
 * conglomerate finds nothing, and create a BinaryFileAdapter the first time Adapter is read. They
 * differ in the kind of property they create and in how Login chooses the user.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using VELNENEX.Core.Storage;
using System.Threading;
using System.Diagnostics;
using VELNENEX.Core.Types;
using String = System.String;
using VELNENEX.Core.Actions;

namespace VELNENEX.Core
{
    public class ServerRepository : RepositoryConglomerate
    {

        // serverside repository. Zero initial config

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private StandardRepository m_StandardRepository;
        /// <summary>
        /// Exposed as LocalTempRepository; it is built without an adapter, so lookups through the
        /// conglomerate's adapter search find nothing there.
        /// </summary>
        private IRepository m_LocalTempRepository;

        /// <summary>
        /// The order of registration decides ownership: because the first registration of an ID
        /// wins, an object held both by the StandardRepository and by a later child stays owned by
        /// the StandardRepository.
        /// </summary>
        public ServerRepository(string name, IClientAdapter adapter) :  base(name)
        {
            // construct the standardrepository first. This will create the core framework for the system
            m_StandardRepository = new StandardRepository(this);
            // make sure we register all the existing objects
            this.RegisterChildRepository(m_StandardRepository);

            // create a babbling repository that will not receive updates and act as a temporary holding area for client babblings
            m_LocalTempRepository = new BabblingRepository("TEMP(Client)", this, null);
            // register all the initial objects
            this.RegisterChildRepository(m_LocalTempRepository);


            // Serverside Repository uses a persistent (file based) adapter to perform persistence
            MainRepository = new BabblingRepository("SERVER(File)", this, adapter);
            // make sure we register all the existing objects
            this.RegisterChildRepository(MainRepository);

            // server repository objects are immediate! dont need to wait for commit(). Also the historys need to hook up to this list
            LaxCacheController<ObjectID, IObjectProperty>.Singleton.ReleaseSelector = (IObjectProperty obj) => { return (!obj.Modified && !(obj.ObjectValue is IPersistent)); };   
           

            // The selector assigned just above is one setting on the shared singleton, so a later
            // ServerRepository or StandaloneRepository constructor replaces it for every
            // registered cache. Under this rule an object is released only when it is unmodified
            // and not IPersistent.
            LaxCacheController<ObjectID, IObjectProperty>.Singleton.Register(MainRepository.ObjectCache);
        }


        public override IClientAdapter Adapter
        {
            get
            {
                IClientAdapter adapter = base.Adapter;
                // The conglomerate itself was built without an adapter, so the first read creates
                // a BinaryFileAdapter bound to the conglomerate and stores it, and later reads
                // return that same instance. The adapter given to the constructor belongs to
                // MainRepository, not to this property.
                if (adapter == null)
                {
                    adapter = new BinaryFileAdapter(this);
                    base.Adapter = adapter;
                }
                return adapter;
            }
        }

        public override IRepository LocalTempRepository => m_LocalTempRepository;

        public override IObjectProperty getLocalObject(ObjectID objectID)
        {
            if (objectID.IsValid())
            {
                // Standard.RootAliasID stands for whatever object Root currently names; swapping
                // it in first lets the ownership map and the adapters work with the real ID.
                if (objectID == Standard.RootAliasID)
                {
                    objectID = this.Root;
                }
                // first check the conglomorate
                IObjectProperty result = base.getLocalObject(objectID);

                // if we didn't find the object maybe its in the object cache?
                if (result == null)
                {
                    result = MainRepository.getLocalObject(objectID);
                }
                return result;
            }
            return null;
        }


        public override IObjectProperty getObject(ObjectID objectID)
        {
            // tryGetObject decides how far the search goes; getObject adds only an error log on a
            // miss and still returns null instead of throwing.
            IObjectProperty result = tryGetObject(objectID);
            if (result == null)
            {
                Log.Error(String.Format("ObjectID not found: {0}",objectID));
            }
            return result;
        }

        public override ObjectID Login(String username, String password, CancellationToken token)
        {
            IRepository mainrepo = MainRepository;
            if (mainrepo == null) return ObjectID.Null;
            // Each step returns ObjectID.Null at the first missing link: no main repository, no
            // root Dictionary, no "User" entry, or no matching user.
            Dictionary root_dictionary = ((IObjectAccess)mainrepo).TryGet<Dictionary>(mainrepo.Root);
            if (root_dictionary == null) return ObjectID.Null;
            Dictionary user_dictionary = root_dictionary._Search("User", false) as Dictionary;
            if (user_dictionary == null) return ObjectID.Null;
            // Looks up the entry named "Admin" in the User dictionary.
            User user = user_dictionary._Locate("Admin",false) as User;
            if (user == null) return ObjectID.Null;

            if (Adapter != null)
            {
                // The adapter's UserID is set only when a user was found, then the user's ID is
                // returned.
                Adapter.UserID = user.ObjectID;
            }
      
            return user.ObjectID;
        }


        /// <summary>
        /// Server-side properties are created as babbling properties, like those of
        /// BabblingRepository, while StandaloneRepository creates source properties.
        /// </summary>
        override public IPropertyBase _DirectPropertyCreation(IPropertyFactory factory, VELNENEX.Core.Types.Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex)
        {
            IPropertyBase babblingProp = factory._CreateBabblingProperty(valueType, parent, parentIndexType, parentIndex, null, null);
            return babblingProp;
        }

        override public void _DirectPropertyCreation<T>(IPropertyFactory factory, bool isHeaderProperty, VELNENEX.Core.Types.Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex, ref T prop)
        {
            prop = factory._CreateBabblingProperty(valueType, parent, parentIndexType, parentIndex, null, null) as T;
        }

        public override bool ClientHasInterest(ObjectID objectID, Guid fieldID)
        {
            // Both calls go to ModificationAgent when one is set; without one no client has
            // interest and pushed modifications go nowhere.
            return ModificationAgent != null ? ModificationAgent.ClientHasInterest(objectID, fieldID) : false;

        }

        public override void PushModification(IRepository repository, VELNENEX.Core.Modification.Modification modification)
        {
            ModificationAgent?.PushModification(repository, modification);
        }

        public override void ApplyModification(VELNENEX.Core.Modification.Modification modification, VELNENEX.Core.Modification.Detail detail)
        {
            base.ApplyModification(modification, detail);
        }



    }

    public class StandaloneRepository : RepositoryConglomerate
    {

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private StandardRepository m_StandardRepository;
        private IRepository m_LocalTempRepository;

        /// <summary>
        /// Builds the same three children in the same order as ServerRepository, but the temporary
        /// child is a plain ActiveRepository with caching turned off, and the conglomerate is named
        /// "Standalone".
        /// </summary>
        public StandaloneRepository(string name, IClientAdapter adapter) : base("Standalone")
        {
            // construct the standardrepository first. This will create the core framework for the system
            m_StandardRepository = new StandardRepository(this);
            // make sure we register all the existing objects
            this.RegisterChildRepository(m_StandardRepository);

            m_LocalTempRepository = new ActiveRepository("TEMP(Standalone)", this, null);
            m_LocalTempRepository.EnableCaching = false;
            // register all the initial objects
            this.RegisterChildRepository(m_LocalTempRepository);

            // Standalone Repository uses a persistent (file based) adapter to perform persistence
            MainRepository = new ActiveRepository("STANDALONE(File)", this, adapter);
            // make sure we register all the existing objects
            this.RegisterChildRepository(MainRepository);

            // Keeps Types, Dictionaries and AlarmTimers cached even when unmodified, and allows
            // any other unmodified object to be released. Like the server rule, it replaces any
            // selector an earlier constructor set on the shared singleton.
            LaxCacheController<ObjectID,IObjectProperty>.Singleton.ReleaseSelector = (IObjectProperty   obj) =>
            {
                return 
                (
                    !obj.Modified &&
                    !(obj.ObjectValue is VELNENEX.Core.Types.Type) &&
                    !(obj.ObjectValue is Dictionary) &&
                    !(obj.ObjectValue is AlarmTimer)
                ) ; 
            };


            LaxCacheController<ObjectID, IObjectProperty>.Singleton.Register(MainRepository.ObjectCache);
        }


        public override IClientAdapter Adapter
        {
            get
            {
                IClientAdapter adapter = base.Adapter;
                // Creates and stores a BinaryFileAdapter on first read, the same way as
                // ServerRepository.
                if (adapter == null)
                {
                    adapter = new BinaryFileAdapter(this);
                    base.Adapter = adapter;
                }
                return adapter;
            }
        }

        public override IRepository LocalTempRepository => m_LocalTempRepository;

        public override IObjectProperty getLocalObject(ObjectID objectID)
        {
            if (objectID.IsValid())
            {
                // Resolves the root alias to the current Root before searching, as in
                // ServerRepository.
                if (objectID == Standard.RootAliasID)
                {
                    objectID = this.Root;
                }
                // first check the conglomorate
                IObjectProperty result = base.getLocalObject(objectID);

                // if we didn't find the object maybe its in the object cache?
                if (result == null)
                {
                    result = MainRepository.getLocalObject(objectID);
                }
                return result;
            }
            return null;
        }


        public override IObjectProperty getObject(ObjectID objectID)
        {
            IObjectProperty result = tryGetObject(objectID);
            if (result == null)
            {
                // Unlike the server version, the log entry includes the current stack trace with
                // file and line details, which shows the calling code that asked for the missing
                // object.
                Log.Error(String.Format("Object not found: {0}\r\n{1}", objectID, new StackTrace(true)));
            }
            return result;
        }

        public override ObjectID Login(String username, String password, CancellationToken token)
        {
            IRepository mainrepo = MainRepository;
            if (mainrepo == null) return ObjectID.Null;
            Dictionary root_dictionary = ((IObjectAccess)mainrepo).TryGet<Dictionary>(mainrepo.Root);
            if (root_dictionary == null) return ObjectID.Null;
            Dictionary user_dictionary = root_dictionary._Search("User", false) as Dictionary;
            if (user_dictionary == null) return ObjectID.Null;
            ObjectID result = ObjectID.Null;
            // Looks up the given username. When it is not found, result stays ObjectID.Null and
            // that value is still written to the adapter's UserID, replacing any user set by an
            // earlier login.
            User user = user_dictionary._Locate(username, false) as User;
            if (user != null) result = user.ObjectID;

            if (Adapter != null)
            {
                Adapter.UserID = result;
            }
            return result;
        }


        /// <summary>
        /// Standalone properties are created as source properties, unlike the babbling properties
        /// created by ServerRepository.
        /// </summary>
        override public IPropertyBase _DirectPropertyCreation(IPropertyFactory factory, VELNENEX.Core.Types.Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex)
        {
            IPropertyBase sourceProp = factory._CreateSourceProperty(valueType, parent, parentIndexType, parentIndex, null, null);
            return sourceProp;
        }

        override public void _DirectPropertyCreation<T>(IPropertyFactory factory, bool isHeaderProperty, VELNENEX.Core.Types.Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex, ref T prop)
        {
            prop = factory._CreateSourceProperty(valueType, parent, parentIndexType, parentIndex, null, null) as T;
        }
    }
}

/*
 * Loads and hosts the running application object of an object repository. Static connect methods
 * pick a standalone file store, a local server file store or a TCP client from the options. A
 * login then resolves the user, and the user's "Applications" configuration yields either a stored
 * Application or a type from which a temporary one is created. The loaded instance is registered
 * as the repository's application and lazily resolves its user, search-list based options, views
 * and resources; it builds an internal folder when started. An empty file store is seeded by
 * _InitializeDatabase with a root user, default rights, an XML import and an admin user.
 */
using log4net;
using VELNENEX.Core.Resource;
using VELNENEX.Core.Storage;
using VELNENEX.Core.Types;
using Type = System.Type;
using String = System.String;
using Tools.General;
using Tools.General.Dependency;
using Tools.General.Reflection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace VELNENEX.Core
{
    #region Internal
    /// <summary>
    /// Definiert eine Applikations-Klasse
    /// </summary>
    public class ApplicationUsage : Attribute
    {
        #region Data-Elements
        /// <summary>
        /// Set only by the string constructor or the setter; UsesImplementation falls back to it
        /// when no Type was given.
        /// </summary>
        private ObjectID m_ApplicationTypeID;
        /// <summary>
        /// Set only by the Type constructor and read-only afterwards; when it is null,
        /// UsesImplementation resolves the type through ApplicationTypeID instead.
        /// </summary>
        private Type m_ApplicationType;
        #endregion Data-Elements

        #region Constructors/Destructors
        /// <summary>
        /// Binds the attribute directly to a compiled application type; ApplicationTypeID stays
        /// unset.
        /// </summary>
        public ApplicationUsage(Type applicationType)
        {
            m_ApplicationType = applicationType;
        }

        /// <summary>
        /// Binds the attribute to an application type stored in the repository, identified by the
        /// parsed ID string; ApplicationType stays null.
        /// </summary>
        public ApplicationUsage(string applicationTypeID)
        {
            m_ApplicationTypeID = new ObjectID(applicationTypeID);
        }

        #endregion Constructors/Destructors

        public ObjectID ApplicationTypeID
        {
            get
            {
                return m_ApplicationTypeID;
            }
            set
            {
                m_ApplicationTypeID = value;
            }
        }

        public Type ApplicationType
        {
            get
            {
                return m_ApplicationType;
            }
        }

    }

    /// <summary>
    /// Definiert eine Applikations-Klasse
    /// </summary>
    public class FieldID : Attribute
    {
        #region Data-Elements
        /// <summary>
        /// Same shape as ApplicationUsage: exactly one of the two fields is set, depending on the
        /// constructor used.
        /// </summary>
        private ObjectID m_ApplicationTypeID;
        private Type m_ApplicationType;
        #endregion Data-Elements

        #region Constructors/Destructors
        /// <summary>
        /// Sets only the Type field; ApplicationTypeID stays unset unless it is assigned through
        /// the setter.
        /// </summary>
        public FieldID(Type applicationType)
        {
            m_ApplicationType = applicationType;
        }

        /// <summary>
        /// Parses the string into an ObjectID; ApplicationType remains null with this constructor.
        /// </summary>
        public FieldID(string applicationTypeID)
        {
            m_ApplicationTypeID = new ObjectID(applicationTypeID);
        }

        #endregion Constructors/Destructors

        public ObjectID ApplicationTypeID
        {
            get
            {
                return m_ApplicationTypeID;
            }
            set
            {
                m_ApplicationTypeID = value;
            }
        }

        public Type ApplicationType
        {
            get
            {
                return m_ApplicationType;
            }
        }

    }
    #endregion Internal

    /// <summary>
    /// Its Root and User values are repository-backed properties, while the remaining state lives
    /// only in this instance's memory.
    /// </summary>
    public class Application : Object, IGroupBarrier, Resource.IResourceProvider
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Interface
        #region Inner-Types
        /// <summary>
        /// Returns true to veto closing; _OnCancelClose passes its showmessage flag through.
        /// </summary>
        public delegate bool _ApplicationCancelCloseEventHandler(bool showmessage);
        #endregion Inner-Types

        #region Builders/Destructor
        public Application(IComplexProperty parent)
            : base(parent)
        {
        }

        /// <summary>
        /// After base initialization, an application with no configured root is pointed at the
        /// standard root alias, so Root is not null once this phase has run.
        /// </summary>
        public override void _InitPhase2()
        {
            base._InitPhase2();
            if (this.Root.IsNull())
            {
                // Written through the raw _Value of the property rather than through the Root
                // setter.
                this._prop_Root._Value = Standard.RootAliasID;
            }
        }
        #endregion Builders/Destructor

        #region Properties
        [Obsolete("Log files are now managed by log4net config files")]
        public String LogFileName { get; set; }
        public String AppName { get; set; }
        public Tools.General.SingleInstanceApp.CommandLineQueue CommandLineQueue { get; set; }

        /// <summary>
        /// Stays null until the Options-based _Load overload assigns it; the branch that creates an
        /// application from a stored type resets it to null.
        /// </summary>
        protected Options _commandlineOptions;
        public Options CommandlineOptions
        {
            get { return _commandlineOptions; }
            private set { _commandlineOptions = value; }
        }

        #region Extern wie zB TestRunner bietet nach dem Start des Windows-Anwendung an.

        /// <summary>
        /// The base version runs the delegate synchronously on the calling thread, serialized by
        /// m_InvokeLock, and returns null instead of an IAsyncResult; overrides decide where it
        /// runs. An exception thrown by the delegate comes out of DynamicInvoke wrapped in a
        /// TargetInvocationException.
        /// </summary>
        public virtual IAsyncResult BeginInvoke(Delegate method, params object[] args)
        {
            lock (m_InvokeLock)
            {
                Log.Debug($"BeginInvoke: {method.ToString()} on ThreadID: {Thread.CurrentThread.ManagedThreadId}");

                method.DynamicInvoke(args);
            }

            return null;
        }

        /// <summary>
        /// Shared by all BeginInvoke calls on this instance, so only one delegate at a time runs
        /// through the base version.
        /// </summary>
        private object m_InvokeLock = new object();
        #endregion Extern wie zB TestRunner bietet nach dem Start des Windows-Anwendung an.
        #endregion Properties

        #region Methods
        /// <summary>
        /// Sends the log write through BeginInvoke, so the thread it runs on depends on the
        /// BeginInvoke override; the base version writes it immediately.
        /// </summary>
        public void WriteLogInMainThread(Tools.General.Log4Net.LevelHelper.LogLevel level, string message) => BeginInvoke( new Action( () => Tools.General.Log4Net.LevelHelper.WriteLog(level, message)) );

        /// <summary>
        /// Overridden by server-type applications; _Load loads the cache configuration when this or
        /// _IsStandalone is true.
        /// </summary>
        public virtual bool _IsServerApplication
        {
            get
            {
                return false;
            }
        }

        public virtual bool _IsUserApplication
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Set only by _Load, from the standalone flag.
        /// </summary>
        public bool _IsStandalone { get; private set; }

        /// <summary>
        /// Resolved lazily from the User ID. The rights handler is attached once, when the user is
        /// first found; a failed lookup is retried on the next access.
        /// </summary>
        public User _User
        {
            get
            {
                if (this._m_User == null)
                {
                    this._m_User = this._Repository.TryGet<User>(this.User);
                    if (this._m_User != null)
                    {
                        // Forwards rights changes to the handlers registered through
                        // _AddAccessChanged.
                        this._m_User._Rights.Changed += _User_Rights_Changed;
                    }
                }
                return this._m_User;
            }
        }
        private User _m_User;

        private event AccessChangedEventHandler _UserRightsChanged;

        /// <summary>
        /// Raises the shared event with a null argument, so handlers cannot tell which rights
        /// changed.
        /// </summary>
        private void _User_Rights_Changed(Rights sender)
        {
            if (this._UserRightsChanged != null)
            {
                this._UserRightsChanged(null);
            }
        }

        /// <summary>
        /// Registers one handler both for the property's own access change and for any change of
        /// the user's rights. Undo it with _RemAccessChanged using the same pair, or the handler
        /// stays on both events.
        /// </summary>
        public void _AddAccessChanged(IObjectProperty objectProp, AccessChangedEventHandler handler)
        {
            objectProp._AccessChanged += handler;
            this._UserRightsChanged += handler;
        }

        public void _RemAccessChanged(IObjectProperty objectProp, AccessChangedEventHandler handler)
        {
            objectProp._AccessChanged -= handler;
            this._UserRightsChanged -= handler;
        }

        /// <summary>
        /// Lazy iterator over the current user's default search list. Each entry that resolves to a
        /// Tool contributes all of its matching options, in search-list order; entries that are not
        /// tools are skipped.
        /// </summary>
        public IEnumerable<Option> AllOptions(string toolName, string viewDictName, ObjectID typeID)
        {
            IContainerProperty<ObjectID> searchList = this._User._DefaultSearchList;

            // The index is advanced where the entry is read, so the loop header has no increment.
            for (int I = 0; searchList != null && I < searchList.Count; )
            {
                var tool = this._Repository.TryGet<Tool>(searchList[I++]);

                if (tool != null)
                {
                    foreach (var option in tool.AllOptions(toolName, viewDictName, typeID))
                    {
                        yield return option;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when toolID does not resolve to a Tool, otherwise whatever the tool's own
        /// lookup yields.
        /// </summary>
        public T FindOption<T>(ObjectID toolID, string toolName, string optionDictName, ObjectID typeID, string optionname) where T : Object
        {
            Tool tool       = this._Repository.TryGet<Tool>(toolID);
            if (tool != null)
            {
                return tool.FindOption<T>(toolName, optionDictName, typeID, optionname);
            }
            return null;
        }

        /// <summary>
        /// Asks each tool in search-list order and stops at the first non-null hit, so an earlier
        /// tool overrides later ones; a null or empty list yields null.
        /// </summary>
        public T FindOption<T>(IContainerProperty<ObjectID> searchList, string toolName, string optionDictName, ObjectID typeID, string optionname) where T : Object
        {
            T result = null;

            if (searchList != null)
            {
                // The object cast makes this a plain reference comparison with null, independent
                // of any operators defined on T.
                for (int I = 0; (object)result == null && I < searchList.Count; )
                {
                    result = this.FindOption<T>(searchList[I++], toolName, optionDictName, typeID, optionname);
                }
            }
            return result;
        }

        /// <summary>
        /// Uses the current user's default search list as the tool order.
        /// </summary>
        public T FindOption<T>(string toolName, string optionDictName, ObjectID typeID, string optionname) where T : Object
        {
            return FindOption<T>(this._User._DefaultSearchList, toolName, optionDictName, typeID, optionname);
        }

        #region FindView
        /// <summary>
        /// Single-tool lookup with a style; null when the ID does not resolve to a Tool.
        /// </summary>
        private T FindView<T>(ObjectID toolID, string toolName, string viewDictName, ObjectID styleID, ObjectID typeID) where T : Object
        {
            Tool tool = this._Repository.TryGet<Tool>(toolID);
            if (tool != null)
                return tool.FindView<T>(toolName, viewDictName, styleID, typeID);
            return null;
        }

        private T FindView<T>(ObjectID toolID, string toolName, string viewDictName, ObjectID typeID) where T : Object
        {
            Tool tool = this._Repository.TryGet<Tool>(toolID);
            if (tool != null)
                return tool.FindView<T>(toolName, viewDictName, typeID);
            return null;
        }

        /// <summary>
        /// Walks the type hierarchy: every tool is tried for typeID first, then for its base type,
        /// and so on. Example: for a type C whose BaseType is B, all tools are asked for a view of
        /// C, and only when none has one are they asked for B. The walk ends when a type is not
        /// found as ObjectType or its base ID is not valid.
        /// </summary>
        private T FindView<T>(IContainerProperty<ObjectID> searchList, string toolName, string viewDictName, ObjectID styleID, ObjectID typeID) where T : Object
        {
            T result = null;

            if (searchList != null)
            {
                ObjectID class_ID = typeID;

                //
                // Type durchsuchen
                //
                while (class_ID.IsValid())
                {
                    // result is null on every entry to this loop, because a hit returns right
                    // below it.
                    for (int I = 0; (object)result == null && I < searchList.Count; )
                    {
                        result = this.FindView<T>(searchList[I++], toolName, viewDictName, styleID, class_ID);
                    }

                    if (result != null)
                    {
                        return result;
                    }

                    //
                    // BaseClass setzen
                    //
                    var dbType = this._Repository.TryGet<ObjectType>(class_ID);

                    // A type missing from the repository ends the walk by setting class_ID to
                    // Null, which fails IsValid.
                    if (dbType != null)
                    {
                        class_ID = dbType.BaseType;
                    }
                    else
                    {
                        class_ID = ObjectID.Null;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Without a style there is no base-type walk: only typeID itself is tried, tool by tool,
        /// and the first hit wins.
        /// </summary>
        private T FindView<T>(IContainerProperty<ObjectID> searchList, string toolName, string viewDictName, ObjectID typeID) where T : Object
        {
            T result = null;

            if (searchList != null)
            {
                for (int I = 0; (object)result == null && I < searchList.Count;)
                {
                    result = this.FindView<T>(searchList[I++], toolName, viewDictName, typeID);
                }
            }

            return result;
        }

        /// <summary>
        /// Style-aware lookup that also falls back along base types, using the current user's
        /// search list.
        /// </summary>
        public T FindView<T>(string toolName, string viewDictName, ObjectID styleID, ObjectID typeID) where T : Object
        {
            return FindView<T>(this._User._DefaultSearchList, toolName, viewDictName, styleID, typeID);
        }

        /// <summary>
        /// Style-free lookup with no base-type fallback.
        /// </summary>
        public T FindView<T>(string toolName, string viewDictName, ObjectID typeID) where T : Object
        {
            return FindView<T>(this._User._DefaultSearchList, toolName, viewDictName, typeID);
        }

        /// <summary>
        /// Takes only the first element of the lazy AllViews sequence, so later tools and
        /// dictionaries are never resolved; null when there is none.
        /// </summary>
        public Object FirstView(string toolName, string viewDictName, ObjectID typeID)
        {
            Object result = null;

            var ro = this.AllViews(toolName, viewDictName, typeID).GetEnumerator();

            if (ro != null)
            {
                if (ro.MoveNext())
                {
                    result = ro.Current;
                }
            }

            return result;
        }

        /// <summary>
        /// Lazily yields every object listed in each tool's view dictionary for typeID, tool by
        /// tool in search-list order. IDs that do not resolve are skipped, and results from several
        /// tools are concatenated rather than stopping at the first.
        /// </summary>
        public IEnumerable<Object> AllViews(string toolName, string viewDictName, ObjectID typeID)
        {
            IContainerProperty<ObjectID> searchList = this._User._DefaultSearchList;

            for (int I = 0; searchList != null && I < searchList.Count; )
            {
                Tool tool = this._Repository.TryGet<Tool>(searchList[I++]);

                if (tool != null)
                {
                    // The view found here is expected to be a Dictionary whose Objects hold the
                    // IDs of the views themselves.
                    Dictionary viewDictionary = tool.FindView<Dictionary>(toolName, viewDictName, typeID);

                    if (viewDictionary != null)
                    {
                        foreach (ObjectID intID in viewDictionary.Objects)
                        {
                            Object intObject = this._Repository.TryGet<Object>(intID);

                            if (intObject != null)
                            {
                                var dbClassObject = this._Repository.TryGetObject(typeID);
                                var classPath     = dbClassObject != null ? dbClassObject.ObjectValue.FullPath() : "?" + typeID.ToString() + "?" ;

                                yield return intObject;
                            }
                        }
                    }
                }
            }
        }
        #endregion FindView

        #region Ressourcen
        /// <summary>
        /// Benutzt die repository ResourceCache
        /// </summary>
        public IManager ResourceManager
        {
            // Created on first access, with the repository and the user's default search list as
            // they are at that moment.
            get
            {
                if (this.m_ResourceManager == null)
                {
                    this.m_ResourceManager = new VELNENEX.Core.Resource.Manager(this._Repository, this._User._DefaultSearchList);
                }
                return this.m_ResourceManager;
            }
        }

        /// <summary>
        /// Delegates to ResourceManager, creating it if needed; the change handler is passed on
        /// together with the locator.
        /// </summary>
        public Descriptor<T> FindResource<T>(Locator locator, Descriptor<T>.ChangedEventHandler handler) where T : Object
        {
            return this.ResourceManager.FindResource<T>(locator, handler);
        }
        /// <summary>
        /// Ressourcen-Manager
        /// </summary>
        private IManager        m_ResourceManager;
        #endregion Ressourcen

        #region Configuration

        /// <summary>
        /// Found under the repository root at User/Admin and cached; a null result is searched
        /// again on the next access. _Load hands it to the cache controller for standalone and
        /// server applications.
        /// </summary>
        public Tool _CacheConfigurationRoot
        {
            get
            {
                if (this._m_CacheConfigurationRoot == null)
                {
                    this._m_CacheConfigurationRoot = this._Repository._Root._Find<Tool>("User","Admin");
                }
                return this._m_CacheConfigurationRoot;
            }
        }
        private Tool _m_CacheConfigurationRoot;
        #endregion Configuration

        #region Connect to Database
        /// <summary>
        /// Opens the database files in options.Basedir through a server repository. A HighestFileNo
        /// of zero means no database file exists; then a fatal message is logged and an empty
        /// database is initialized from the default ini file.
        /// </summary>
        private static IRepository _ConnectLocal(Options options)
        {
            // Pfad zur Datenbankdatei bestimmen
            BinaryFileAdapter storage = new BinaryFileAdapter();
            ServerRepository repository = new ServerRepository("SERVER", storage);

            // Datenbankdatei öffnen
            storage.Connect(options.Basedir, CancellationToken.None);

            // An existing database is used as it is, without initialization.
            if (storage.HighestFileNo != 0)
                return repository;

            Log.FatalFormat("!!! NO Database found !!! check database file in base directory >>{0}<< or configuration of server in StartupManager", options.Basedir);

            // Leere Datenbank initialisieren erzeugen
            if (storage.HighestFileNo == 0)
                _InitializeDatabase(repository.MainRepository);
            return repository;
        }

        /// <summary>
        /// Builds a client repository over TCP; the adapter takes its connection settings from
        /// options, so Connect receives no path.
        /// </summary>
        public static IRepository _ConnectRemote(Options options)
        {
            // Pfad zur Datenbankdatei bestimmen
            ClientTCPAdapter storage = new ClientTCPAdapter(options);
            ClientRepository repository = new ClientRepository("TCP/IP(Client)", storage);

            // Verbindung zum Server herstellen
            storage.Connect(null, CancellationToken.None);

            return repository;
        }

        /// <summary>
        /// Like _ConnectLocal but with a standalone repository. An empty store is initialized only
        /// when options.InitialXMLfile names an import file; otherwise the empty repository is
        /// returned after a fatal log entry.
        /// </summary>
        private static IRepository _ConnectStandalone(Options options)
        {
            // Pfad zur Datenbankdatei bestimmen
            BinaryFileAdapter storage = new BinaryFileAdapter();
            IRepository repository = new StandaloneRepository("FILE(Standalone)", storage);

            // Datenbankdatei öffnen
            storage.Connect(options.Basedir, CancellationToken.None);

            if (storage.HighestFileNo != 0)
                return repository;

            if (!string.IsNullOrEmpty(options.InitialXMLfile))
            {
                _InitializeDatabase(repository.MainRepository, options.InitialXMLfile);
            }
            else
            {
                Log.FatalFormat("!!! NO Database found in base directory >>{0}<<", options.Basedir);
            }

            return repository;
        }

        /// <summary>
        /// Standalone wins. Otherwise a non-empty Basedir selects local files unless PreferHost is
        /// set, and everything else goes remote. Example: Standalone false, Basedir "data" and
        /// PreferHost true give _ConnectRemote.
        /// </summary>
        public static IRepository _Connect(Options options)
        {
            IRepository result;

            if (options.Standalone == true)
            {
                Log.Info("_Connect: _ConnectStandalone");
                result = _ConnectStandalone(options);
            }
            else if (!string.IsNullOrEmpty(options.Basedir) && !options.PreferHost)
            {
                Log.Info("_Connect: _ConnectLocal");
                result = _ConnectLocal(options);
            }
            else
            {
                Log.Info("_Connect: _ConnectRemote");
                result = _ConnectRemote(options);
            }

            Log.Info($"_Connect: repository = {result}");

            return result;
        }
        #endregion Connect to Database

        #region Load
        #region Application-Load
        /// <summary>
        /// Return: NULL=Fehler
        /// </summary>
        public static Application _Load(IRepository repository, User user, Options commandlineoptions)
        {
            // The options are assigned only when the inner _Load returns an application.
            var application = _Load(repository, user, commandlineoptions.Application, commandlineoptions.Root, commandlineoptions.Standalone);
            // The stored-type branch of the inner _Load sets CommandlineOptions to null, so this
            // assignment has to come after that call.
            if (application != null)
                application.CommandlineOptions = commandlineoptions;
            return application;
        }

        /// <summary>
        /// Looks the application up by name in the user's "Applications" configuration. A stored
        /// type creates a fresh Application in the local temp repository, while a stored
        /// Application instance is reused as it is; either way the result becomes
        /// repository._Application. Returns null when the repository is null or the name is not
        /// found; a null user throws.
        /// </summary>
        public static Application _Load(IRepository repository, User user, string applicationName, string rootPath, bool standalone = false )
        {
            Application result = null;
            if (repository != null)
            {
                Dictionary repository_Root = repository.TryGet<Dictionary>(repository.Root);

                // rootPath is a dot-separated path; when it does not resolve to a Dictionary, the
                // repository root is used instead.
                Dictionary application_Root = repository_Root._Find(rootPath, '.', false) as Dictionary;

                if (user != null)
                {
                    // The configuration entry may be an ObjectType or an Application; any other
                    // result goes to the error branch.
                    Object o = user.FindConfiguration<Object>("Applications", applicationName);

                    var dbType = o as ObjectType;
                    var app = o as Application;

                    if (dbType != null)
                    {
                        //
                        // ClassInstance kommt aus der Datenbank und
                        // soll daher in der TempTable angelegt werden
                        // dass heißt Application ist auch nicht in der
                        // Datenbank vorhanden!
                        //

                        result = repository.LocalTempRepository.create<Application>(dbType.ObjectID, false);

                        //
                        // Id ist innerhalb der Repository nicht bekannt,
                        // daher als übergeordnetes Objekt sich selbst einsetzen.
                        //

                        result.Parent = result.ObjectID;

                        //
                        // !Muss nach dem Parent gesetzt werden.!
                        //

                        result.Name = dbType.Name;

                        // Stores the user ID, which the lazy _User property later resolves to this
                        // user.
                        result.User = user.ObjectID;
                        result._IsStandalone = standalone;
                        result.CommandlineOptions = null;

                        //
                        // Application in Repository eintragen
                        //
                        repository._Application = result;

                        // Only this branch sets Root; a reused stored application keeps its stored
                        // Root.
                        if (application_Root != null)
                        {
                            result.Root = application_Root.ObjectID;
                        }
                        else
                        {
                            result.Root = repository.Root;
                        }
                    }
                    else if (app != null)
                    {
                        // The stored instance is taken over unchanged apart from User and the
                        // standalone flag; Root and CommandlineOptions are not touched here.
                        result = app;
                        result.User = user.ObjectID;
                        result._IsStandalone = standalone;

                        //
                        // Application in Repository eintragen
                        //
                        repository._Application = result;
                    }
                    else
                    {
                        // After the message box, Exit asks the Forms message loops to end; result
                        // stays null and the method returns normally.
                        System.Windows.Forms.MessageBox.Show(String.Format("ERROR: Application(Class): {0} not found for User: {1}", applicationName, user.Name), "VELNENEX2 Message", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        System.Windows.Forms.Application.Exit();
                    }
                }
                else
                {
                    // Reached only when user is null; the exception propagates to the caller.
                    Log.ErrorFormat("Cannot load application. User '{0}' not found", user?.Name);

                    throw new Exception(String.Format("ERROR: User: {0} not found !", user?.Name));
                }
            }

            // Produkt- und Versions-Informationen der Datenbank lesen
            if (result != null)
            {
                // Read from Configuration/Info/DatabaseInfo below the root; nothing is logged when
                // it is missing.
                var info = result._DatabaseInfo;

                if (info != null)
                {

                    Log.InfoFormat("DATABASE: Name = {0}"              , result._Repository._Root.Name);
                    Log.InfoFormat("DATABASE: Created by/for {0} {1}"  , info.Product, info.ProductVersion);
                    Log.InfoFormat("DATABASE: Created on {0}"          , info.DatabaseCreationDate);
                    Log.InfoFormat("DATABASE: DB-ID = {0}"             , info.DatabaseID);
                    
                }
            }

            //
            // Standalone-Application lädt die Caching-Informationen und die 
            // entsprechenden Objects sofort nach dem Start der Application
            // zusätzlich werden die vorhandenen Dictionaries vorgeladen.
            // Client-Applications verlassen sich darauf, dass die Server-
            // Application bereits den Cache entweder vorbereitet hat oder
            // vorbereiten wird.
            //
            if (result != null)
            {
                // Client applications skip this and rely on the server having prepared the cache.
                if( result._IsStandalone || result._IsServerApplication ) // Standalone-Applikation + WebServer-Application sind immer im Server-Mode.
                    LaxCacheController<ObjectID,IObjectProperty>.Singleton.LoadCacheConfiguration(result._CacheConfigurationRoot);
            }

            return result;
        }

        /// <summary>
        /// Decides from the implementation type's first non-inherited ApplicationUsage attribute
        /// whether that type applies to this application. Without the attribute it applies
        /// everywhere. With it, the type is taken directly or resolved through the stored
        /// ObjectType's underlying type, and this application must be that type or derive from it;
        /// an unresolvable type yields false.
        /// </summary>
        public bool UsesImplementation( Type implementation)
        {
            // The false argument means only attributes declared on the implementation type itself
            // count, not those on its base classes.
            ApplicationUsage[] attribute_Array = (ApplicationUsage[])implementation.GetCustomAttributes( typeof(ApplicationUsage), false );
            ApplicationUsage attribute = attribute_Array.Length > 0 ? attribute_Array[ 0 ] as ApplicationUsage : null;

            if ( attribute != null )
            {
                Type applicationType = attribute.ApplicationType;

                //
                // Lokaler Typ oder Datenbank-abgelegter Typ
                //
                if (applicationType == null)
                {
                    // A missing stored type leaves applicationType null, which makes the check
                    // below false.
                    ObjectType appType = this._Repository.TryGet<ObjectType>(attribute.ApplicationTypeID);
                    if (appType != null)
                    {
                        applicationType = appType._UnderlyingType;
                    }
                }

                return applicationType != null && (this.GetType() == applicationType || this.GetType().IsSubclassOf(applicationType));
            }

            return true;
        }

        #endregion Application-Load

        #region Database-Load
        /// <summary>
        /// Return: NULL=Fehler
        /// </summary>
        public static Application _Load(Options options)
        {
            // Externe Verbindung herstellen
            IRepository repository = _Connect(options);

            Log.Debug("_Load: _Connect(Options) called.");

            // A failed connection is tolerated only for a standalone start with an import file.
            // Example: Standalone true with InitialXMLfile set goes on to the login; Standalone
            // false returns null.
            if (repository.Adapter.IsConnected() == false)
            {
                if (string.IsNullOrEmpty(options.InitialXMLfile) || options.Standalone == false )
                {
                    Log.Error("Connection failed");
                    return null;
                }
            }

            // Anmelden und aktuellen Benutzer feststellen
            ObjectID userID = repository.Login(options.User, options.Password, CancellationToken.None);

            // A failed login is detected below, by the user lookup returning null, not here.
            Log.Debug("_Load: repository.Login called. UserID: "+ userID.ToString());

            User user = repository.TryGet<User>(userID);

            // Application laden
            if (user != null)
            {
                // This overload does not store the options in CommandlineOptions.
                return _Load(repository, user, options.Application, options.Root, options.Standalone);
            }

            Log.Error("Login failed: Invalid Username or Password");
            return null;
        }

        /// <summary>
        /// Overridden with an empty body, so synchronizing the application object does nothing.
        /// </summary>
        public override void _Synchronize()
        {
        }

        #endregion Database-Load
        #endregion Load

        #region Start/Stop/Execution-Context

        /// <summary>
        /// Created by _CreateInternalFolder; setting it beforehand makes that method skip creation.
        /// </summary>
        public Dictionary _InternalFolder {
            get { return this.m_InternalFolder; }
            set { this.m_InternalFolder = value;}
        }
        private Dictionary m_InternalFolder = null;

        /// <summary>
        /// Builds, once, a temporary dictionary that holds a Memory-Info object, both given the
        /// root user's _ACL_RW_World_R. The folder lives only in the local temp repository.
        /// </summary>
        protected void _CreateInternalFolder()
        {
            // Internal-Folder anlegen
            if (_InternalFolder == null)
            {
                Log.InfoFormat("Application._CreateInternalFolder");

                _InternalFolder = this._Repository.LocalTempRepository.create<Dictionary>(Standard.DictionaryClassID, false);
                _InternalFolder.ACL = this._Repository.tryGet<User>(this._Repository.Root)._ACL_RW_World_R;
                _InternalFolder.Name = "Internal Folder";

                MemoryInfo mi = this._Repository.LocalTempRepository.create<MemoryInfo>(MemoryInfo._ClassID, false);
                mi.ACL = this._Repository.tryGet<User>(this._Repository.Root)._ACL_RW_World_R;
                mi.Name = "Memory-Info";
                mi._InitPhase2();

                // Appended with the object's own class as the entry type.
                this._InternalFolder.Objects.Append(mi.Class, mi.ObjectID);

            }
        }

        /// <summary>
        /// Startup des Programms.
        /// </summary>
        /// <param name="parentApplication">Bei Top-Level-Application ist parentApplication null.</param>
        public virtual void _Start(Options options, Application parentApplication)
        {
            // An override that skips this base call leaves _InternalFolder unset unless it is
            // assigned elsewhere.
            _CreateInternalFolder();
        }

        /// <summary>
        /// Starts as a top-level application, with no parent.
        /// </summary>
        public virtual void _Run(Options options)
        {
            _Start( options, null );
        }

        public event _ApplicationCancelCloseEventHandler _ApplicationCancelClose;
        /// <summary>
        /// Raised by _OnExit with empty EventArgs.
        /// </summary>
        public event EventHandler _ApplicationExit;

        protected virtual void _OnExit()
        {
            if (this._ApplicationExit != null)
            {
                this._ApplicationExit(this, new EventArgs());
            }
        }

        /// <summary>
        /// Without subscribers, closing is never cancelled; with several subscribers, the multicast
        /// call returns only the last handler's result.
        /// </summary>
        public virtual bool _OnCancelClose(bool showmessage = true)
        {
            if (this._ApplicationCancelClose == null) return false;

            return this._ApplicationCancelClose(showmessage);
        }

        /// <summary>
        /// The base version does nothing; the parameterless overload calls it with a loop count of
        /// 1.
        /// </summary>
        public virtual void _Tumalwas(int loopcount)
        {
        }

        public virtual void _Tumalwas()
        {
            _Tumalwas(1);
        }

        /// <summary>
        /// The base versions of this and the following message-loop methods have empty bodies; only
        /// overrides act.
        /// </summary>
        public virtual void _ShowWaitCursor(bool showwait)
        {
        }

        public virtual void _MessageLoopReset()
        {
        }

        public virtual void _MessageLoopRun()
        {
        }

        public virtual void _MessageLoopStop()
        {
        }

        /// <summary>
        /// Logs the message at error level, substituting an empty string for null, and reports
        /// true.
        /// </summary>
        public virtual bool _ShowErrorMessage(string message)
        {
            Log.Error(message ?? "");
            return true;
        }

        /// <summary>
        /// Falls back to the entry assembly's title when AppName is null or empty, and to "???"
        /// when that title is missing as well.
        /// </summary>
        public string _func_AppName(IDependenceTarget target)
        {
            if (string.IsNullOrEmpty(this.AppName))
            {
                return GetMetadataFromAssembly(metadata => metadata.Title);
            }

            return this.AppName;
        }

        /// <summary>
        /// Looks the option up in the "Options" dictionary for the key object's ID; a null key
        /// yields null without searching.
        /// </summary>
        public Option _func_Option(IDependenceTarget target, string toolName, Object objectKey, string optionName)
        {
            return objectKey != null ? FindOption<Option>(toolName, "Options", objectKey.ObjectID, optionName) : null;
        }

        /// <summary>
        /// Reads the connection ID from the main repository's adapter and resolves it in that
        /// repository; null when there is no adapter.
        /// </summary>
        public Connection _Connection()
        {
            IRepository repository = this._Repository.MainRepository;

            IClientAdapter adapter = repository.Adapter;

            if ( adapter != null )
            {
                return repository.TryGet<Connection>(adapter.ConnectionID);
            }
            return null;
        }
        public Connection _func_Connection(IDependenceTarget target)
        {
            return this._Connection();
        }

        #region Funktionen

        /// <summary>
        /// These _func_ members ignore their dependency target and return entry-assembly metadata.
        /// </summary>
        public string _func_ProductVersion(IDependenceTarget target)
        {
            return GetMetadataFromAssembly(metadata => metadata.ProductVersion);
        }

        public string _func_ProductName(IDependenceTarget target)
        {
            return GetMetadataFromAssembly(metadata => metadata.Product);
        }

        public string _func_ProductTitle(IDependenceTarget target)
        {
            return GetMetadataFromAssembly(metadata => metadata.Title);
        }

        public string _func_ProductCompany(IDependenceTarget target)
        {
            return GetMetadataFromAssembly(metadata => metadata.Company);
        }

        /// <summary>
        /// Returns "???" both when the entry assembly has no metadata and when the selected value
        /// is null or empty, so callers always get a non-empty string.
        /// </summary>
        private string GetMetadataFromAssembly(Func<AssemblyMetadata, string> selector)
        {
            var metadata = AssemblyMetadata.FromEntryAssembly();

            if (metadata == null) return "???";

            var value = selector(metadata);
            return !string.IsNullOrEmpty(value) ? value : "???";
        }

        public DatabaseInfo _func_DatabaseInfo(IDependenceTarget target) => _DatabaseInfo;

        /// <summary>
        /// Searched anew on each access rather than cached; null when missing or not a
        /// DatabaseInfo.
        /// </summary>
        public DatabaseInfo _DatabaseInfo
        {
            get
            {
                var result = this._Repository._Root._Find("Configuration", "Info", "DatabaseInfo");
                return result as DatabaseInfo;
            }
        }

        /// <summary>
        /// True only when both versions are present and the app version is at least the database
        /// version; a missing version on either side logs an error and returns false.
        /// </summary>
        public bool _CheckVersion()
        {
            var db  = this._DatabaseInfo?.ProductVersion;
            var app = AssemblyMetadata.FromEntryAssembly()?.ProductVersion;

            if (string.IsNullOrEmpty(db))
            {
                Log.Error("Cannot check version: No DB version available");

                return false;
            }
            if (string.IsNullOrEmpty(app))
            {
                Log.Error("Cannot check version: No app version available");

                return false;
            }

            // The parsing rules and the comparison operators of ProductVersion decide the result.
            var versionDB  = ProductVersion.Parse(db);
            var versionApp = ProductVersion.Parse(app);

            // Is the app version equal or higher than the db version
            return versionApp >= versionDB;
        }

        #endregion Funktionen

        /// <summary>
        /// Seeds an empty repository in a fixed order: the root user as repository root, default
        /// identifiers and rights, data links and form configuration, then the XML import, a Server
        /// link and an admin user. If the ini file is missing, the method stops after the form
        /// configuration, so no import, Server link or admin user is created.
        /// </summary>
        internal static void _InitializeDatabase(IRepository repository, string iniXmlPathOverride = null)
        {
            // Root-Object und Access-User anlegen
            User root = repository.create<User>(VELNENEX.Core.User._ClassID, false);
            // Set before anything else, so later lookups of repository.Root see this user.
            repository.Root = root.ObjectID;

            // Root-Gruppe setzen
            root._prop_Group._Value = root.ObjectID;

            String type = "Database Root";

            // Capitalizes only the first letter: "Database Root" becomes "Database root". The else
            // branch is reached only for strings of length 0 or 1.
            if (type.Length > 1 )
            {
                type = type[0].ToString().ToUpper() + type.Substring(1).ToLower();
            }
            else
            {
                type = "<Root>";
            }

            root.Name = type;

            // Daten-Fomular-Struktur anlegen
            root._InitializeUser(repository, true, "");

     

            // Default-Rechte anlegen
            Boolean hasCreated;
            // Created under the root's authorization; the ACL is set only when the identifier is
            // new, so an existing one keeps its ACL.
            Identifier bypass = root._Authorization._Create<Identifier>(Standard.IdentifierClassID, "Bypass",out hasCreated );

            if(hasCreated){
                bypass.ACL = root._ACL_R_World_R;
            }

            // Readall gets its ACL here but is not added as a right to root or admin in this
            // method.
            Identifier readall = root._Authorization._Create<Identifier>(Standard.IdentifierClassID, "Readall", out hasCreated);           

            if(hasCreated){
                readall.ACL = root._ACL_R_World_R;
            }

            // Alle Benutzer-Rechte anlegen (werden durch VirtualGroups modifiziert)
            root._AddRight(bypass.ObjectID);

            // Daten-Kategorie anlegen (für Nutzdaten)
            root.Objects.Append(Standard.ObjectClassID, Standard.SystemDictionaryID);

            // Liste für Konfigurations-Objekte
            var connectionsLink = repository.create<VELNENEX.Core.ConnectionsLink>(VELNENEX.Core.ConnectionsLink._ClassID, false);
            connectionsLink.ACL = root._ACL_RW_World_R;

            // Listed under root._Data with its class ID as the entry type, as is the InternalLink
            // below.
            root._Data.Objects.Append(VELNENEX.Core.ConnectionsLink._ClassID, connectionsLink.ObjectID);

            //
            // Adapter-Class settings
            //
            var internalLink = repository.create<VELNENEX.Core.InternalLink>(VELNENEX.Core.InternalLink._ClassID, false);
            internalLink.ACL = root._ACL_RW_World_R;

            root._Data.Objects.Append(VELNENEX.Core.InternalLink._ClassID, internalLink.ObjectID);

            // Liste für temporäre Objekte
            root._InitializeFormConfiguration(repository);

            String filename;

            // Without an override, the default file name is resolved relative to the current
            // working directory.
            if (iniXmlPathOverride == null)
            {
                filename = "VELNENEX.ini.xml";
            }
            else
            {
                filename = iniXmlPathOverride;
            }

            // Used for the log messages; File.Exists checks the unmodified name, which resolves
            // the same way.
            string fullPath = Path.GetFullPath(filename);

            if (!File.Exists(filename))
            {
                Log.FatalFormat("!!! Can not initialize database !!! VELNENEX-Ini-file not found: {0}", fullPath);
                // The root user, links and form configuration already exist at this point and
                // remain in the repository.
                return;
            }

            Log.InfoFormat("Import XML-File >>> {0}", fullPath);

            // The ini file's directory is handed to the import context, together with a null
            // parent and a Null ID.
            ImportContext context = new ImportContext(null, repository, ObjectID.Null, Path.GetDirectoryName(filename));

            List<ObjectID> formIDs;
            ObjectID sysInfoID = context.ImportFile(filename, out formIDs);

            Log.InfoFormat("Import XML-File <<< {0}", filename);

            // Alle Benutzer-Rechte anlegen
            root._AddRight(new ObjectID("bbea4aef-7e5b-4c7d-bf37-56f482e2fcfb"));
            root._AddRight(new ObjectID("5d01acf0-405d-11dd-ae16-0800200c9a66"));

            //
            // Append Authentication.Remote.ServerAuthentication to Configuration
            //
            Dictionary search = root._Search("User", false) as Dictionary;
            // Skipped when the root has no "User" dictionary, in which case no Server link is
            // created.
            if (search != null)
            {
                var link = repository.create<VELNENEX.Core.Link>(Standard.LinkClassID, false);
                link.ACL = root._ACL_R;
                link.Name = "Server";
                // Points at the root user and uses its own ID as its group.
                link.Reference = repository.Root;
                link.Group = link.ObjectID;
                search.Objects.Append(Standard.ObjectClassID, link.ObjectID);
            }

            // Admin-Item anlegen
            User admin = repository.create<User>(VELNENEX.Core.User._ClassID, VELNENEX.Core.User._AdminxUserID, false);
            // Created with the fixed admin ID, initialized as a non-root user, and given the same
            // three rights as root.
            admin.Name = "Admin!";

            // Daten-Fomular-Struktur anlegen
            admin._InitializeUser(repository, false, "");
            admin._InitializeFormConfiguration(repository);

            // Alle Benutzer-Rechte anlegen
            admin._AddRight(bypass.ObjectID);
            admin._AddRight(new ObjectID("bbea4aef-7e5b-4c7d-bf37-56f482e2fcfb"));
            admin._AddRight(new ObjectID("5d01acf0-405d-11dd-ae16-0800200c9a66"));
        }

        /// <summary>
        /// Wraps the action once more and hands it to the BeginInvoke of _Application; the returned
        /// IAsyncResult is discarded.
        /// </summary>
        public void AccessDatabaseBeginInvoke(Action p)
        {
            var myAction = new Action(p);

            var t = this._Application.BeginInvoke(myAction);
        }

        #endregion Start/Stop/Execution-Context
        #endregion Methods
        #region ObjectData
        /// <summary>
        /// Class ID of this type, once as a string and once as an ObjectID.
        /// </summary>
        public const string _ClassIDString = "0AC0AC0A-C0AC-0BEC-0002-000000000116";
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);
        #endregion ObjectData

        #region ObjectData Fields Root
        public static readonly System.Guid _fieldID_Root = new System.Guid("4bdbfd3a-77ae-4e0d-b0f7-d7f5e2f93d4a");
        /// <summary>
        /// Created on first access through _CreateProperty with the field GUID; the setter replaces
        /// the cached property object.
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_Root
        {
            get { if (_m_prop_Root == null) this._CreateProperty<IValueProperty<ObjectID>>(_fieldID_Root, ref _m_prop_Root); return _m_prop_Root; }
            set { _m_prop_Root = value; }
        }
        private IValueProperty<ObjectID> _m_prop_Root;
        /// <summary>
        /// Eingestelltes Root-Object für diese Anwendung
        /// </summary>
        public ObjectID Root
        {
            // Reads and writes go through _prop_Root, which is created on demand.
            get { return _prop_Root.Value; }
            set { _prop_Root.Value = value; }
        }
        #endregion ObjectData Fields Root

        #region ObjectData Fields User
        public static readonly System.Guid _fieldID_User = new System.Guid("4D0F6198-45D1-463F-908F-0A0B6A67585F");
        /// <summary>
        /// Same lazy scheme as _prop_Root, under its own field GUID.
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_User
        {
            get { if (_m_prop_User == null) this._CreateProperty<IValueProperty<ObjectID>>(_fieldID_User, ref _m_prop_User); return _m_prop_User; }
            set { _m_prop_User = value; }
        }
        private IValueProperty<ObjectID> _m_prop_User;
        /// <summary>
        /// Aktueller Benutzer von dieser Anwendung
        /// </summary>
        public ObjectID User
        {
            // Set by _Load to the logged-in user's ID; _User resolves it to the User object.
            get { return _prop_User.Value; }
            set { _prop_User.Value = value; }
        }
        #endregion ObjectData Fields User
        #endregion Interface
    }
}

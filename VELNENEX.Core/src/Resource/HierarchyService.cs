/*
 * Serves typed resource lookups and keeps them live through change observation. Manager caches one
 * descriptor or enumerator per locator, so repeated requests share a single search and its
 * observers. It also records which subscriber objects use which descriptors. ContainerObserverSite
 * keeps one shared site per container ID. A site subscribes to the container and to each element,
 * indexes KeyValue elements by key, and hands out cached observer targets per name, type, class or
 * key. When an element, name, key or value changes, the site calls OnTargetChanged on the matching
 * target, and descriptors listening to that target search again. PropertyObserverSite keeps the
 * same per-ID registry for single properties.
 */
using System;
using System.Collections.Generic;
using VELNENEX.Core.Types;
using Type = System.Type;
using VELNENEX.Core;

namespace VELNENEX.Core.Resource
{
    #region Manager
    /// <summary>
    /// Search the managed repository for object with a specific
    /// name in a specific tool.
    /// </summary>
    public class Manager : IManager
    {
        /// <summary>
        /// The repository whose objects and tools the descriptors search.
        /// </summary>
        private readonly IRepository m_Repository;
        public IRepository _Repository { get { return m_Repository; } }

        /// <summary>
        /// The default list of tool IDs, in priority order, that every descriptor created here
        /// searches.
        /// </summary>
        public readonly IContainerProperty<ObjectID> m_ResourceSearchList;
        public IContainerProperty<ObjectID> _ResourceSearchList { get { return m_ResourceSearchList; } }

        public Manager(IRepository repository, IContainerProperty<ObjectID> resourceSearchList)
        {
            m_Repository = repository;
            m_ResourceSearchList = resourceSearchList;
        }

        #region Resource Usages
        /// <summary>
        /// Creates the Usage for an ID on first use. Adding the same descriptor twice stores it
        /// twice.
        /// </summary>
        public void AddResourceUsage(ObjectID id, Descriptor resource)
        {
            Usage usage;
            if (!m_ResourceUsage.TryGetValue(id, out usage))
            {
                usage = new Usage(id);
                m_ResourceUsage.Add(id, usage);
            }
            usage.Add(resource);
        }

        /// <summary>
        /// An ID that has no Usage is ignored. An emptied Usage stays in the map.
        /// </summary>
        public void RemoveResourceUsage(ObjectID id, Descriptor resource)
        {
            Usage usage;
            if (m_ResourceUsage.TryGetValue(id, out usage))
            {
                usage.Remove(resource);
            }
        }

        /// <summary>
        /// Returns null for an ID that has never been registered.
        /// </summary>
        public Usage GetResourceUsage(ObjectID id)
        {
            Usage usage;
            m_ResourceUsage.TryGetValue(id, out usage);
            return usage;
        }
        #endregion

        #region Descriptor management
        /// <summary>
        /// Maps subscriber object IDs to the descriptors they listen to. Descriptors add and remove
        /// entries from their ResourceChanged accessors.
        /// </summary>
        private readonly Dictionary<ObjectID, Usage> m_ResourceUsage = new Dictionary<ObjectID, Usage>();
        /// <summary>
        /// Descriptors and enumerators are cached separately, so equal locators used for both kinds
        /// do not collide.
        /// </summary>
        private readonly ICache m_ResourceCache = new Cache();
        private readonly ICache m_EnumerationCache = new Cache();

        /// <summary>
        /// On a cache miss, the descriptor is cached before its first search and then searched
        /// once. Later calls with an equal locator return the same instance without searching.
        /// Every call with a non-null handler adds one more subscription, and through the event
        /// accessor one more usage record when the handler's target is an Object.
        /// </summary>
        private Descriptor<T> FindResource<T>(
            ICache cache,
            Locator locator, Descriptor<T>.ChangedEventHandler handler)
            where T : Object
        {
            Descriptor<T> descriptor = cache[locator] as Descriptor<T>;
            if (descriptor == null)
            {
                descriptor = new Descriptor<T>(this, locator, _ResourceSearchList);
                cache.Add(locator, descriptor);
                descriptor.FindResource();
            }
            if (handler != null)
            {
                descriptor.ResourceChanged += handler;
            }

            return descriptor;
        }

        /// <summary>
        /// Uses the shared descriptor cache, so every caller with an equal locator shares one
        /// result and one set of observers.
        /// </summary>
        public Descriptor<T> FindResource<T>(Locator locator, Descriptor<T>.ChangedEventHandler handler)
            where T : Object
        {
            return FindResource(m_ResourceCache, locator, handler);
        }

        /// <summary>
        /// The keys go in the slot that FindClassResource uses for keys2, with no first key list
        /// and a null class ID. The lookup is tool path, then these keys, with the last key giving
        /// the value.
        /// </summary>
        public Descriptor<T> FindResource<T>(Descriptor<T>.ChangedEventHandler handler,
            string[] toolName, params ObjectID[] keys)
            where T : Object
        {
            Locator locator = new Locator(Value._ClassID, toolName, null, null, ObjectID.Null, keys);

            Descriptor<T> descriptor = FindResource<T>(locator, handler);
            return descriptor;
        }

        /// <summary>
        /// Builds the full locator. The keys1 path, then classID (with base-class fallback when it
        /// is valid), then keys2 select the value.
        /// </summary>
        public Descriptor<T> FindClassResource<T>(Descriptor<T>.ChangedEventHandler handler,
            string[] toolName, ObjectID[] keys1, ObjectID classID, ObjectID[] keys2)
            where T : Object
        {
            Locator locator = new Locator(Value._ClassID, toolName, null, keys1, classID, keys2);

            Descriptor<T> descriptor = FindResource<T>(locator, handler);
            return descriptor;
        }

        /// <summary>
        /// Returns null when no tool in the search list resolves the path. The handler still stays
        /// subscribed and will be called if the resource appears later.
        /// </summary>
        public T GetResource<T>(Descriptor<T>.ChangedEventHandler handler,
            string[] toolName, params ObjectID[] keys)
            where T : Object
        {
            Descriptor<T> descriptor = FindResource<T>(handler, toolName, keys);
            if (descriptor)
            {
                return descriptor.Value;
            }
            return default(T);
        }

        public T GetResource<T>(string[] toolName, params ObjectID[] keys)
            where T : Object
        {
            return GetResource<T>(null, toolName, keys);
        }
        #endregion

        #region Enumerator management
        /// <summary>
        /// Follows the same cache-then-search pattern as FindResource. It also calls the handler
        /// once right away with the current enumerator, so a new subscriber gets the initial state
        /// without waiting for a change.
        /// </summary>
        private Enumerator<T> EnumerateResources<T>(ICache cache,
            Locator locator, Enumerator<T>.ChangedEventHandler handler)
            where T : Object
        {
            Enumerator<T> enumerator = cache[locator] as Enumerator<T>;
            if (enumerator == null)
            {
                enumerator = new Enumerator<T>(this, locator, _ResourceSearchList);
                cache.Add(locator, enumerator);
                enumerator.FindResource();
            }
            if (handler != null)
            {
                enumerator.ResourceChanged += handler;
                handler(enumerator);
            }

            return enumerator;
        }

        public Enumerator<T> EnumerateResources<T>(Locator locator,
            Enumerator<T>.ChangedEventHandler handler)
            where T : Object
        {
            return EnumerateResources(m_EnumerationCache, locator, handler);
        }

        /// <summary>
        /// Returns the cached enumerator without subscribing anything.
        /// </summary>
        public Enumerator<T> EnumerateResources<T>(Locator locator)
            where T : Object
        {
            return EnumerateResources<T>(m_EnumerationCache, locator, null);
        }
        #endregion
    }
    #endregion

    #region ObserverSite
    #region ObserverSite (abstract)
    public class ObserverSite
    {
        public ObserverSite()
        {
        }
    }
    #endregion

    #region ContainerObserverSite
    /// <summary>
    /// Holds one site per container ID, shared through the static map, so all descriptors observing
    /// the same container share its targets and event subscriptions. Observers ask for a target per
    /// name, type, class or key. The site's container, element, name and KeyValue handlers decide
    /// which of those targets to fire.
    /// </summary>
    public class ContainerObserverSite : ObserverSite
    {
        /// <summary>
        /// Keyed by the container's _ID. Create adds to it, and nothing shown here removes from it.
        /// </summary>
        private static Dictionary<ulong, ContainerObserverSite> m_ContainerSites =
            new Dictionary<ulong, ContainerObserverSite>();
        protected IRepository m_Repository;
        protected IContainerValueProperty<ObjectID> m_Container;
        public IRepository Repository { get { return m_Repository; } }
        public IContainerValueProperty<ObjectID> Container
        {
            get
            {
                return m_Container;
            }
            // Setting the container also sets or clears the repository, so the two stay
            // consistent.
            set
            {
                m_Container = value;
                if (m_Container != null)
                {
                    m_Repository = m_Container._Repository;
                }
                else
                {
                    m_Repository = null;
                }
            }
        }

        /// <summary>
        /// Maps each valid key to the first KeyValue element seen with it; FindKeyValue reads from
        /// it.
        /// </summary>
        private Dictionary<ObjectID, KeyValue> m_KeyValueMap = new Dictionary<ObjectID, KeyValue>(0);
        /// <summary>
        /// These four maps hold one target per observed name, element type, class ID and key. A
        /// handler looks up the affected entry and calls OnTargetChanged on it.
        /// </summary>
        protected Dictionary<string, ObserverNameTarget> m_NameCandidates = new Dictionary<string, ObserverNameTarget>();
        protected Dictionary<Type, ObserverTypeTarget> m_TypeCandidates = new Dictionary<Type, ObserverTypeTarget>();
        protected Dictionary<ObjectID, ObserverKeyValueTarget> m_KeyCandidates = new Dictionary<ObjectID, ObserverKeyValueTarget>();
        protected Dictionary<ObjectID, ObserverInstanceTarget> m_ClassCandidates = new Dictionary<ObjectID, ObserverInstanceTarget>();

        private Dictionary<ObjectID, KeyValue> KeyValueMap { get { return m_KeyValueMap; } }

        protected ContainerObserverSite()
            : base()
        {
        }

        protected ContainerObserverSite(IContainerValueProperty<ObjectID> container)
            : this()
        {
            m_Container = container;
            m_Repository = container._Repository;
        }

        /// <summary>
        /// Only the first Create for a container ID builds the site and runs Setup. Later calls
        /// return the existing site, even when a different container object carries the same ID.
        /// </summary>
        public static ContainerObserverSite Create(IContainerValueProperty<ObjectID> container)
        {
            ContainerObserverSite site;
            if (!m_ContainerSites.TryGetValue(container._ID, out site))
            {
                site = new ContainerObserverSite(container);
                m_ContainerSites.Add(container._ID, site);
                site.Setup();
            }
            return site;
        }

        /// <summary>
        /// Subscribes to container changes first, then walks the current elements, so elements
        /// present before the site existed are indexed and watched.
        /// </summary>
        protected void Setup()
        {
            if (m_Container != null)
            {
                m_Container.ValueAdded += new ValueAddEventHandler(Container_ValueAdded);
                m_Container.ValueRemoved += new ValueRemoveEventHandler(Container_ValueRemoved);
                m_Container.ValueChanged += new ValueChangedEventHandler(Container_ValueChanged);
                SetupElements();
            }
        }

        /// <summary>
        /// Reverses Setup, detaching the container and element handlers with the same delegate
        /// targets.
        /// </summary>
        protected void Release()
        {
            if (m_Container != null)
            {
                m_Container.ValueAdded -= new ValueAddEventHandler(Container_ValueAdded);
                m_Container.ValueRemoved -= new ValueRemoveEventHandler(Container_ValueRemoved);
                m_Container.ValueChanged -= new ValueChangedEventHandler(Container_ValueChanged);
                ReleaseElements();
            }
        }

        private void SetupElements()
        {
            IRepository repository = Container._Repository;
            // Each element property holds an ObjectID that points at the real element object, so
            // the slot and the object are watched separately.
            foreach (IValueProperty<ObjectID> elementProp in Container.Properties)
            {
                SetupElement(repository, elementProp);
            }
        }

        private void ReleaseElements()
        {
            foreach (IValueProperty<ObjectID> elementProp in Container.Properties)
            {
                ReleaseElement(elementProp);
            }
        }

        private void SetupElement(IRepository repository, IValueProperty<ObjectID> elementProp)
        {
            if (elementProp != null)
            {
                elementProp.ValueChanged += new ValueChangedEventHandler(ElementProp_ValueChanged);
                SetupObject(repository, elementProp.Value);
            }
        }

        /// <summary>
        /// IDs that do not resolve in the repository are skipped. A resolved element has its name
        /// watched and is indexed if it is a KeyValue. Type and class observers matching it are
        /// fired, because a newly set up element may be the candidate they wait for.
        /// </summary>
        private void SetupObject(IRepository repository, ObjectID id)
        {
            Object element = repository.TryGet<Object>(id);
            if (element != null)
            {
                element._prop_Name.ValueChanged += new ValueChangedEventHandler(Name_ValueChanged);
                SetupKeyValue(element as KeyValue);
                TestTypeCandidate(element);
                TestClassCandidate(element);
            }
        }

        private void TestTypeCandidate(Object element)
        {
            ObserverTypeTarget typeTarget;
            if (m_TypeCandidates.TryGetValue(element.GetType(), out typeTarget))
            {
                typeTarget.OnTargetChanged();
            }
        }

        private void TestClassCandidate(Object element)
        {
            ObserverInstanceTarget classTarget;
            if (m_ClassCandidates.TryGetValue(element.Class, out classTarget))
            {
                classTarget.OnTargetChanged();
            }
        }

        /// <summary>
        /// Both key and value changes are watched. Only a valid key that is not yet indexed is
        /// added, so with duplicate keys the earlier KeyValue wins.
        /// </summary>
        private void SetupKeyValue(KeyValue kv)
        {
            if (kv != null)
            {
                kv._prop_Key.ValueChanged +=
                    new ValueChangedEventHandler(KeyValue_KeyChanged);
                kv._prop_Value.ValueChanged +=
                    new ValueChangedEventHandler(KeyValue_ValueChanged);
                if (kv.Key.IsValid() && !KeyValueMap.ContainsKey(kv.Key))
                {
                    KeyValueMap.Add(kv.Key, kv);
                }
            }
        }

        private void ReleaseElement(IValueProperty<ObjectID> elementProp)
        {
            if (elementProp != null)
            {
                ReleaseObject(elementProp.Value);
                elementProp.ValueChanged -= new ValueChangedEventHandler(ElementProp_ValueChanged);
            }
        }

        private void ReleaseObject(ObjectID id)
        {
            Object element = this.Repository.tryGet<Object>(id);
            if (element != null)
            {
                element._prop_Name.ValueChanged -= new ValueChangedEventHandler(Name_ValueChanged);
                ReleaseKeyValue(element as KeyValue);
            }
        }

        /// <summary>
        /// The map entry is removed only when it points to this exact KeyValue. Releasing a
        /// duplicate-key element then leaves the first one indexed.
        /// </summary>
        private void ReleaseKeyValue(KeyValue kv)
        {
            if (kv != null)
            {
                kv._prop_Key.ValueChanged -=
                    new ValueChangedEventHandler(KeyValue_KeyChanged);
                kv._prop_Value.ValueChanged -=
                    new ValueChangedEventHandler(KeyValue_ValueChanged);
                if (kv.Key.IsValid() && KeyValueMap.ContainsKey(kv.Key) && ReferenceEquals(KeyValueMap[kv.Key], kv))
                {
                    KeyValueMap.Remove(kv.Key);
                }
            }
        }

        /// <summary>
        /// The old key is dropped from the index and its observers are told. The new key's owning
        /// KeyValue is found through the key property's parent. It is indexed only if that key is
        /// still free, and its observers fire only in that case.
        /// </summary>
        private void KeyValue_KeyChanged(IPropertyBase sender, ValueChangedEventArgs e)
        {
            ObjectID oldKey = (ObjectID)e.OldValue;

            if (oldKey.IsValid())
            {
                KeyValueMap.Remove(oldKey);
                ObserverKeyValueTarget keyTarget;
                if (m_KeyCandidates.TryGetValue(oldKey, out keyTarget))
                {
                    keyTarget.OnTargetChanged();
                }
            }

            ChildProperty<Guid> keyProp;
            IValueProperty<ObjectID> ip = sender as IValueProperty<ObjectID>;
            if (ip != null)
            {
                if (ip.Value.IsValid())
                {
                    keyProp = sender as ChildProperty<Guid>;
                    IValueProperty<KeyValue> kvParent = keyProp._Parent as IValueProperty<KeyValue>;
                    if (kvParent != null)
                    {
                        if (!KeyValueMap.ContainsKey(kvParent.Value.Key))
                        {
                            KeyValueMap.Add(kvParent.Value.Key, kvParent.Value);
                            ObserverKeyValueTarget keyTarget;
                            if (m_KeyCandidates.TryGetValue(kvParent.Value.Key, out keyTarget))
                            {
                                keyTarget.OnTargetChanged();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A valid new value makes this KeyValue the indexed entry for its key, replacing any other
        /// element with the same key. Observers of the key are fired so descriptors can resolve the
        /// new value.
        /// </summary>
        private void KeyValue_ValueChanged(IPropertyBase sender, ValueChangedEventArgs e)
        {
            ChildProperty<Guid> valueProp;
            IValueProperty<ObjectID> ip = sender as IValueProperty<ObjectID>;

            if (ip != null)
            {
                if (ip.Value.IsValid())
                {
                    valueProp = sender as ChildProperty<Guid>;
                    IValueProperty<KeyValue> kvParent = valueProp._Parent as IValueProperty<KeyValue>;
                    if (kvParent != null)
                    {
                        if (KeyValueMap.ContainsKey(kvParent.Value.Key))
                        {
                            KeyValueMap.Remove(kvParent.Value.Key);
                        }
                        KeyValueMap.Add(kvParent.Value.Key, kvParent.Value);
                        ObserverKeyValueTarget keyTarget;
                        if (m_KeyCandidates.TryGetValue(kvParent.Value.Key, out keyTarget))
                        {
                            keyTarget.OnTargetChanged();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The slot now points at another object, so the old object is released and the new one set
        /// up. Its KeyValue index and candidate checks are then refreshed.
        /// </summary>
        private void ElementProp_ValueChanged(IPropertyBase sender, ValueChangedEventArgs e)
        {
            IValueProperty<ObjectID> ip = sender as IValueProperty<ObjectID>;

            if (ip != null)
            {
                ObjectID oldObject = (ObjectID)e.OldValue;
                ReleaseObject(oldObject);
                SetupObject(ip._Repository, ip.Value);
            }
        }

        /// <summary>
        /// A rename can hide a looked-up name and reveal another, so observers of both the old and
        /// the new name are fired.
        /// </summary>
        private void Name_ValueChanged(IPropertyBase sender, ValueChangedEventArgs e)
        {
            IValueProperty<string> ip = sender as IValueProperty<string>;
            string name = (string)e.OldValue;
            ObserverNameTarget target;
            if ((name != null) && (m_NameCandidates.TryGetValue(name, out target)))
            {
                target.OnTargetChanged();
            }

            if ((ip != null && ip.Value != null && m_NameCandidates.TryGetValue(ip.Value, out target)))
            {
                target.OnTargetChanged();
            }
        }

        /// <summary>
        /// e.NewIndex identifies the newly inserted slot, which is then watched like the existing
        /// ones.
        /// </summary>
        private void Container_ValueAdded(object sender, ValueAddedEventArgs e)
        {
            SetupElement(Container._Repository, Container.Value[e.NewIndex]);
        }

        private void Container_ValueRemoved(IContainerBase sender, ValueRemovedEventArgs e)
        {
            ReleaseElement(e.RemovedProp as IValueProperty<ObjectID>);
        }

        private void Container_ValueChanged(IPropertyBase sender, ValueChangedEventArgs e)
        {
        }

        /// <summary>
        /// Returns null when no indexed KeyValue has this key.
        /// </summary>
        public KeyValue FindKeyValue(ObjectID keyID)
        {
            KeyValue keyValue;
            KeyValueMap.TryGetValue(keyID, out keyValue);
            return keyValue;
        }

        public ObserverNameTarget Observe(string name, Object candidate, ObserverTarget parent)
        {
            ObserverNameTarget target = new ObserverNameTarget(parent);
            return target;
        }

        /// <summary>
        /// Targets are cached per name. The container is searched and the parent is stored only on
        /// the first call for a name; later calls return the existing target unchanged.
        /// </summary>
        public virtual ObserverNameTarget Observe(string name, ObserverTarget parent)
        {
            ObserverNameTarget target;
            if (!m_NameCandidates.TryGetValue(name, out target))
            {
                Object searchResult = ContainerObserverSite.Search(m_Container, name);
                target = Observe(name, searchResult, parent);
                m_NameCandidates.Add(name, target);
            }
            return target;
        }

        /// <summary>
        /// Keyed by the element's runtime type. TestTypeCandidate fires this target when an element
        /// of exactly that type is set up.
        /// </summary>
        public virtual ObserverTypeTarget Observe(Type typ, ObserverTarget parent)
        {
            ObserverTypeTarget target;
            if (!m_TypeCandidates.TryGetValue(typ, out target))
            {
                target = new ObserverTypeTarget(parent);
                m_TypeCandidates.Add(typ, target);
            }

            return target;
        }

        /// <summary>
        /// Fired by TestClassCandidate when an element whose Class equals classID is set up.
        /// </summary>
        public virtual ObserverInstanceTarget ObserveInstance(ObjectID classID, ObserverTarget parent)
        {
            ObserverInstanceTarget target;
            if (!m_ClassCandidates.TryGetValue(classID, out target))
            {
                target = new ObserverInstanceTarget(parent, classID);
                m_ClassCandidates.Add(classID, target);
            }

            return target;
        }

        /// <summary>
        /// Cached per key. KeyValue_KeyChanged and KeyValue_ValueChanged fire it when that key is
        /// added, removed or gets a new value.
        /// </summary>
        public virtual ObserverKeyValueTarget Observe(ObjectID key, ObserverTarget parent)
        {
            ObserverKeyValueTarget target;
            if (!m_KeyCandidates.TryGetValue(key, out target))
            {
                KeyValue keyValue = FindKeyValue(key);
                target = new ObserverKeyValueTarget(parent);
                m_KeyCandidates.Add(key, target);
            }

            return target;
        }

        protected Object Search(string name)
        {
            return ContainerObserverSite.Search(m_Container, name);
        }

        /// <summary>
        /// Scans the container in order through the base repository and returns the first element
        /// whose Name equals name. It returns null when no element matches or the container is
        /// empty.
        /// </summary>
        protected static Object Search(IContainerValueProperty<ObjectID> container, string name)
        {
            Object foundObject = null;
            IRepository repository = container._Repository.BaseRepository;
            for (int i = 0; foundObject == null && i < container.Count; i++)
            {
                foundObject = repository.get<Object>(container[i]);
                if (foundObject != null && !foundObject.Name.Equals(name))
                {
                    foundObject = null;
                }
            }
            return foundObject;
        }
    }
    #endregion

    #region DictionaryObserverSite
    /// <summary>
    /// Binds a site to a Dictionary object, whose objects container is the observed container.
    /// </summary>
    public class DictionaryObserverSite : ContainerObserverSite
    {
        private Dictionary m_Dictionary;

        protected DictionaryObserverSite()
            : base()
        {
        }

        protected DictionaryObserverSite(Dictionary dictionary)
            : base(dictionary != null ? dictionary._prop_Objects : null)
        {
            m_Dictionary = dictionary;
        }

        /// <summary>
        /// Goes through the shared per-container registry using the dictionary's objects container.
        /// </summary>
        public static ContainerObserverSite Create(Dictionary dictionary)
        {
            return ContainerObserverSite.Create(dictionary._prop_Objects);
        }

        /// <summary>
        /// Same caching as the base method, but the first lookup uses the dictionary's own _Search
        /// instead of a linear scan.
        /// </summary>
        public override ObserverNameTarget Observe(string name, ObserverTarget parent)
        {
            ObserverNameTarget target;
            if (!m_NameCandidates.TryGetValue(name, out target))
            {
                Object searchResult = m_Dictionary._Search(name, false);
                target = Observe(name, searchResult, parent);
                m_NameCandidates.Add(name, target);
            }
            return target;
        }
    }
    #endregion
    #endregion

    #region PropertySite
    #region PropertyObserverSite
    /// <summary>
    /// Keeps one site per property _ID for each TPropertyType, since each closed generic type has
    /// its own static map.
    /// </summary>
    public class PropertyObserverSite<TPropertyType> : ObserverSite
    {
        private static Dictionary<ulong, PropertyObserverSite<TPropertyType>> m_PropertySites =
            new Dictionary<ulong, PropertyObserverSite<TPropertyType>>();
        private IValueProperty<TPropertyType> m_Property;

        protected PropertyObserverSite()
            : base()
        {
        }

        protected PropertyObserverSite(IValueProperty<TPropertyType> prop)
            : this()
        {
            m_Property = prop;
        }

        /// <summary>
        /// The first call for a property ID creates, registers and sets up the site; later calls
        /// return the registered site.
        /// </summary>
        public static PropertyObserverSite<TPropertyType> Create(IValueProperty<TPropertyType> prop)
        {
            PropertyObserverSite<TPropertyType> site;
            if (!m_PropertySites.TryGetValue(prop._ID, out site))
            {
                site = new PropertyObserverSite<TPropertyType>(prop);
                m_PropertySites.Add(prop._ID, site);
                site.Setup();
            }
            return site;
        }

        public void Setup()
        {
        }
    }
    #endregion
    #endregion
}

/*
 * Resolves one typed object from tool configuration by walking nested dictionaries, and keeps that
 * result current. A lookup starts at each tool in a search list. It follows the tool's
 * configuration path, then an optional style key, the first key list, an optional class ID and the
 * second key list, whose last key yields the value. Every step registers an observer target on the
 * dictionary it reads, even when the step finds nothing. When any observed target, the style
 * property or the found value changes, the descriptor drops its targets, searches again and raises
 * ResourceChanged. Subscribers that are repository objects are recorded with the manager as users
 * of the descriptor.
 */
using System.Collections.Generic;
using System;
using VELNENEX.Core.Types;
using VELNENEX.Core.Properties;
using VELNENEX.Core;

namespace VELNENEX.Core.Resource
{

    #region Descriptor
    #region Descriptor
    /// <summary>
    /// Search results live in Value, and the observer targets gathered during the last search live
    /// in m_Targets; the two are rebuilt together on every re-search.
    /// </summary>
    public class Descriptor<T> : Descriptor
        where T : Object
    {
        public delegate void ChangedEventHandler(Descriptor<T> sender);

        /// <summary>
        /// Set to true as soon as any key along any searched path exists, even if the final value
        /// is not found. Only the public FindResource(searchList) resets it.
        /// </summary>
        public bool KeyFound = false;

        /// <summary>
        /// Kept so that the style property handler is attached once, however many times
        /// FindResource runs for this descriptor.
        /// </summary>
        private ValueChangedEventHandler m_StylePropValueChangedHandler;

        private event ChangedEventHandler m_ResourceChanged;
        /// <summary>
        /// When the subscribing delegate's target is an Object, its ObjectID is registered with the
        /// manager as a user of this descriptor on add and unregistered on remove. Static or
        /// non-Object handlers are subscribed without that bookkeeping.
        /// </summary>
        public event ChangedEventHandler ResourceChanged
        {
            add
            {
                Object obj = value.Target as Object;
                if (obj != null)
                {
                    m_Manager.AddResourceUsage(obj.ObjectID, this);
                }
                m_ResourceChanged += value;
            }
            remove
            {
                m_ResourceChanged -= value;
                Object obj = value.Target as Object;
                if (obj != null)
                {
                    m_Manager.RemoveResourceUsage(obj.ObjectID, this);
                }
            }
        }

        public Descriptor(IManager manager, Locator location, IContainerProperty<ObjectID> searchList)
            : base(manager, location, searchList)
        {
        }

        private T m_Value = null;
        /// <summary>
        /// The setter moves the ValueChanged subscription from the old object's property to the new
        /// one. This way, edits to whichever object is currently found raise ResourceChanged
        /// without a new search.
        /// </summary>
        public T Value // If we have a T there will be a valid descriptor
        {
            get
            {
                return m_Value;
            }
            set
            {
                if (m_Value != null)
                    m_Value._Property.ValueChanged -= new ValueChangedEventHandler(ValueChanged);
                m_Value = value;
                if (m_Value != null)
                    m_Value._Property.ValueChanged += new ValueChangedEventHandler(ValueChanged);
            }
        }

        /// <summary>
        /// True only for a non-null descriptor that holds a value. The search loops use !this and
        /// !info to stop at the first tool or class that produced a value.
        /// </summary>
        public static implicit operator bool(Descriptor<T> desc)
        {
            return (desc != null && desc.Value != null);
        }

        #region Target management
        /// <summary>
        /// Holds the distinct observer targets reached during the current search; each one is wired
        /// to TargetChangedEvent.
        /// </summary>
        private LinkedList<ObserverTarget> m_Targets = new LinkedList<ObserverTarget>();
        protected void AddTarget(ObserverTarget target)
        {
            if (target != null)
            {
                if (!m_Targets.Contains(target))
                {
                    m_Targets.AddLast(target);
                    target.TargetChanged += new ObserverTarget.TargetChangedEventHandler(TargetChangedEvent);
                }
            }
        }

        /// <summary>
        /// Detaches and forgets every target from the previous search. Without this, a target on a
        /// path that no longer matters would keep triggering re-searches.
        /// </summary>
        protected void RemoveTargets()
        {
            foreach (ObserverTarget target in m_Targets)
            {
                target.TargetChanged -= new ObserverTarget.TargetChangedEventHandler(TargetChangedEvent);
            }
            m_Targets.Clear();
        }
        #endregion

        #region Search functions
        /// <summary>
        /// Looks up a member directly in the dictionary, then observes that name on the
        /// dictionary's site whether or not it was found. A name that appears later will then fire
        /// TargetChangedEvent. The ref target is passed in as the parent and replaced with the name
        /// target. Because sites cache name targets, the parent only counts when the name is first
        /// observed.
        /// </summary>
        protected TResult _Locate<TResult>(Dictionary dictionary, string memberName, ref ObserverTarget target)
            where TResult : Object
        {
            TResult result = dictionary._Locate(memberName, false) as TResult;

            // Always set result observing the dictionary for changes of the memberName.
            ContainerObserverSite site = DictionaryObserverSite.Create(dictionary);
            target = site.Observe(memberName, target);
            AddTarget(target);

            return result;
        }

        /// <summary>
        /// All path entries but the last are resolved as nested dictionaries, and the last one as
        /// TResult. For {"A","B","C"}, A and B must be dictionaries and C is the result. An empty
        /// path or a missing intermediate dictionary gives null, and observers are still registered
        /// up to the step that failed.
        /// </summary>
        protected Object _Locate<TResult>(Dictionary dictionary, string[] path, ref ObserverTarget target)
            where TResult : Object
        {
            for (int i = 0; dictionary != null && i < path.Length - 1; ++i)
            {
                dictionary = _Locate<Dictionary>(dictionary, path[i], ref target);
            }

            if (dictionary != null && path.Length != 0)
            {
                return _Locate<TResult>(dictionary, path[path.Length - 1], ref target);
            }
            return null;
        }

        /// <summary>
        /// The walk starts at the tool's configuration dictionary. A tool without one yields null
        /// and registers no observers.
        /// </summary>
        protected TResult GetConfiguration<TResult>(Tool tool, string[] configuration, ref ObserverTarget target)
            where TResult : Object
        {
            Dictionary configs = tool._Configuration;

            if (configs != null)
            {
                return _Locate<TResult>(configs, configuration, ref target) as TResult;
            }

            return default(TResult);
        }

        /// <summary>
        /// An invalid ID or a null container gives null without observing anything, which lets the
        /// FindResource chain carry a null forward safely. Otherwise the key is observed first, so
        /// a KeyValue added later triggers a re-search. A found KeyValue holds an ObjectID that is
        /// resolved through the repository as TResult.
        /// </summary>
        protected TResult FindKeyValue<TResult>(Dictionary container, ObjectID ID)
            where TResult : Object
        {
            TResult result;

            if (ID.IsValid() && container != null)
            {
                ContainerObserverSite site = DictionaryObserverSite.Create(container);
                ObserverKeyValueTarget target = site.Observe(ID, null);
                AddTarget(target);

                KeyValue keyValue = site.FindKeyValue(ID);
                if (keyValue != null)
                {
                    KeyFound = true;
                    result = _Repository.TryGet<TResult>(keyValue.Value);
                }
                else
                    result = null;
            }
            else
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Each stage narrows the resource to a dictionary; the last Keys2 entry alone is resolved
        /// as T. Value becomes null when Keys2 is null or empty, or when any earlier stage returned
        /// null.
        /// </summary>
        protected Descriptor<T> FindResource(Tool tool, ObjectID candidateClassID)
        {
            ObserverTarget target = null;
            Dictionary resource = GetConfiguration<Dictionary>(tool, Location.ToolName, ref target);

            if (Location.StyleProp != null)
            {
                if (m_StylePropValueChangedHandler == null)
                {
                    m_StylePropValueChangedHandler = new ValueChangedEventHandler(StylePropValueChanged);
                    Location.StyleProp.ValueChanged += m_StylePropValueChangedHandler;
                }
                // An invalid style ID falls back to the standard style, so a style-aware locator
                // always selects some style dictionary.
                ObjectID styleID = Location.StyleProp.Value.IsValid() ? Location.StyleProp.Value : VELNENEX.Core.Standard.StandardStyleID;
                resource = FindKeyValue<Dictionary>(resource, styleID);
            }

            if (Location.Keys1 != null)
            {
                int idx = 0;
                while (resource != null && idx < Location.Keys1.Length)
                {
                    resource = FindKeyValue<Dictionary>(resource, Location.Keys1[idx++]);
                }
            }

            if (candidateClassID.IsValid())
            {
                resource = FindKeyValue<Dictionary>(resource, candidateClassID);
            }

            if (Location.Keys2 != null)
            {
                int idx = 0;
                // Stops one key early, because the final key is looked up as T rather than as a
                // dictionary.
                while (resource != null && idx < Location.Keys2.Length - 1)
                {
                    resource = FindKeyValue<Dictionary>(resource, Location.Keys2[idx++]);
                }

                if (Location.Keys2.Length != 0)
                {
                    Value = FindKeyValue<T>(resource, Location.Keys2[Location.Keys2.Length - 1]);
                }
                else
                {
                    Value = null;
                }
            }
            else
            {
                this.Value = null;
            }

            return this;
        }

        /// <summary>
        /// Tools are tried in search-list order, and IDs that do not resolve to a Tool are skipped.
        /// Each attempt overwrites Value, and the loop ends at the first tool whose chain yields a
        /// value.
        /// </summary>
        protected Descriptor<T> FindResource(IContainerProperty<ObjectID> searchList, ObjectID candidateClassID)
        {
            if (searchList != null)
            {
                int idx = 0;
                while (!this && idx < searchList.Count)
                {
                    Tool tool = _Repository.TryGet<Tool>(searchList[idx++]);
                    if (tool != null)
                    {
                        FindResource(tool, candidateClassID);
                    }
                }
            }
            return this;

        }

        /// <summary>
        /// Tries the locator's class first, then walks the BaseType chain. If class C derives from
        /// B and B from A, the search covers all tools with C, then B, then A. It stops at the
        /// first hit, or when a class is missing from the repository or its base ID is invalid. An
        /// invalid starting class ID means no fallback.
        /// </summary>
        public Descriptor<T> FindResource(IContainerProperty<ObjectID> searchList)
        {
            KeyFound = false;
            IRepository repository = _Repository;
            Value = null;
            ObjectID candidateClassID = Location.ClassID;

            Descriptor<T> info = FindResource(searchList, candidateClassID);

            if (!info && candidateClassID.IsValid())
            {
                VELNENEX.Core.Types.ObjectType candidateClass = repository.TryGet<VELNENEX.Core.Types.ObjectType>(candidateClassID);
                if (candidateClass != null)
                    candidateClassID = candidateClass.BaseType;
                else
                {
                    candidateClassID = ObjectID.Null;
                }

                while (!info && candidateClassID.IsValid())
                {
                    info = FindResource(searchList, candidateClassID);
                    if (!info)
                    {
                        candidateClass = repository.TryGet<VELNENEX.Core.Types.ObjectType>(candidateClassID);
                        if (candidateClass != null)
                            candidateClassID = candidateClass.BaseType;
                        else
                            candidateClassID = ObjectID.Null;
                    }
                }
            }

            return info;
        }

        public Descriptor<T> FindResource()
        {
            return FindResource(SearchList);
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Re-search before notifying, so handlers read the value resolved for the new style.
        /// </summary>
        private void StylePropValueChanged(IPropertyBase sender, ValueChangedEventArgs e)
        {
            RemoveTargets();
            FindResource();
            DoResourceChanged();
        }

        /// <summary>
        /// The order matters. Old targets are detached first, then the search re-registers the
        /// targets of the new path, and only then are subscribers told.
        /// </summary>
        private void TargetChangedEvent(ObserverTarget sender)
        {
            RemoveTargets();
            FindResource();
            DoResourceChanged();
        }

        /// <summary>
        /// The found object changed in place, and the lookup path did not, so no re-search is
        /// needed.
        /// </summary>
        private void ValueChanged(IPropertyBase sender, ValueChangedEventArgs e)
        {
            DoResourceChanged();
        }

        public void DoResourceChanged()
        {
            if (m_ResourceChanged != null)
            {
                m_ResourceChanged(this);
            }
        }
        #endregion

        public override void Dirty()
        {
            base.Dirty();
        }
    }
    #endregion
    #endregion

    #region BasicLocator
    public class BasicLocator
    {
        public BasicLocator()
        {
        }
    }
    #endregion

    #region Usage
    /// <summary>
    /// Collects the descriptors used by one object ID. The list keeps duplicates, and Remove drops
    /// only the first matching entry.
    /// </summary>
    public class Usage
    {
        private readonly List<Descriptor> m_Resources;
        public Usage(ObjectID id)
        {
            m_Resources = new List<Descriptor>();
        }

        public List<Descriptor> Resources { get { return m_Resources; } }

        public void Add(Descriptor resource)
        {
            m_Resources.Add(resource);
        }

        public void Remove(Descriptor resource)
        {
            m_Resources.Remove(resource);
        }
    }
    #endregion
}

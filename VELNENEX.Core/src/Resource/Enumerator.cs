/*
 * Collects the resource objects of type T that the tools in a search list provide for a locator,
 * and keeps that result current. A search walks each tool's configuration along Location.ToolName,
 * can narrow to an entry keyed by a class ID, and gathers matching objects. If nothing matches, it
 * retries with each base type of Location.ClassID in turn. Each dictionary step registers an
 * observer target. When a target fires, the search reruns and ResourceChanged is raised; the event
 * is also raised when a found resource reports a child value change.
 */
using System;
using System.Collections.Generic;
using VELNENEX.Core.Attributes;
using VELNENEX.Core.Status.Exceptions;
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Resource
{
    public class Enumerator<T> : Descriptor where T : Object
    {
        #region Constructors

        public Enumerator(IManager manager, Locator location, IContainerProperty<ObjectID> searchList)
            : base(manager, location, searchList)
        {
        }

        #endregion

        /// <summary>
        /// Holds the matches gathered across all tools. The private FindResource clears this list
        /// before each run.
        /// </summary>
        private List<T> m_Values = new List<T>();
        /// <summary>
        /// Kept so that RemoveTargets can unhook TargetChangedEvent from each target before a
        /// rerun.
        /// </summary>
        private LinkedList<ObserverTarget> m_Targets = new LinkedList<ObserverTarget>();

        public delegate void ChangedEventHandler(Enumerator<T> sender);

        private event ChangedEventHandler m_ResourceChanged;
        /// <summary>
        /// If a handler's target is a repository Object, subscribing records that object's ObjectID
        /// with the manager as a user of this enumerator, and unsubscribing removes the record.
        /// Other handlers, including static ones, are added with no record.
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

        public override void Dirty()
        {
            base.Dirty();
        }

        public List<T> Values
        {
            get { return m_Values; }
        }

        /// <summary>
        /// True only for a non-null instance whose Values list has at least one entry; the search
        /// loop uses this as its test.
        /// </summary>
        public static implicit operator Boolean(Enumerator<T> desc)
        {
            return desc != null && desc.m_Values != null && desc.m_Values.Count > 0;
        }

        /// <summary>
        /// Ignores null and any target already in the list, so TargetChangedEvent is never attached
        /// twice to the same target.
        /// </summary>
        protected void AddTarget(ObserverTarget target)
        {
            if (target != null)
            {
                if (!m_Targets.Contains(target))
                {
                    m_Targets.AddLast(target);
                    target.TargetChanged += TargetChangedEvent;
                }
            }
        }

        protected void RemoveTargets()
        {
            foreach (ObserverTarget target in m_Targets)
            {
                target.TargetChanged -= TargetChangedEvent;
            }
            m_Targets.Clear();
        }

        /// <summary>
        /// Looks up memberName and casts the result, which gives null if the member is missing or
        /// of another type. The observation is registered whether or not the lookup succeeded.
        /// Observe receives the previous target and its result replaces it, so successive calls
        /// chain one target along the path.
        /// </summary>
        protected TResult _Locate<TResult>(Dictionary dictionary, string memberName, ref ObserverTarget target) where TResult : Object
        {
            TResult resultObject = dictionary._Locate(memberName, false) as TResult;
            ContainerObserverSite dictionaryObserver = DictionaryObserverSite.Create(dictionary);
            target = dictionaryObserver.Observe(memberName, target);
            AddTarget(target);
            return resultObject;
        }

        /// <summary>
        /// Walks every element except the last as a nested Dictionary, then resolves the last one
        /// as TResult. For the path {"a","b","c"}, "a" and "b" must each yield a Dictionary and "c"
        /// is returned. A missing step or an empty path gives null.
        /// </summary>
        protected Object _Locate<TResult>(Dictionary dictionary, string[] path, ref ObserverTarget target) where TResult : Object
        {
            for (int i = 0; dictionary != null && i < path.Length - 1; i++)
            {
                dictionary = _Locate<Dictionary>(dictionary, path[i], ref target);
            }
            if (dictionary != null && path.Length > 0)
            {
                return _Locate<TResult>(dictionary, path[path.Length - 1], ref target);
            }
            return null;
        }

        protected TResult GetConfiguration<TResult>(Tool tool, string[] configuration, ref ObserverTarget target) where TResult : Object
        {
            Dictionary toolConfigs = tool._Configuration;
            if (toolConfigs != null)
            {
                return _Locate<TResult>(toolConfigs, configuration, ref target) as TResult;
            }
            return null;
        }

        /// <summary>
        /// Returns null unless the ID is valid and the container is non-null. The ID is observed
        /// before the lookup, and the Value of the matching KeyValue is resolved in the repository.
        /// </summary>
        protected TResult FindKeyValue<TResult>(Dictionary container, ObjectID ID) where TResult : Object
        {
            if (ID.IsValid() && container != null)
            {
                ContainerObserverSite dictionaryObserver = DictionaryObserverSite.Create(container);
                ObserverTarget target = dictionaryObserver.Observe(ID, null);
                AddTarget(target);
                KeyValue KeyValue = dictionaryObserver.FindKeyValue(ID);
                if (KeyValue != null)
                {
                    return _Repository.TryGet<TResult>(KeyValue.Value);
                }
            }
            return null;
        }

        protected Enumerator<T> FindResource(Tool tool, ObjectID candidateClassID)
        {
            ObserverTarget target = null;
            // Resolves the dictionary at Location.ToolName under this tool. The target variable
            // carries the observation chain into the later steps.
            Dictionary container = GetConfiguration<Dictionary>(tool, Location.ToolName, ref target);
            // As in Descriptor, a class ID is a key below the configuration dictionary.
            if (candidateClassID.IsValid())
            {
                container = FindKeyValue<Dictionary>(container, candidateClassID);
            }
            // A null container, caused by a missing path step or a missing class ID entry, adds
            // nothing to Values for this tool.
            if (container != null)
            {
                ContainerObserverSite dictionaryObserver = DictionaryObserverSite.Create(container);
                // With a resource class ID, the container is watched for instances of that class
                // and objects are filtered with _IsInstanceOf. Without one, it is watched for T
                // and every object that resolves as T is kept.
                if (Location.ResourceClassID.IsValid())
                {
                    target = dictionaryObserver.ObserveInstance(Location.ResourceClassID, target);
                }
                else
                {
                    target = dictionaryObserver.Observe(typeof(T), target);
                }
                AddTarget(target);
                // IDs that do not resolve to T are skipped. Each kept resource gets
                // _ResourceObjectChanged attached, so its own changes raise ResourceChanged.
                foreach (ObjectID ID in container.Objects)
                {
                    T resource = _Repository.TryGet<T>(ID);
                    if (resource != null)
                    {
                        if (Location.ResourceClassID.IsValid())
                        {
                            if (resource._IsInstanceOf(Location.ResourceClassID))
                            {
                                m_Values.Add(resource);
                                resource._ObjectProperty.ChildValueChanged += _ResourceObjectChanged;
                            }
                        }
                        else
                        {
                            m_Values.Add(resource);
                            resource._ObjectProperty.ChildValueChanged += _ResourceObjectChanged;
                        }
                    }
                }
            }
            return this;
        }

        /// <summary>
        /// Appends the matches from every ID that resolves to a Tool. A null list leaves Values as
        /// it is.
        /// </summary>
        protected Enumerator<T> FindResource(IContainerProperty<ObjectID> searchList, ObjectID candidateClassID)
        {
            if (searchList != null)
            {
                for (int i = 0; i < searchList.Count; i++)
                {
                    Tool tool = _Repository.TryGet<Tool>(searchList[i]);
                    if (tool != null)
                    {
                        FindResource(tool, candidateClassID);
                    }
                }
            }
            return this;
        }

        private Enumerator<T> FindResource(IContainerProperty<ObjectID> searchList)
        {
            IRepository repository = this._Repository;
            foreach (T resource in m_Values)
            {
                resource._ObjectProperty.ChildValueChanged -= _ResourceObjectChanged;
            }
            m_Values.Clear();
            ObjectID candidateClassID = Location.ClassID;
            Enumerator<T> resourceFound = FindResource(searchList, candidateClassID);
            // The call returns this, so the test reads the implicit operator: whether anything was
            // collected. Example: ClassID C with base B finds nothing for C, so B is tried next.
            // If B also fails, the loop continues with B's base, and it stops once the candidate
            // is no longer valid.
            if (!resourceFound && candidateClassID.IsValid())
            {
                VELNENEX.Core.Types.ObjectType candidateClass = repository.TryGet<VELNENEX.Core.Types.ObjectType>(candidateClassID);
                if (candidateClass != null)
                {
                    candidateClassID = candidateClass.BaseType;
                }
                else
                {
                    candidateClassID = ObjectID.Null;
                }
                while (!resourceFound && candidateClassID.IsValid())
                {
                    resourceFound = FindResource(searchList, candidateClassID);
                    if (!resourceFound)
                    {
                        candidateClass = repository.TryGet<VELNENEX.Core.Types.ObjectType>(candidateClassID);
                        if (candidateClass != null)
                        {
                            candidateClassID = candidateClass.BaseType;
                        }
                        else
                        {
                            candidateClassID = ObjectID.Null;
                        }
                    }
                }
            }
            return resourceFound;
        }

        /// <summary>
        /// Does not drop the existing observer targets itself; TargetChangedEvent calls
        /// RemoveTargets before calling this.
        /// </summary>
        public Enumerator<T> FindResource()
        {
            return FindResource(SearchList);
        }

        private void _ResourceObjectChanged(IPropertyBase sender, ValueChangedEventArgs e)
        {
            DoResourceChanged();
        }

        private void StylePropValueChanged(IPropertyBase sender, ValueChangedEventArgs e)
        {
            RemoveTargets();
            FindResource();
            DoResourceChanged();
        }

        /// <summary>
        /// The order is needed: old targets are detached, then Values and the targets are rebuilt,
        /// and only then are subscribers notified, so they see the new matches.
        /// </summary>
        private void TargetChangedEvent(ObserverTarget sender)
        {
            RemoveTargets();
            FindResource();
            DoResourceChanged();
        }

        private void ValueChanged(IPropertyBase sender, ValueChangedEventArgs e)
        {
            DoResourceChanged();
        }

        /// <summary>
        /// Passes this enumerator as the sender, and does nothing when no handler is attached.
        /// </summary>
        public void DoResourceChanged()
        {
            if (m_ResourceChanged != null)
            {
                m_ResourceChanged(this);
            }
        }
    }
}

/*
 * Builds and caches a tree of Node objects that shows which repository objects under a root pass a
 * class or instance filter. Reading Member starts at Root and walks recursively through Dictionary
 * objects. It keeps leaves that pass IsMember, and keeps dictionary nodes that either have kept
 * children or pass the filter themselves. During the walk it subscribes to ValueAdded on each
 * dictionary's object container, and MemberChanged fires when a matching object is later added.
 * Instances from Create are shared through a static cache and reset themselves on that event, so
 * the next Member read rebuilds the tree.
 */
using System;
using System.Collections.Generic;
using VELNENEX.Core.Types;

namespace VELNENEX.Core
{
    public class HierarchyMember
    {
        /// <summary>
        /// Cached result tree; null means the next Member read must rebuild it.
        /// </summary>
        private Node m_Member;
        private IRepository m_Repository;
        private ObjectID m_Root;
        /// <summary>
        /// Resolved lazily from m_ClassFilterID through the repository; setting ClassFilterID
        /// clears it so a type resolved from an old ID is not kept.
        /// </summary>
        private ComplexType m_ClassFilter;
        private ObjectID m_ClassFilterID;
        /// <summary>
        /// Resolved lazily from m_InstanceFilterID; setting InstanceFilterID clears it in the same
        /// way.
        /// </summary>
        private ComplexType m_InstanceFilter;
        private ObjectID m_InstanceFilterID;
        private MemberTestDelegate m_MemberTest;
        private ComplexType m_DictionaryType;

        /// <summary>
        /// Shared by all instances and never pruned. It is keyed only by root and the two filter
        /// IDs, so the repository passed to Create is not part of the identity: a cache hit returns
        /// the instance with the repository it was first created with.
        /// </summary>
        private static Dictionary<HierarchyMemberKey, HierarchyMember> s_HierarchyMemberCache = new Dictionary<HierarchyMemberKey, HierarchyMember>();

        /// <summary>
        /// Value key for the cache; two keys are equal when all three IDs compare equal with ==.
        /// </summary>
        private class HierarchyMemberKey
        {
            private ObjectID m_Root;
            private ObjectID m_ClassFilter;
            private ObjectID m_InstanceFilter;

            public HierarchyMemberKey(ObjectID root, ObjectID classFilter, ObjectID instanceFilter)
            {
                m_Root = root;
                m_ClassFilter = classFilter;
                m_InstanceFilter = instanceFilter;
            }

            public HierarchyMemberKey(HierarchyMember hm)
            {
                m_Root = hm.Root;
                m_ClassFilter = hm.ClassFilterID;
                m_InstanceFilter = hm.InstanceFilterID;
            }

            /// <summary>
            /// Weights each ID's hash by a different large constant, so the same IDs in different
            /// positions (root versus filter) usually give different hashes.
            /// </summary>
            public override int GetHashCode()
            {
                int hashCode = 0;
                hashCode += 1000000007 * m_Root.GetHashCode();
                hashCode += 1000000009 * m_ClassFilter.GetHashCode();
                hashCode += 1000000021 * m_InstanceFilter.GetHashCode();
                return hashCode;
            }

            public override bool Equals(object obj)
            {
                HierarchyMemberKey other = obj as HierarchyMemberKey;

                if (other == null)
                    return (false);

                return (m_Root == other.m_Root && m_ClassFilter == other.m_ClassFilter && m_InstanceFilter == other.m_InstanceFilter);
            }
        }

        /// <summary>
        /// Leaves every field empty; with no repository the filter properties never resolve, so
        /// IsMember is false for any candidate.
        /// </summary>
        public HierarchyMember()
        {
            m_Member = null;
            m_Repository = null;
            m_Root = ObjectID.Null;
            m_ClassFilter = null;
            this.ClassFilterID = ObjectID.Null;
            m_InstanceFilter = null;
            this.InstanceFilterID = ObjectID.Null;
            this.m_MemberTest = null;
            this.m_DictionaryType = null;
        }

        /// <summary>
        /// The filter IDs are set through their property setters, so the resolved filter types
        /// start empty and load on first use. The repository must not be null, because the
        /// dictionary class is looked up here.
        /// </summary>
        public HierarchyMember(IRepository repository, ObjectID root, ObjectID classFilter, ObjectID instanceFilter, MemberTestDelegate memberTest)
        {
            m_Member = null;
            m_Repository = repository;
            m_Root = root;
            m_ClassFilter = null;
            this.ClassFilterID = classFilter;
            m_InstanceFilter = null;
            this.InstanceFilterID = instanceFilter;
            this.m_MemberTest = memberTest;

            this.m_DictionaryType = repository.tryGet<ComplexType>(Standard.DictionaryClassID);
        }

        /// <summary>
        /// Instance-only filter: the class filter ID is Null, so IsMember falls through to the
        /// instance test.
        /// </summary>
        public HierarchyMember(IRepository repository, ObjectID root, ObjectID instanceFilter, MemberTestDelegate memberTest)
            : this(repository, root, ObjectID.Null, instanceFilter, memberTest)
        { }

        public HierarchyMember(IRepository repository, ObjectID root, ObjectID classFilter, ObjectID instanceFilter)
            : this(repository, root, classFilter, instanceFilter, null)
        { }

        /// <summary>
        /// Returns the shared instance for these root and filter IDs, creating and caching it on
        /// the first request. A new instance is wired to CacheMemberChanged so that its tree is
        /// dropped when a matching object is added.
        /// </summary>
        public static HierarchyMember Create(IRepository repository, ObjectID root, ObjectID classFilter, ObjectID instanceFilter)
        {
            HierarchyMember hm;
            HierarchyMemberKey key = new HierarchyMemberKey(root, classFilter, instanceFilter);
            bool found = s_HierarchyMemberCache.TryGetValue(key, out hm);
            if (!found)
            {
                hm = new HierarchyMember(repository, root, classFilter, instanceFilter);

                hm.MemberChanged += new MemberChangedDelegate(CacheMemberChanged);

                s_HierarchyMemberCache.Add(key, hm);
            }

            return (hm);
        }

        /// <summary>
        /// Drops the sender's cached tree and its container subscriptions; the next Member read
        /// rebuilds both.
        /// </summary>
        private static void CacheMemberChanged(HierarchyMember sender, EventArgs e)
        {
            Console.WriteLine("INFO:  (HierarchyMember.CacheMemberChanged)");
            sender.ResetMember();
        }

        /// <summary>
        /// Leaf node. Childs returns one static empty list shared by every leaf, so children are
        /// only added through ComplexNode, which owns its own list.
        /// </summary>
        public class Node
        {
            public ObjectID ID;
            public string Name;

            public Node(ObjectID id, string name)
            {
                this.ID = id;
                this.Name = name;
            }

            public virtual List<Node> Childs
            {
                get { return (m_EmptyChilds); }
            }
        }

        /// <summary>
        /// Node for a dictionary; it owns its child list and shows its name as its string form.
        /// </summary>
        public class ComplexNode : Node
        {
            private List<Node> m_Childs;

            public ComplexNode(ObjectID id, string name) : base(id, name)
            {
                this.m_Childs = new List<Node>();
            }

            public override List<Node> Childs
            {
                get { return (this.m_Childs); }
            }

            public override string ToString()
            {
                return (this.Name);
            }
        }

        private static List<Node> m_EmptyChilds = new List<Node>(0);

        /// <summary>
        /// Built lazily: on the first read, or after a reset, old container subscriptions are
        /// removed before Collect walks from Root. The result is null when nothing under Root
        /// matches.
        /// </summary>
        public Node Member
        {
            get
            {
                if (m_Member == null)
                {
                    this.ResetMember();
                    m_Member = this.Collect();
                }

                return (m_Member);
            }
            private set { m_Member = value; }
        }

        public IRepository Repository
        {
            get { return (this.m_Repository); }
            set { m_Repository = value; }
        }

        public ObjectID Root
        {
            get { return (this.m_Root); }
            set { this.m_Root = value; }
        }

        /// <summary>
        /// Resolved only when a repository is set and the ID is valid; if the lookup returns null,
        /// it is tried again on every access.
        /// </summary>
        private ComplexType ClassFilter
        {
            get
            {
                if (m_ClassFilter == null && this.m_Repository != null && this.m_ClassFilterID.IsValid())
                    this.m_ClassFilter = this.m_Repository.tryGet<ComplexType>(this.m_ClassFilterID);
                return (m_ClassFilter);
            }
            set { m_ClassFilter = value; }
        }

        private ObjectID ClassFilterID
        {
            get { return (this.m_ClassFilterID); }
            set 
            {
                this.m_ClassFilterID = value;
                this.ClassFilter = null; 
            }
        }

        private ComplexType InstanceFilter
        {
            get
            {
                if (m_InstanceFilter == null && this.m_Repository != null && this.m_InstanceFilterID.IsValid())
                    this.m_InstanceFilter = this.m_Repository.tryGet<ComplexType>(this.m_InstanceFilterID);
                return (m_InstanceFilter);
            }
            set { m_InstanceFilter = value; }
        }

        private ObjectID InstanceFilterID
        {
            get { return (this.m_InstanceFilterID); }
            set
            {
                this.m_InstanceFilterID = value;
                this.InstanceFilter = null;
            }
        }

        public MemberTestDelegate MemberTest
        {
            get { return m_MemberTest; }
            set { m_MemberTest = value; }
        }

        public delegate void MemberChangedDelegate(HierarchyMember sender, EventArgs e);

        public event MemberChangedDelegate MemberChanged;

        public delegate bool MemberTestDelegate(ComplexType filter, Object candidate);

        /// <summary>
        /// A resolved class filter takes precedence: only ComplexType candidates that are
        /// subclasses of it match, and the instance filter is ignored. Otherwise the instance
        /// filter decides. With neither filter resolved, or with a null candidate, the result is
        /// false.
        /// </summary>
        private bool IsMember(Object candidate)
        {
            bool isMember = false;
            if (this.ClassFilter != null)
            {
                ComplexType ct = candidate as ComplexType;
                if (ct != null)
                {
                    isMember = ct.IsSubclassOf(this.ClassFilter);
                }
            }
            else if (this.InstanceFilter != null)
            {
                if (candidate != null)
                    isMember = candidate.IsInstanceOf(this.InstanceFilter);
            }

            return isMember;
        }

        /// <summary>
        /// Acts as a set of IDs already walked in one Collect pass. It stops cycles, and an object
        /// reached by two paths appears only under the first.
        /// </summary>
        Dictionary<ObjectID, bool> Visited = new Dictionary<ObjectID, bool>(128);

        private Node Collect()
        {
            // Cleared before each walk so that a rebuild sees every object again.
            Visited.Clear();
            return (this.Collect(this.Root));
        }

        private Node Collect(ObjectID currObject)
        {
            Node node;
            // An ID already visited yields null, so it is not added to the tree twice.
            if (!this.Visited.ContainsKey(currObject))
            {
                this.Visited.Add(currObject, true);
                // A missing header leaves obj null, which is not a Dictionary and fails IsMember,
                // so the result is null.
                Object obj = this.Repository.TryGetHeader<Object>(currObject);
                Dictionary dict = obj as Dictionary;
                if (dict != null)   // not just an 'Object'
                {
                    node = this.CollectFromDict(dict);
                }
                else
                {
                    if (this.IsMember(obj))
                    {
                        node = new Node(obj.ObjectID, obj.Name);
                    }
                    else
                        node = null;
                }
            }
            else
                node = null;
            return node;
        }

        private Node CollectFromDict(Dictionary dict)
        {
            // Preloads the dictionary's contents only when it holds more than one object.
            if (dict.Objects.Count > 1)
                this.Repository.Preload(dict.ObjectID);
            // Records the container so ResetMember can later unsubscribe the handler added on the
            // next line.
            this.m_ValueAddEventHandler.Add(dict._prop_Objects);
            dict._prop_Objects.ValueAdded += new ValueAddEventHandler(dict__prop_Objects_ValueAdded);
            Node node = new ComplexNode(dict.ObjectID, dict.Name);
            foreach (IValueProperty<ObjectID> elem in dict.Objects._Value)
            {
                Object obj = this.Repository.TryGetHeader<Object>(elem.Value);
                // An element is followed only if its header exists and it has no parent, is its
                // own parent, or has this dictionary as parent. Objects owned by another parent
                // are skipped here and appear under their owner.
                if (obj != null && !(obj.Parent != ObjectID.Null && obj.Parent != obj.ObjectID && obj.Parent != dict.ObjectID))
                {
                    Node elemNode = this.Collect(elem.Value);
                    if (elemNode != null)
                    {
                        node.Childs.Add(elemNode);
                    }
                }
            }
            // A dictionary with no kept children survives only if it passes the filter itself; for
            // example, an empty dictionary that fails the class or instance test is dropped.
            if (node.Childs.Count <= 0 && !this.IsMember(dict))
                node = null;
            return node;
        }

        private List<IContainerBase> m_ValueAddEventHandler = new List<IContainerBase>();

        /// <summary>
        /// Same shape as CollectFromDict, but walks the object's distinguished property as a
        /// container of IDs; returns null when that property is not such a container.
        /// </summary>
        private Node CollectFromContainer(Object obj)
        {
            Node res;
            IContainerProperty<ObjectID> cont = obj._DistinguishedProperty as IContainerProperty<ObjectID>;
            if (cont != null)
            {
                if (cont.Count > 1)
                    this.Repository.Preload(obj.ObjectID);
                this.m_ValueAddEventHandler.Add(cont);
                cont.ValueAdded += new ValueAddEventHandler(dict__prop_Objects_ValueAdded);
                Node node = new ComplexNode(obj.ObjectID, obj.Name);
                foreach (ObjectID elem in cont)
                {
                    Node elemNode = this.Collect(elem);
                    if (elemNode != null)
                    {
                        node.Childs.Add(elemNode);
                    }
                }
                if (node.Childs.Count <= 0 && !this.IsMember(obj))
                    node = null;
                res = node;
            }
            else
                res = null;
            return res;
        }

        /// <summary>
        /// Removing a newly created delegate works because delegate equality compares target and
        /// method. Clearing m_Member forces the next Member read to rebuild.
        /// </summary>
        private void ResetMember()
        {
            foreach (var cont in this.m_ValueAddEventHandler)
                cont.ValueAdded -= new ValueAddEventHandler(this.dict__prop_Objects_ValueAdded);
            this.m_ValueAddEventHandler.Clear();
            this.m_Member = null;
        }

        /// <summary>
        /// After unsubscribing from containers, returns every field to the empty state the
        /// parameterless constructor sets.
        /// </summary>
        private void Clear()
        {
            ResetMember();
            this.Repository = null;
            this.Root = ObjectID.Null;
            this.m_ClassFilter = null;
            this.ClassFilterID = ObjectID.Null;
            this.m_InstanceFilter = null;
            this.InstanceFilterID = ObjectID.Null;
            this.m_MemberTest = null;
            this.m_DictionaryType = null;
        }

        /// <summary>
        /// Does nothing unless MemberChanged has subscribers. It looks up the object at the added
        /// index in the sender container and raises MemberChanged, with null event args, only if
        /// that object passes IsMember. Additions that don't match leave the cached tree as it is.
        /// </summary>
        private void dict__prop_Objects_ValueAdded(object sender, ValueAddedEventArgs e)
        {
            if (this.MemberChanged != null)
            {
                var cont = sender as IContainerProperty<ObjectID>;
                Object obj;
                if (cont != null)
                {
                    var ch = cont.Property(e.NewIndex) as IValueProperty<ObjectID>;
                    obj = this.Repository.tryGet<Object>(ch.Value);
                }
                else
                    obj = null;
                if (this.IsMember(obj))
                {
                    Console.WriteLine("INFO: {0}: Object added to Dict: {1}",
                                      "HierarchyMember",
                                      (sender as IPropertyBase)._This.Name);
                    this.MemberChanged(this, null);
                }
            }
        }

    }
}

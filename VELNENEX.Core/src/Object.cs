/*
 * Models a repository object: a complex value whose header fields (class, parent, group, ACL,
 * name, dates, inactive, flag list) are properties created on first access. Tree navigation
 * follows Parent IDs through repository header lookups, mostly with visited-ID sets that stop on
 * cycles, and an object whose Parent is its own ID marks the top of a subtree. The ACL object is
 * resolved lazily and cached until the ACL field changes, which notifies _AccessChanged
 * subscribers and recorded dependence targets. The frozen state lives both as a bit in m_Flags and
 * as an entry in the ObjectFlags container, kept in step by an observer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Tools.General;

namespace VELNENEX.Core
{
    /// <summary>
    /// Identity is held in m_ObjectID, while every other header value is read and written through a
    /// property object created under a fixed field ID.
    /// </summary>
    public class Object : ComplexValue, INameProvider, IObjectIDProvider
    {
        /// <summary>
        /// Logging facility.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static bool _DontParseExpressions = false;

        #region Dynamické vlastnosti

        private ObjectID m_ObjectID;                // Identifikátor objektu
        private ACL m_ACL = null;                   // Řídící objekt přístupových práv
        /// <summary>
        /// Non-null once _ACL has subscribed to _prop_ACL.ValueChanged, which keeps that
        /// subscription from being made twice.
        /// </summary>
        private ValueChangedEventHandler m_ACL_ValueChanged = null; 
        /// <summary>
        /// Handler currently attached to the cached ACL's Changed event; null means no such
        /// subscription, which lets the event's add accessor attach one.
        /// </summary>
        private ACL.ChangedEventHandler m_ACL_Changed = null; 
        public delegate void AccessChangedEventHandler(IObjectProperty sender);
        /// <summary>
        /// Adding a handler first resolves _ACL and, if no handler is attached to that ACL yet,
        /// subscribes Acl_Changed so edits inside the ACL object reach subscribers; removing only
        /// drops the handler from m_AccessChanged. If _ACL resolves to null at add time, no ACL
        /// subscription is made.
        /// </summary>
        public event AccessChangedEventHandler _AccessChanged
        {
            add
            {
                ACL acl = _ACL;
                if (acl != null && m_ACL_Changed == null)
                {
                    m_ACL_Changed = new ACL.ChangedEventHandler(Acl_Changed);
                    acl.Changed += m_ACL_Changed;
                }
                m_AccessChanged += value;
            }
            remove
            {
                m_AccessChanged -= value;
            }
        }
        /// <summary>
        /// Backing multicast delegate; it is null when nobody has subscribed, which
        /// DoAccessChangedEvent checks before invoking it.
        /// </summary>
        private event AccessChangedEventHandler m_AccessChanged;
        /// <summary>
        /// Dependence targets that asked for readability or writeability; DoAccessChangedEvent
        /// re-evaluates them when access may have changed.
        /// </summary>
        private InterestedTargets m_AccessChangedTargets;
        /// <summary>
        /// Bit set: the low three bits (mask 0x0007) form the persistent group, and bits from
        /// 0x0100 upward mark modification, loading and forced states, so test bits with masks
        /// rather than comparing to single members.
        /// </summary>
        [Flags]
        public enum _ObjectFlags : ushort
        {
            // Public flags
            Empty = 0,
            mHeaderPresent = 0x0001,
            mBodyPresent = 0x0002,
            /// <summary>
            /// Union of header and body presence, 0x0001 | 0x0002.
            /// </summary>
            mObjectPresent = 0x0003,
            mFrozen = 0x0004,                       // Objekt je zmrazen (pouze Persistent flags)

            // Private flags
            mPersistentFlags = 0x0007,              // Pro zjištění, jestli existují nějaké PersistentFlags
            mSerialize = 0x0004,                    // Objekt bude serializován
            mModified = 0x0100,                     // Objekt je modifikován
            mHeaderLoading = 0x0200,                // Objekt právě probíhá načítání hlavičky
            mBodyLoading = 0x0400,                  // Objekt právě probíhá načítání těla
            /// <summary>
            /// 0x0200 | 0x0400 = 0x0600, set while either part is loading from the database.
            /// </summary>
            mDBLoading = mHeaderLoading | mBodyLoading,    // Objekt právě probíhá načítání z databáze
            mXMLoading = 0x0800,                    // Objekt právě probíhá načítání z XML
            /// <summary>
            /// 0x0600 | 0x0800 = 0x0E00, covering any kind of loading.
            /// </summary>
            mLoading = mDBLoading | mXMLoading,     // Objekt právě probíhá načítání
            mForceModified = 0x1000,                // Objekt je vždy (force)Modified
            mForceFrozen = 0x2000,                  // Objekt je vždy Frozen
        } // Objekty mohou mít různé stavy jako například Modifikováno, Zmrzlé atd

        /// <summary>
        /// Runtime copy of the state bits; only mFrozen is resynchronised from the ObjectFlags
        /// container, the other bits change only through _Flags and the force properties.
        /// </summary>
        private _ObjectFlags m_Flags = _ObjectFlags.Empty;

        #endregion Dynamické vlastnosti

        #region Konstruktory a konfigurace

        /// <summary>
        /// Parameterless form for construction inside this assembly; the public constructor passes
        /// the owning property to ComplexValue.
        /// </summary>
        internal Object()
            : base()
        {
        }

        public Object(IComplexProperty parent)
            : base(parent)
        {
        }

        
        /// <summary>
        /// After base initialisation, an object implementing ICapped makes itself its own parent;
        /// RelativePath, myToolID and the parent searches treat such a self-parent as the top of a
        /// subtree.
        /// </summary>
        public override void _Initialize()
        {
            base._Initialize();

            if (this is ICapped)
            {
                _prop_Parent._Value = ObjectID;
            }
        }

        /// <summary>
        /// Metoda vyvolaná všem pohledům v systému před vytvořením objektu.
        /// Všechny potomci musí toto volání přeposlat rodičovské metodě.
        /// </summary>
        public override void _Creating(ComplexValue._CreateReason reason)
        {
            // Adds no behaviour of its own; all work happens in ComplexValue._Creating.
            base._Creating(reason);
        }


        /// <summary>
        /// One-shot handler: it unsubscribes itself before logging, so it fires once for each time
        /// it is attached to the name property.
        /// </summary>
        void _Creating_Name_ValueChanged(IPropertyBase sender, ValueChangedEventArgs e)
        {
            _prop_Name.ValueChanged -= _Creating_Name_ValueChanged;
            Log.Info(string.Format("(Object._Creating) Name: {0}  ID: {1}", Name, ObjectID));
        }
        #endregion Konstruktory a konfigurace

        /// <summary>
        /// Answers whether a field ID is one of the nine entries in HeaderFieldIDs; any other ID
        /// gives false.
        /// </summary>
        public static bool _IsHeaderField(Guid fieldID)
        {
            return HeaderFieldIDs.Contains(fieldID);
        }

        #region Dědičné members

        public ObjectID ObjectID
        {
            get { return m_ObjectID; }
            // Only code in this assembly can change the identity.
            internal set { m_ObjectID = value; }
        }

        public IObjectProperty _ObjectProperty
        {
            // Null when the owning property does not implement IObjectProperty.
            get { return _Property as IObjectProperty; }
        }

        /// <summary>
        /// Defaults to the object's own class; overrides may report another class.
        /// </summary>
        public virtual ObjectID ReportBaseClass
        {
            get { return Class; }
        }

        /// <summary>
        /// The default only logs a warning naming the type; it pairs with _CanExportCS, which
        /// returns false here.
        /// </summary>
        public virtual void _ExportCS(string outputPath)
        {
            Log.Warn("CS Export not implemented for Type: " + _ComplexType.Name);
        }

        public virtual bool _CanExportCS()
        {
            return false;
        }

        /// <summary>
        /// Hook after an import; the base does nothing, so overrides need not call it.
        /// </summary>
        public virtual void _CompleteOAimport(ImportOAContext context)
        {
            // Do nothing
        }

        #endregion Dědičné members

        #region Skupina

        /// <summary>
        /// The valid Group ID, else the object's own ID, so an ungrouped object acts as a group of
        /// one; _GroupLeader computes the same value.
        /// </summary>
        public ObjectID _GroupID
        {
            get
            {
                if (Group.IsValid())
                {
                    return Group;
                }
                else
                {
                    return ObjectID;
                }
            }
        }

        /// <summary>
        /// True when the object has no valid group or is the group itself; for example Group ==
        /// ObjectID gives true, while Group pointing at another object gives false.
        /// </summary>
        public bool _IsGroupLeader
        {
            get
            {
                return !Group.IsValid() || Group == ObjectID;
            }
        }

        public ObjectID _GroupLeader
        {
            get
            {
                if (Group.IsValid())
                {
                    return Group;
                }
                else
                {
                    return ObjectID;
                }
            }
        }

        /// <summary>
        /// Reads Group through the dependence target so the caller is tracked against its changes,
        /// then asks the repository's group manager for the named member of that group.
        /// </summary>
        public Object _GroupMember(IDependenceTarget target, string name)
        {
            IGroupManager groupManager = GroupManager.GetGroupManager(_Repository);
            ObjectID groupID = _prop_Group.GetValue(target);
            Object result = groupManager.FindMember(target, groupID, name);
            return result;
        }

        /// <summary>
        /// Delegates to the repository's group manager; name defaults to null.
        /// </summary>
        public bool _ShowGroupMember(ObjectID groupID, string name = null)
        {
            IGroupManager groupManager = GroupManager.GetGroupManager(_Repository);
            return groupManager.ShowGroupMember(groupID, name);
        }

        #endregion Skupina

        #region Přístupová práva

        /// <summary>
        /// Lazily resolves the ACL object from the ACL field ID and caches it. The first resolution
        /// also subscribes ACL_ValueChanged, so a later change of the field clears the cache. When
        /// the lookup yields null, nothing is cached and the next read tries again.
        /// </summary>
        public ACL _ACL
        {
            get
            {
                if (m_ACL == null)
                {
                    m_ACL = _Repository.TryGet<ACL>(ACL);
                    if (m_ACL_ValueChanged == null)
                    {
                        m_ACL_ValueChanged = ACL_ValueChanged;
                        _prop_ACL.ValueChanged += m_ACL_ValueChanged;
                    }
                }
                return m_ACL;
            }
        }


        /// <summary>
        /// Runs when the ACL field changes: detaches Acl_Changed from the old ACL, drops the cache
        /// so the next _ACL read resolves the new ID, and notifies listeners. Clearing
        /// m_ACL_Changed lets the next handler added to _AccessChanged subscribe to the new ACL.
        /// </summary>
        private void ACL_ValueChanged(IPropertyBase sender, ValueChangedEventArgs e)
        {
            if (m_ACL != null && m_ACL_Changed != null)
            {
                m_ACL.Changed -= m_ACL_Changed;
                m_ACL_Changed = null;
            }
            m_ACL = null;
            DoAccessChangedEvent();
        }

        /// <summary>
        /// Forwards edits made inside the currently cached ACL object.
        /// </summary>
        void Acl_Changed(ACL sender)
        {
            DoAccessChangedEvent();
        }

        /// <summary>
        /// Raises the event with this object's property first, then re-evaluates the targets
        /// recorded by _func_IsReadable and _func_IsWriteable.
        /// </summary>
        protected void DoAccessChangedEvent()
        {
            if (m_AccessChanged != null)
            {
                m_AccessChanged(_Property as IObjectProperty);
            }
            m_AccessChangedTargets.Evaluate();
        }

        #endregion Přístupová práva

        #region Parent

        /// <summary>
        /// Makes Parent agree with myParentID. If Parent already equals it, nothing changes.
        /// Otherwise the current parent's ancestors are walked, and if any ancestor's Parent is
        /// myParentID, Parent moves straight up to it: this-&gt;A-&gt;P with expected P becomes
        /// this-&gt;P. Failing that, a parent that really holds this object (_CheckMyParent) is
        /// kept: false is returned when allowexternalparent is set, otherwise only a warning is
        /// logged. Any other, unknown or empty parent is overwritten, and true is returned.
        /// </summary>
        public virtual bool _CheckParent(ObjectID myParentID, bool allowexternalparent = false)
        {
            string prefix = _ComplexType.Name + "[" + Name+"]";
            if (Parent.IsValid())
            {
                if (Parent.Equals(myParentID))
                {
                    return true;
                }

                Object parent = _Repository.TryGetObject(Parent)?.ObjectValue;
                bool wasValid = false;
                // Visited IDs stop the ancestor walk when the parent chain loops.
                HashSet<ObjectID> usedIDs = new HashSet<ObjectID>();
                while (parent != null)
                {
                    // Examines the parent of the object just loaded, so the first check is on this
                    // object's grandparent; the direct parent was compared above.
                    ObjectID currentParentID = parent.Parent;
                    if (usedIDs.Contains(currentParentID))
                    {
                        break;
                    }
                    else if (currentParentID.Equals(myParentID))
                    {
                        Parent = myParentID;
                        wasValid = true;
                        break;
                    }
                    else
                    {
                        usedIDs.Add(currentParentID);
                        parent = _Repository.TryGetObject(currentParentID)?.ObjectValue;
                    }
                }
                usedIDs.Clear();

                if (wasValid)
                {
                    return true;
                }

                // No ancestor matched, so the direct parent is loaded again to decide between
                // keeping and replacing it.
                parent = _Repository.TryGetObject(Parent)?.ObjectValue;
                if (parent != null)
                {
                    // A parent that lists this object in one of its own fields is an external
                    // owner and is not replaced automatically.
                    if (_CheckMyParent())
                    {
                        if (allowexternalparent)
                        {
                            return false;
                        }
                        else
                        {
                            Log.Warn(prefix + " has wrong external parent " + parent.FullPath() + ", has to be changed manually");
                        }
                    }
                    else
                    {
                        Log.Warn(prefix + " has wrong parent " + parent.FullPath() + ", will be changed automatically");
                        Parent = myParentID;
                    }
                }
                else
                {
                    Log.Warn(string.Format("{0} has wrong unknown parent {1}, will be changed automatically", prefix, Parent));
                    Parent = myParentID;
                }
            }
            else
            {
                // An invalid Parent is replaced without any further checks.
                Log.Warn("device has empty parent, will be changed automatically");
                Parent = myParentID;
            }
            return true;
        }

        /// <summary>
        /// Forces the ACL field to mainACLID without logging, and the Group field to mainGroupID
        /// with a warning when it was empty or pointed elsewhere; a group already equal to
        /// mainGroupID is left as is. The warning names a wrong group by its path when it loads,
        /// otherwise by ID.
        /// </summary>
        public virtual void _CheckACLandGroup(ObjectID mainACLID, ObjectID mainGroupID)
        {
            if (!ACL.Equals(mainACLID))
            {
                ACL = mainACLID;
            }

            string prefix = _ComplexType.Name + "[" + Name + "]";
            if (Group.IsValid())
            {
                if (!Group.Equals(mainGroupID))
                {
                    IObjectProperty group = _Repository.TryGetObject(Group);
                    if (group != null)
                    {
                        Log.Warn(prefix + " has wrong Group " + group.ObjectValue.FullPath() + ", will be changed automatically");
                    }
                    else
                    {
                        Log.Warn(string.Format("{0} has wrong unknown Group {1}, will be changed automatically", prefix, Group));
                    }

                    Group = mainGroupID;
                }
            }
            else
            {
                Log.Warn(prefix + " has empty Group, will be changed automatically");
                Group = mainGroupID;
            }
        }

        #endregion Parent

        #region Stavové flagy

        /// <summary>
        /// Raw bit set; assigning replaces all bits at once and does not touch the ObjectFlags
        /// container.
        /// </summary>
        public _ObjectFlags _Flags
        {
            get { return m_Flags; }
            internal set { m_Flags = value; }
        }

        /// <summary>
        /// Getter and setter first attach the container observer, which also refreshes mFrozen from
        /// the container, so the bit test never relies on a value older than the ObjectFlags list.
        /// Either mFrozen or mForceFrozen makes the object read as frozen.
        /// </summary>
        public bool _IsFrozen
        {
            get 
            {
                _SetupObjectFlagsObserver();
                return (m_Flags & (_ObjectFlags.mFrozen | _ObjectFlags.mForceFrozen)) != 0; 
            }
            set
            {
                _SetupObjectFlagsObserver();
                // Setting true appends one Frozen entry only if the bit was clear; setting false
                // clears only mFrozen, so with _ForceFrozen on the getter still returns true.
                if (value)
                {
                    if ((m_Flags & _ObjectFlags.mFrozen) == 0)
                    {
                        m_Flags |= _ObjectFlags.mFrozen;
                        _prop_ObjectFlags.Append(ObjectFlag._ClassID, ObjectFlag.Frozen);
                    }
                }
                else
                {
                    if ((m_Flags & _ObjectFlags.mFrozen) != 0)
                    {
                        m_Flags &= ~_ObjectFlags.mFrozen;
                        // Walks backwards so removing index i leaves the indices still to visit
                        // unchanged, and removes every Frozen entry, duplicates included.
                        for (int i = ObjectFlags.Count - 1; i >= 0; i--)
                        {
                            if (ObjectFlags[i] == ObjectFlag.Frozen)
                            {
                                ObjectFlags.Remove(i);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runtime-only override: it changes m_Flags alone, never the ObjectFlags container, and
        /// _AnalyzeObjectFlags leaves it untouched.
        /// </summary>
        public bool _ForceFrozen
        {
            get { return (_Flags & _ObjectFlags.mForceFrozen) != 0; }
            set 
            { 
                if (value)
                {
                    _Flags |= _ObjectFlags.mForceFrozen;
                }
                else
                {
                    _Flags &= ~_ObjectFlags.mForceFrozen;
                }
            }
        }

        /// <summary>
        /// Recomputes only the mFrozen bit from the container: any Frozen entry sets it, none
        /// clears it, and all other bits are kept.
        /// </summary>
        private void _AnalyzeObjectFlags()
        {
            bool bFrozen = false;
            for (int i = ObjectFlags.Count - 1; i >= 0; i--)
            {
                if (ObjectFlags[i] == ObjectFlag.Frozen)
                {
                    bFrozen = true;
                }
            }
            if (bFrozen)
            {
                m_Flags |= _ObjectFlags.mFrozen;
            }
            else
            {
                m_Flags &= ~_ObjectFlags.mFrozen;
            }
        }

        /// <summary>
        /// Set once the container handler is attached, so each instance subscribes at most once.
        /// </summary>
        private bool m_ObservingObjectFlags;

        /// <summary>
        /// Lazily subscribes to changes inside the ObjectFlags container and syncs mFrozen at once,
        /// so the bit is right even before the first change event arrives.
        /// </summary>
        private void _SetupObjectFlagsObserver()
        {
            if (!m_ObservingObjectFlags)
            {
                _prop_ObjectFlags.ChildValueChanged += _ObjectFlags_ChildValueChanged;
                m_ObservingObjectFlags = true;
                _AnalyzeObjectFlags();
            }
        }

        /// <summary>
        /// Any change to an element of the flag list triggers a full rescan.
        /// </summary>
        private void _ObjectFlags_ChildValueChanged(IPropertyBase sender, ValueChangedEventArgs e)
        {
            _AnalyzeObjectFlags();
        }

        /// <summary>
        /// Internal switch for the mForceModified bit; like _ForceFrozen it alters only m_Flags.
        /// </summary>
        internal bool _ForceModified
        {
            get { return (_Flags & _ObjectFlags.mForceModified) != 0; }
            set 
            {
                if (value)
                {
                    _Flags |= _ObjectFlags.mForceModified;
                }
                else
                {
                    _Flags &= ~_ObjectFlags.mForceModified;
                }
            }
        }

        #endregion Stavové flagy

        #region Stromy objektů

        /// <summary>
        /// Combines two sources, special children first. Regular children are the objects this one
        /// references, loaded as headers and kept only when their Parent is this object, so a mere
        /// reference does not make a child. Both sequences are lazy: the repository is queried when
        /// the result is enumerated, not when the method returns.
        /// </summary>
        public IEnumerable<Object> GetChildren(ReferenceSearchOptions options = null)
        {
            var regularChildren =
            this.GetObjectReferences(options).Select(id => _Repository.TryGetHeader<Object>(id))
                .Where(IsAllowedAsChild).Where(obj => obj.Parent == this.ObjectID);   // Important!!

            var specialChildren = this.GetSpecialChildren(options).Where(IsAllowedAsChild);

            return specialChildren.Concat(regularChildren);
        }

        /// <summary>
        /// Rejects missing headers and the two immediate loops: the object itself and its own
        /// parent.
        /// </summary>
        private bool IsAllowedAsChild(Object childCandidate)
        {
            if (childCandidate == null)
                return false;
            if (childCandidate.ObjectID == this.ObjectID)
                return false;
            if (childCandidate.ObjectID == this.Parent)
                return false;

            return true;
        }

        /// <summary>
        /// Hook for subclasses whose children are not found through references; the base yields
        /// none.
        /// </summary>
        protected virtual IEnumerable<Object> GetSpecialChildren(ReferenceSearchOptions options = null)
        {
            yield break;
        }

        /// <summary>
        /// Enqueues this ID, then recurses into the parent read through the dependence target,
        /// stopping at an invalid ID, a self-parent, an ID already queued (a loop) or a parent
        /// whose header does not load. The queue therefore runs from this object upward.
        /// </summary>
        private void _CollectObjectPath(IDependenceTarget target, Queue<ObjectID> objects)
        {
            objects.Enqueue(ObjectID);

            ObjectID parentID = _prop_Parent.GetValue(target);     // Dependence!!
            if (parentID.IsValid() && parentID != ObjectID && !objects.Contains(parentID))
            {
                Object parent = _Repository.TryGetHeader<Object>(parentID);
                if (parent != null)
                {
                    parent._CollectObjectPath(target, objects);
                }
            }
        }

        /// <summary>
        /// Reverses the collected queue so the list runs from the top-most ancestor down to this
        /// object; for example C under B under A yields [A, B, C].
        /// </summary>
        public List<ObjectID> _ObjectPath(IDependenceTarget target)
        {
            Queue<ObjectID> objects = new Queue<ObjectID>();         // Back queue
            _CollectObjectPath(target, objects);
            return objects.Reverse().ToList();        // Front queue
        }

        /// <summary>
        /// Vrátí plnou cestu aktuálního objektu jako řetězec (včetně jména kořenového adresáře).
        /// </summary>
        public string RelativePath(Object root)
        {
            // Falls back to the repository root when no root object is given.
            ObjectID rootID;
            if (root != null)
            {
                rootID = root.ObjectID;
            }
            else
            {
                rootID = _Repository.Root;
            }

            StringBuilder path = new StringBuilder();
            HashSet<ObjectID> usedIDs = new HashSet<ObjectID>();
            Object parent = this;
            // Builds the path backwards, inserting each ancestor's name in front with a backslash
            // separator, until one of the stop cases below ends the loop.
            while (parent != null)
            {
                // A repeated ID means the parent chain loops; the marker is prefixed and the walk
                // ends.
                if (usedIDs.Contains(parent.ObjectID))
                {
                    path.Insert(0, "!!!Circle!!!\\");
                    parent = null;
                }
                else
                {
                    usedIDs.Add(parent.ObjectID);
                    if (0 < path.Length)
                    {
                        path.Insert(0, parent.Name + "\\");
                    }
                    else
                    {
                        path.Append(parent.Name);
                    }

                    // The length is tested after a name is added, so the result can pass 256
                    // characters by one name before " ..." is appended.
                    if (path.Length < 256)
                    {
                        if (parent.Parent.IsValid())
                        {
                            // Reaching the root ends the walk without adding the root's name; ".\"
                            // is prefixed unless this object is the root itself. For root R, A
                            // under R and B under A, B.RelativePath(R) gives ".\A\B".
                            if (parent.Parent.Equals(rootID))
                            {
                                if (!rootID.Equals(ObjectID))
                                {
                                    path.Insert(0, ".\\");
                                }

                                parent = null;
                            }
                            else if (parent.ObjectID.Equals(parent.Parent))
                            {
                                // A self-parented ancestor ends the walk and is marked by its type
                                // name in brackets, giving "[TypeName]" followed by a backslash
                                // and the names below it.
                                path.Insert(0, "]");
                                path.Insert(0, parent._ComplexType.Name);
                                path.Insert(0, "[");
                                parent = null;
                            }
                            else
                            {
                                // An ancestor whose header does not load ends the loop with no
                                // marker.
                                parent = _Repository.TryGetHeader<Object>(parent.Parent);
                            }
                        }
                        else
                        {
                            // An invalid Parent leaves the chain unfinished, marked by " ???".
                            path.Append(" ???");
                            parent = null;
                        }
                    }
                    else
                    {
                        path.Append(" ...");
                        parent = null;
                    }
                }
            }

            usedIDs.Clear();
            return path.ToString();
        }

        /// <summary>
        /// Vrátí plnou cestu aktuálního objektu jako řetězec (včetně jména kořenového adresáře).
        /// </summary>
        public string FullPath()
        {
            // If the root header does not load, RelativePath still falls back to the repository
            // root ID, so the result is the same.
            return RelativePath(_Repository.TryGetHeader<Object>(_Repository.Root));
        }

        /// <summary>
        /// Vrátí plnou cestu aktuálního objektu jako řetězec (včetně jména kořenového adresáře).
        /// </summary>
        public string _FullPath(char separator = '.')
        {
            // _Parents lists this object first, so it is read backwards to put the top-most name
            // first; B under A gives "A.B" with the default separator. Unlike RelativePath, the
            // top-most ancestor's name is included.
            List<Object> parents = _Parents();
            if (parents.Count > 0)
            {
                StringBuilder path = new StringBuilder(parents[parents.Count - 1].Name);
                for (int i = parents.Count - 2; i >= 0; i--)
                {
                    path.Append(separator).Append(parents[i].Name);
                }
                return path.ToString();
            }
            return "";
        }

        public Object _Parent
        {
            get
            {
                Object result = _Repository.TryGetHeader<Object>(Parent);
                return result;
            }
        }

        /// <summary>
        /// Collects this object and its ancestors, nearest first. The walk stops when a header does
        /// not load or an ID repeats, which also ends the list at a self-parented object, so the
        /// list always holds at least this object.
        /// </summary>
        public List<Object> _Parents()
        {
            List<Object> parents = new List<Object>();
            HashSet<ObjectID> usedIDs = new HashSet<ObjectID>();
            IRepository repository = _Repository;
            Object parent = this;
            while (parent != null && !usedIDs.Contains(parent.ObjectID))
            {
                parents.Add(parent);
                usedIDs.Add(parent.ObjectID);
                parent = repository.TryGetHeader<Object>(parent.Parent);
            }
            return parents;
        }

        /// <summary>
        /// Vrátí seznam předků aktuálního objektu. Seznam má nejméně dvě položky.
        /// První položkou je vždy aktuální objekt (this), poslední položkou je Pudlík
        /// (globální kořen databáze). Pokud <see cref="forceActualRoot"/> == false,
        /// je toto varianta <see cref="_Parents()"/> (bez parametru). Pokud je zadána
        /// hodnota true, končí seznam dalším kořenem (nejčastěji Pudlík, <see cref="_Repository._Root"/>),
        /// <para/>
        /// Metoda je používána v Modelu v modelovací jednotce, jejíž Parents, pokud je větší než 1,
        /// končí jedním nebo dvěma kořeny. Je to proto, že jednotka může v některých situacích nemít
        /// nastaven parent ani všechny atributy (a tudíž i parenty). Důvod je, že Modelka a Pudlík
        /// nemusí být kompletně načteny.
        /// </summary>
        /// <param name="forceActualRoot">true - připojí kořen. false - nepřipojí kořen.</param>
        /// <returns>Seznam prvků. Seznam má nejméně dvě položky.</returns>
        public List<Object> _Parents(bool forceActualRoot)
        {
            if (!forceActualRoot)
                return _Parents();

            var parents = _Parents();
            if (parents == null || parents.Count == 0)
                // neočekávané
                throw new InvalidOperationException("_Parents is null or empty. Expected at least one item ('this').");

            // The last entry is where the walk stopped; what gets appended depends on whether it
            // is the actual root, a User or another Dictionary.
            Object rootParent = parents.Last();      // poslední mělo by být vždycky Pudlík
            Dictionary actualRoot = _Repository._Root;
            // The chain already ends at the root, so the list is returned unchanged.
            if (rootParent.ObjectID == actualRoot.ObjectID)
            {
                // Žádný kořen už nechceme (neměl by se víc množit)
                return parents;
            }
            else if (rootParent is User)
            {
                // user root
                Dictionary userRoot = actualRoot._Find("User") as Dictionary;
                // A user is completed with the "User" folder and the root, but only when that
                // folder directly contains the user; otherwise the failure is logged and null
                // returned, so callers must handle null.
                if (userRoot == null)
                {
                    Log.Error("Parents search: Cannot find 'User' folder.");
                    return null;
                }
                else if (!userRoot.Objects.ContainsID(rootParent.ObjectID))
                {
                    Log.Error($"Parents search: Cannot find user '{rootParent.Name}' ({rootParent.ObjectID}) in 'User' folder.");
                    return null;
                }
                parents.Add(userRoot);
                parents.Add(actualRoot);
                return parents;
            }
            else if (rootParent is Dictionary)
            {
                // Kořenem je normální adresář v DB a ne uživatelský kořen
                if (!actualRoot.Objects.ContainsID(rootParent.ObjectID))
                {
                    Log.Error($"Parents search: Cannot find folder '{rootParent.Name}' ({rootParent.ObjectID}) in root.");
                    return null;
                }
                // Reached only when the root lists this folder directly.
                parents.Add(actualRoot);
                return parents;
            }
            else
            {
                // Any other object type at the top cannot be linked to the root, so null is
                // returned.
                Log.Error($"Parents search: Cannot determine true parent(s) of '{rootParent.Name}' ({rootParent.ObjectID}). Unexpected object type.");
                return null;
            }
        }

        /// <summary>
        /// Vrátí první předky zadaného typu, resp. null.
        /// </summary>
        public T _FindParent<T>()
            where T : Object
        {
            // Starts from this object but moves to the parent before testing, so this object is
            // never returned even if it is a T. A self-parent, a header that does not load, or a
            // loop ends the walk with null.
            HashSet<ObjectID> usedObjectIDs = new HashSet<ObjectID>();
            IRepository repository = _Repository;
            Object parent = this;
            do
            {
                usedObjectIDs.Add(parent.ObjectID);
                if (!parent.Parent.Equals(parent.ObjectID))
                {
                    parent = repository.TryGetHeader<Object>(parent.Parent);
                }
                else
                {
                    parent = null;
                }
            } while (parent != null && !(parent is T) && !usedObjectIDs.Contains(parent.ObjectID));

            return parent as T;
        }

        /// <summary>
        /// Test, if this -> [array] && this==array[n] for n=0..x
        /// </summary>
        public bool _CheckMyParent()
        {
            // False when there is no parent, the parent does not load, or the object is its own
            // parent. Otherwise each non-header field of the parent is checked, first as an
            // ObjectID container holding this ID, then as a single ObjectID equal to it; the first
            // match returns true.
            ObjectID parentID = Parent;
            if (parentID.IsNull())
            {
                return false;
            }

            IObjectProperty objparent = _Repository.TryGetObject(Parent);
            if (objparent == null)
            {
                return false;
            }
            parentID = objparent.ObjectValue.ObjectID;
            if (parentID.Equals(ObjectID))
            {
                return false;   // nemuze byt svym parentem
            }

            foreach (IValueProperty<ComplexField> cfi in objparent.ObjectValue._ComplexType)
            {
                ComplexField cf = cfi.Value;
                if (!cf._IsHeaderField)
                {
                    // First try to use a container...
                    IContainerProperty<ObjectID> containerInParent = objparent.ObjectValue._Property[cf._FieldID] as IContainerProperty<ObjectID>;
                    if (containerInParent != null && containerInParent.ContainsID(ObjectID))
                    {
                        return true;
                    }

                    // ... fallback to value
                    IValueProperty<ObjectID> valueInParent = objparent.ObjectValue._Property[cf._FieldID] as IValueProperty<ObjectID>;
                    if (valueInParent != null)
                    {
                        parentID = valueInParent.Value;
                        if (parentID.Equals(ObjectID))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Nearest ancestor of type Tool, not counting this object.
        /// </summary>
        public Tool _Tool()
        {
            return _FindParent<Tool>();
        }

        /// <summary>
        /// Walks up until the parent is the repository root or invalid, or its header does not
        /// load, returning Null in those cases; a self-parented object met on the way, this one
        /// included, is returned instead. For example, A under a self-parented T gives T's ID.
        /// </summary>
        public ObjectID myToolID()
        {
            ObjectID rootID = _Repository.Root;
            Object parent = this;
            ObjectID lastToolID = ObjectID.Null;
            while (parent != null)
            {
                if (parent.Parent.IsValid())
                {
                    if (parent.Parent.Equals(rootID))
                    {
                        parent = null;
                    }
                    else if (parent.ObjectID.Equals(parent.Parent))
                    {
                        lastToolID = parent.ObjectID;
                        parent = null;
                    }
                    else
                    {
                        parent = _Repository.TryGetHeader<Object>(parent.Parent);
                    }
                }
                else
                {
                    parent = null;
                }
            }
            return lastToolID;
        }

        #endregion Stromy objektů

        #region Zdroje

        /// <summary>
        /// Delegates to the application's resource manager, passing the handler along with the
        /// locator.
        /// </summary>
        public Resource.Descriptor<T> FindResource<T>(Resource.Locator locator, Resource.Descriptor<T>.ChangedEventHandler handler)
            where T : Object
        {
            Resource.Descriptor<T> descriptor = _Application.ResourceManager.FindResource(locator, handler);
            return descriptor;
        }

        /// <summary>
        /// Searches for resource for given target (which should be Class type) with fixed (or optionally given) name.
        /// For example a resource with fixed name will be the formula specialized for Class (flat - no container) or
        /// a control specialized for Class (in some containers)  1 container level only!!! Don't change return type as container.
        /// </summary>
        /// <typeparam name="T">Required type of resource.</typeparam>
        /// <param name="handler">Object changed event handler.</param>
        /// <param name="toolName">Fixed (or given) filename.</param>
        /// <param name="keys1">Keys used to locate the resource. Will be tried first. keys[0] is classID, keys[1] is toolID or NULL.</param>
        /// <param name="keys2">Keys used to locate the resource. Will be tried second. keys[0] is classID, keys[1] is toolID or NULL.</param>
        /// <returns>Found resource descriptor or null if descriptor not found.</returns>
        public virtual Resource.Descriptor<T> FindClassResource<T>(Resource.Descriptor<T>.ChangedEventHandler handler, string[] toolName, ObjectID[] keys1, params ObjectID[] keys2)
            where T : Object
        {
            // The locator combines the Resource.Value class ID, the tool names, keys1, this
            // object's Class and keys2, in that order.
            Resource.Locator locator = new Resource.Locator(VELNENEX.Core.Resource.Value._ClassID, toolName, null, keys1, Class, keys2);
            Resource.Descriptor<T> result = FindResource<T>(locator, handler);
            return result;
        }

        #endregion Zdroje

        #region Funkce a metody

        /// <summary>
        /// Reads the name through the dependence target, unlike the plain Name property.
        /// </summary>
        public virtual string _func_ToString(IDependenceTarget target)
        {
            return _prop_Name.GetValue(target);
        }

        /// <summary>
        /// Ignores the target and tests this object's own type.
        /// </summary>
        public virtual bool _func_Is(IDependenceTarget target, Types.ComplexType type)
        {
            return IsInstanceOf(type);
        }

        /// <summary>
        /// Same walk as _FindParent&lt;T&gt; but tested against a runtime ComplexType; this object
        /// itself is never considered, and a self-parent or a header that does not load ends the
        /// walk with null.
        /// </summary>
        public virtual Object _func_FindParent(IDependenceTarget target, Types.ComplexType type)
        {
            HashSet<ObjectID> usedIDs = new HashSet<ObjectID>();
            IRepository repository = _Repository;
            Object tool = this;
            do
            {
                usedIDs.Add(tool.ObjectID);
                if (!tool.Parent.Equals(tool.ObjectID))
                {
                    tool = repository.TryGetHeader<Object>(tool.Parent);
                }
                else
                {
                    tool = null;
                }
            } while (tool != null && !tool.IsInstanceOf(type) && !usedIDs.Contains(tool.ObjectID));

            return tool;
        }

        public bool _func_IsValid(IDependenceTarget target)
        {
            // Reports only whether the ID is valid.
            return ObjectID.IsValid();
        }

        /// <summary>
        /// Return true if current user has readable access to the object.
        /// However the object may not exist.
        /// </summary>
        public bool _func_IsReadable(IDependenceTarget target)
        {
            // Records the target so DoAccessChangedEvent re-evaluates it when the ACL field or the
            // ACL object changes.
            m_AccessChangedTargets.Add(target);
            return _Property._Object.IsReadable();
        }

        /// <summary>
        /// Return true if current user has writeable access to the object.
        /// However the object may not exist.
        /// </summary>
        public bool _func_IsWriteable(IDependenceTarget target)
        {
            // Same target registration as the readability check.
            m_AccessChangedTargets.Add(target);
            return _Property._Object.IsWriteable();
        }

        public Application _func_Application(IDependenceTarget target)
        {
            return _Application;
        }

        /// <summary>
        /// Returns the absolute path of object.
        /// </summary>
        public string _func_FullPath(IDependenceTarget target)
        {
            return FullPath();
        }

        /// <summary>
        /// Returns path of object relative to the given root.
        /// </summary>
        public string _func_RelativePath(IDependenceTarget target, Object root)
        {
            return RelativePath(root);
        }

        /// <summary>
        /// Return object identifier.
        /// </summary>
        public string _func_ObjectID(IDependenceTarget target)
        {
            return ObjectID.ToString();
        }

        /// <summary>
        /// Logs type, name and ID at debug level and always returns true.
        /// </summary>
        public bool _func_Debug(IDependenceTarget target)
        {
            Log.Debug(_ComplexType.Name + "[" + Name + "]:" + ObjectID.ToString());
            return true;
        }

        public Dictionary _func_DatabaseRoot(IDependenceTarget target)
        {
            // Loads the repository root as a Dictionary.
            return _Repository.TryGet<Dictionary>(_Repository.Root);
        }

        /// <summary>
        /// Takes the top-most entry of the dependence-tracked object path and returns it when it
        /// loads as a Tool; an empty path gives null.
        /// </summary>
        public Dictionary _func_UserRoot(IDependenceTarget target)
        {
            List<ObjectID> objs = _ObjectPath(target);
            if (objs.Count > 0)
            {
                Tool tool = _Repository.TryGet<Tool>(objs[0]);
                return tool;
            }
            return null;
        }

        #endregion Funkce a metody

        /// <summary>
        /// Ignores the repository argument and returns this object's own name.
        /// </summary>
        public string GetName(IRepository repository)
        {
            return Name;
        }

        #region Vlastnosti buňky

        /// <summary>
        /// Id property objektu.
        /// </summary>
        public static readonly Guid _fieldID_Class = new Guid(0x0AC0AC0A, 0xC0AC, 0xF1ED, 0x01, 0x02, 0x00, 0x00, 0x00, 0x00, 0x00, 0x02);
        [NonSerialized]
        private IValueProperty<ObjectID> m_prop_Class;
        /// <summary>
        /// Created on first access by _CreateProperty under _fieldID_Class; the setter lets a
        /// caller supply the property object directly. The other header properties below follow the
        /// same pattern.
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_Class
        {
            get
            {
                if (m_prop_Class == null)
                {
                    _CreateProperty(_fieldID_Class, ref m_prop_Class);
                }
                return m_prop_Class;
            }
            set { m_prop_Class = value; }
        }

        /// <summary>
        /// Id tyu objektu.
        /// </summary>
        [UsageHints.SystemProperty]
        public ObjectID Class
        {
            // Goes through _prop_Class, so the first read creates the property.
            get { return _prop_Class.Value; }
            set { _prop_Class.Value = value; }
        }

        /// <summary>
        /// Rodič v adresářové struktuře objektu.
        /// </summary>
        public static readonly Guid _fieldID_Parent = new Guid(0x0AC0AC0A, 0xC0AC, 0xF1ED, 0x01, 0x02, 0x00, 0x00, 0x00, 0x00, 0x00, 0x07);
        /// <summary>
        /// Static field descriptor shared by all instances; it stays null until assigned through
        /// _field_Parent.
        /// </summary>
        private static ComplexField m_field_Parent = null;

        [NonSerialized]
        private IValueProperty<ObjectID> m_prop_Parent;
        /// <summary>
        /// Holds the parent ID: _CollectObjectPath reads it through GetValue with a dependence
        /// target, while Parent reads the plain value, and _Initialize writes it for ICapped
        /// objects.
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_Parent
        {
            get
            {
                if (m_prop_Parent == null)
                {
                    _CreateProperty(_fieldID_Parent, ref m_prop_Parent);
                }
                return m_prop_Parent;
            }
            set { m_prop_Parent = value; }
        }

        public ObjectID Parent
        {
            get { return _prop_Parent.Value; }
            set { _prop_Parent.Value = value; }
        }

        public static ComplexField _field_Parent
        {
            get { return m_field_Parent; }
            set { m_field_Parent = value; }
        }

        /// <summary>
        /// Group
        /// </summary>
        public static readonly Guid _fieldID_Group = new Guid(0x0AC0AC0A, 0xC0AC, 0xF1ED, 0x01, 0x02, 0x00, 0x00, 0x00, 0x00, 0x00, 0x08);
        private static ComplexField m_field_Group = null;

        [NonSerialized]
        private IValueProperty<ObjectID> m_prop_Group;
        /// <summary>
        /// Group ID; an invalid value makes the object its own group leader, as _GroupID and
        /// _IsGroupLeader show.
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_Group
        {
            get
            {
                if (m_prop_Group == null)
                {
                    _CreateProperty(_fieldID_Group, ref m_prop_Group);
                }
                return m_prop_Group;
            }
            set { m_prop_Group = value; }
        }

        /// <summary>
        /// I hrupe Correct_21b_To_21 musim mit Group jako property
        /// </summary>
        [UsageHints.SystemProperty]
        public ObjectID Group
        {
            get { return _prop_Group.Value; }
            set { _prop_Group.Value = value; }
        }

        public static ComplexField _field_Group
        {
            get { return m_field_Group; }
            set { m_field_Group = value; }
        }

        /// <summary>
        /// Id properties přístupových práv objektu.
        /// </summary>
        public static readonly Guid _fieldID_ACL = new Guid(0x0AC0AC0A, 0xC0AC, 0xF1ED, 0x01, 0x02, 0x00, 0x00, 0x00, 0x00, 0x00, 0x03);
        private static ComplexField m_field_ACL = null;

        [NonSerialized]
        private IValueProperty<ObjectID> m_prop_ACL;
        /// <summary>
        /// Once _ACL has been read, changes to this property reset the cached ACL object through
        /// ACL_ValueChanged.
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_ACL
        {
            get
            {
                if (m_prop_ACL == null)
                {
                    _CreateProperty(_fieldID_ACL, ref m_prop_ACL);
                }
                return m_prop_ACL;
            }
            set { m_prop_ACL = value; }
        }

        public ObjectID ACL
        {
            get { return _prop_ACL.Value; }
            set { _prop_ACL.Value = value; }
        }

        public static ComplexField _field_ACL
        {
            get { return m_field_ACL; }
            set { m_field_ACL = value; }
        }

        /// <summary>
        /// Jméno objektu.
        /// </summary>
        public static readonly Guid _fieldID_Name = new Guid(0x0AC0AC0A, 0xC0AC, 0xF1ED, 0x01, 0x02, 0x00, 0x00, 0x00, 0x00, 0x00, 0x0A);
        private static ComplexField m_field_Name = null;

        [NonSerialized]
        private IValueProperty<string> m_prop_Name;
        [FieldID("0AC0AC0A-C0AC-F1ED-0102-00000000000A")]
        public virtual IValueProperty<string> _prop_Name
        {
            get
            {
                if (m_prop_Name == null)
                {
                    _CreateProperty(_fieldID_Name, ref m_prop_Name);
                }
                return m_prop_Name;
            }
            set { m_prop_Name = value; }
        }

        public string Name
        {
            get { return _prop_Name.Value; }
            set { _prop_Name.Value = value; }
        }

        public static ComplexField _field_Name
        {
            get { return m_field_Name; }
            set { m_field_Name = value; }
        }

        /// <summary>
        /// Datum vytvoření objektu.
        /// </summary>
        public static readonly Guid _fieldID_CreationDate = new Guid(0x0AC0AC0A, 0xC0AC, 0xF1ED, 0x01, 0x02, 0x00, 0x00, 0x00, 0x00, 0x00, 0x05);
        private static ComplexField m_field_CreationDate = null;

        [NonSerialized]
        private IValueProperty<DateTime> m_prop_CreationDate;
        public virtual IValueProperty<DateTime> _prop_CreationDate
        {
            get
            {
                if (m_prop_CreationDate == null)
                {
                    _CreateProperty(_fieldID_CreationDate, ref m_prop_CreationDate);
                }
                return m_prop_CreationDate;
            }
            set { m_prop_CreationDate = value; }
        }

        [UsageHints.SystemProperty]
        public DateTime CreationDate
        {
            get { return _prop_CreationDate.Value; }
            set { _prop_CreationDate.Value = value; }
        }

        public static ComplexField _field_CreationDate
        {
            get { return m_field_CreationDate; }
            set { m_field_CreationDate = value; }
        }

        /// <summary>
        /// Datum poslední změny objektu.
        /// </summary>
        public static readonly Guid _fieldID_ModificationDate = new Guid(0x0AC0AC0A, 0xC0AC, 0xF1ED, 0x01, 0x02, 0x00, 0x00, 0x00, 0x00, 0x00, 0x06);
        private static ComplexField m_field_ModificationDate = null;

        [NonSerialized]
        private IValueProperty<DateTime> m_prop_ModificationDate;
        public virtual IValueProperty<DateTime> _prop_ModificationDate
        {
            get
            {
                if (m_prop_ModificationDate == null)
                {
                    _CreateProperty(_fieldID_ModificationDate, ref m_prop_ModificationDate);
                }
                return m_prop_ModificationDate;
            }
            set { m_prop_ModificationDate = value; }
        }

        [UsageHints.SystemProperty]
        public DateTime ModificationDate
        {
            get { return _prop_ModificationDate.Value; }
            set { _prop_ModificationDate.Value = value; }
        }

        public static ComplexField _field_ModificationDate
        {
            get { return m_field_ModificationDate; }
            set { m_field_ModificationDate = value; }
        }

        /// <summary>
        /// Pokud je pravda, objekt je ignorován.
        /// </summary>
        public static readonly Guid _fieldID_Inactive = new Guid(0x269F5DD6, 0xB16E, 0x42A3, 0xB0, 0xC2, 0xD2, 0x5A, 0xD2, 0xEA, 0x88, 0x24);
        [NonSerialized]
        private IValueProperty<bool> m_prop_Inactive;
        public virtual IValueProperty<bool> _prop_Inactive
        {
            get
            {
                if (m_prop_Inactive == null)
                {
                    _CreateProperty(_fieldID_Inactive, ref m_prop_Inactive);
                }
                return m_prop_Inactive;
            }
            set { m_prop_Inactive = value; }
        }

        [UsageHints.SystemProperty]
        public bool Inactive
        {
            get { return _prop_Inactive.Value; }
            set { _prop_Inactive.Value = value; }
        }

        /// <summary>
        /// Seznam flagů objektu.
        /// </summary>
        public static readonly Guid _fieldID_ObjectFlags = new Guid(0x1CDDFF3E, 0x3C37, 0x4FB0, 0xB7, 0xCC, 0x7F, 0x69, 0xB3, 0xEB, 0xDA, 0x7C);
        internal static ComplexField m_field_ObjectFlags = null;

        [NonSerialized]
        private IContainerValueProperty<ObjectID> m_prop_ObjectFlags;
        /// <summary>
        /// List of flag IDs; a Frozen entry in it drives the mFrozen bit through
        /// _AnalyzeObjectFlags.
        /// </summary>
        public virtual IContainerValueProperty<ObjectID> _prop_ObjectFlags
        {
            get
            {
                if (m_prop_ObjectFlags == null)
                {
                    _CreateProperty(_fieldID_ObjectFlags, ref m_prop_ObjectFlags);
                }
                return m_prop_ObjectFlags;
            }
            set { m_prop_ObjectFlags = value; }
        }

        /// <summary>
        /// Exposes the container property itself rather than a copy of its values, so callers edit
        /// the list in place; assigning replaces the property object.
        /// </summary>
        [UsageHints.SystemProperty]
        public IContainerValueProperty<ObjectID> ObjectFlags
        {
            get { return _prop_ObjectFlags; }
            set { _prop_ObjectFlags = value; }
        }

        public static ComplexField _field_ObjectFlags
        {
            get { return m_field_ObjectFlags; }
            set { m_field_ObjectFlags = value; }
        }

        #endregion Vlastnosti buňky

        #region Hlavičkové pole

        /// <summary>
        /// The nine header field IDs tested by _IsHeaderField; a field added to the header needs an
        /// entry here for that test to report it.
        /// </summary>
        private static readonly HashSet<Guid> HeaderFieldIDs = new HashSet<Guid>
        {
            _fieldID_Class,
            _fieldID_Parent,
            _fieldID_Group,
            _fieldID_ACL,
            _fieldID_Name,
            _fieldID_CreationDate,
            _fieldID_ModificationDate,
            _fieldID_ObjectFlags,
            _fieldID_Inactive,
        };

        #endregion Hlavičkové pole
    }
}

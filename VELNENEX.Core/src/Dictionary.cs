/*
 * Represents a folder-like repository object whose children are stored as a list of ObjectIDs in
 * the Objects container property. Name lookups scan the child headers one by one. _Find treats
 * each segment as a plain name, while _Locate also follows Link references and KeyValue values.
 * The creation helpers resolve or make the folders along a path before appending a new child. A
 * separate index from key to KeyValue child is built on first use and kept current by handlers on
 * the container and on each indexed KeyValue. Children can be removed by name, by path or by
 * ObjectID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELNENEX.Core.Reflection;

namespace VELNENEX.Core
{
    public class Dictionary : Object, IHashContainer, IGroupBarrier, IPersistent
    {
        /// <summary>
        /// Class ID that CreatePath passes to _ForceCreate when it has to make a missing folder
        /// segment.
        /// </summary>
        public static readonly ObjectID _ClassID = new ObjectID("0AC0AC0A-C0AC-0BEC-0002-000000000115");
        /// <summary>
        /// Field ID under which _prop_Objects creates the child container property.
        /// </summary>
        public static readonly Guid _fieldID_Objects = new Guid("0AC0AC0A-C0AC-F1ED-0115-000000000001");
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public static ulong _SearchCalls = 0;
        /// <summary>
        /// Shared by all instances: _Search adds one for each name comparison, or two when the
        /// case-insensitive test also runs.
        /// </summary>
        public static ulong _SearchCompares = 0;

        internal static ComplexField _m_field_Objects;
        private IContainerValueProperty<ObjectID> _m_prop_Objects;
        private Dictionary<string, ObjectID> m_NameMap;
        /// <summary>
        /// Index of KeyValue children by key; it stays null until KeyValueMap is first read.
        /// </summary>
        private Dictionary<ObjectID, KeyValue> m_KeyValueMap;

        public Dictionary(IComplexProperty parent) : base(parent) {}

        public override void _Initialize()
        {
            base._Initialize();
        }

        public override void _InitPhase2()
        {
            base._InitPhase2();
        }

        public override IPropertyBase _DistinguishedProperty => this._prop_Objects;

        [Obsolete("Currently not used anywhere and probably never will. Use _DistinguishedProperty instead.")]
        public override IPropertyBase[] _DistinguishedProperties => new IPropertyBase[] { this._prop_Objects };

        #region Get map of keyvalues and NameMap
        /// <summary>
        /// The field is assigned before the existing children are replayed through
        /// kv_Objects_ValueAdded, so that handler's own reads of KeyValueMap return this same map
        /// instead of starting a new build. The container handlers are attached once, at this first
        /// read, and keep the map current afterwards.
        /// </summary>
        private Dictionary<ObjectID, KeyValue> KeyValueMap
        {
            get
            {
                if (m_KeyValueMap == null)
                {
                    m_KeyValueMap = new Dictionary<ObjectID, KeyValue>(0);

                    // However, if somthing is added/removed, then also update m_KeyValueMap
                    _prop_Objects.ValueAdded += kv_Objects_ValueAdded;
                    _prop_Objects.ValueRemoved += kv_Objects_ValueRemoved;                    

                    // Replays each child already in the container as if it had just been added;
                    // the handler skips any child that is not a KeyValue.
                    for (int i = 0; i < Objects.Count; ++i)
                    {
                        kv_Objects_ValueAdded(i);
                    }
                }

                return m_KeyValueMap;
            }
        }

        /// <summary>
        /// Subscribes to the key and value changes of a KeyValue child and indexes it if its key is
        /// valid. When two children share a key, the first one indexed keeps the entry: children K1
        /// and K2 that both have key X leave X mapped to K1.
        /// </summary>
        private void kv_Objects_ValueAdded(int index)
        {
            ObjectID oid = Objects[index];
            KeyValue kv = _Repository.TryGet<KeyValue>(oid);

            // NOTE: Anything we add to our list of Objects may not be a KeyValue
            // This is permitted by the DMS and ok.
            if (kv != null)
            {
                // These subscriptions let kv_Key_ValueChanged and kv_Value_ValueChanged keep the
                // map in step with later edits. They are detached again when the child is removed.
                kv._prop_Key.ValueChanged += kv_Key_ValueChanged;
                kv._prop_Value.ValueChanged += kv_Value_ValueChanged;


                if (kv.Key.IsValid() &&
                    !KeyValueMap.ContainsKey(kv.Key))
                {
                    KeyValueMap.Add(kv.Key, kv);
                }
            }
        }

        private void kv_Objects_ValueAdded(object sender, ValueAddedEventArgs e)
        {
            kv_Objects_ValueAdded(e.NewIndex);
        }

        /// <summary>
        /// Reads the removed ObjectID from the event args, because the container no longer holds
        /// it. A child that does not resolve to a KeyValue in the repository is ignored.
        /// </summary>
        private void kv_Objects_ValueRemoved(object sender, ValueRemovedEventArgs e)
        {
            ObjectID oid = (ObjectID)e.RemovedValue;
            KeyValue kv = _Repository.TryGet<KeyValue>(oid);

            // NOTE: Anything we add to our list of Objects may not be a KeyValue
            // This is permitted by the DMS and ok.
            if (kv != null)
            {
                kv._prop_Key.ValueChanged -= kv_Key_ValueChanged;
                kv._prop_Value.ValueChanged -= kv_Value_ValueChanged;

                // Removes by key only when the entry belongs to this KeyValue, so a
                // duplicate-key sibling's entry is kept.
                KeyValue indexed;
                if (KeyValueMap.TryGetValue(kv.Key, out indexed) && indexed.ObjectID.Equals(kv.ObjectID))
                {
                    KeyValueMap.Remove(kv.Key);
                }
            }
        }


        /// <summary>
        /// Moves the entry when a KeyValue's key changes. The old key is dropped no matter which
        /// KeyValue owns it, and the new key is added only if it is valid and free. For example,
        /// changing A to B removes A and maps B to this KeyValue; if B is already indexed, B keeps
        /// its owner and this KeyValue is left out of the map.
        /// </summary>
        private void kv_Key_ValueChanged(IPropertyBase sender, ValueChangedEventArgs e)
        {
            ObjectID oldKey = (ObjectID)e.OldValue;
            if (oldKey.IsValid())
            {
                KeyValueMap.Remove(oldKey);    
            }
            
            IValueProperty<ObjectID> valueProp = sender as IValueProperty<ObjectID>;
            if (valueProp != null)
            {
                if (valueProp.Value.IsValid())
                {
                    // The KeyValue is reached through the parent of the child property that raised
                    // the event.
                    ChildProperty<Guid> cp = sender as ChildProperty<Guid>;
                    IValueProperty<KeyValue> kvProp = cp._Parent as IValueProperty<KeyValue>;
                    if (kvProp != null &&
                        !KeyValueMap.ContainsKey(kvProp.Value.Key))
                    {
                        KeyValueMap.Add(kvProp.Value.Key, kvProp.Value);
                    }
                }    
            }
        }

        /// <summary>
        /// Points the key's entry at the KeyValue whose value has just changed. Among KeyValues
        /// with the same key, the one most recently given a valid value therefore wins. An invalid
        /// new value leaves the map unchanged.
        /// </summary>
        private void kv_Value_ValueChanged(IPropertyBase sender, ValueChangedEventArgs e)
        {
            IValueProperty<ObjectID> valueProp = sender as IValueProperty<ObjectID>;
            if (valueProp != null)
            {
                if (valueProp.Value.IsValid())
                {
                    ChildProperty<Guid> cp = sender as ChildProperty<Guid>;
                    IValueProperty<KeyValue> kvProp = cp._Parent as IValueProperty<KeyValue>;
                    if (kvProp != null)
                    {
                        // NOTE: No other case but key for example causes this to be invalidated.
                        if (KeyValueMap.ContainsKey(kvProp.Value.Key))
                        {
                            KeyValueMap.Remove(kvProp.Value.Key);
                        }
                        KeyValueMap.Add(kvProp.Value.Key, kvProp.Value);
                        
                    }
                }    
            }
        }
        #endregion

        #region NameMap
        /// <summary>
        /// Built from the current children on first access; later reads return the cached map.
        /// </summary>
        protected Dictionary<string, ObjectID> NameMap
        {
            get
            {
                if (m_NameMap == null)
                {
                    m_NameMap = _BuildNameMap(Objects);
                }
                return m_NameMap;
            }
        }

        /// <summary>
        /// Maps each child's header name to its ID through the main repository. Children whose
        /// header cannot be read are left out.
        /// </summary>
        private Dictionary<string, ObjectID> _BuildNameMap(IContainerValueProperty<ObjectID> objects)
        {
            IRepository r = _Repository.MainRepository;
            var map = new Dictionary<string, ObjectID>();
            foreach (var oid in objects)
            {
                Object header = r.TryGetHeader<Object>(oid);
                if (header != null)
                {
                    map.Add(header.Name, header.ObjectID);
                }
            }
            return map;
        }
        #endregion

        #region Search
        /// <summary>
        /// Scans the child headers in order. An exact, culture-invariant match returns at once.
        /// With ignoreCase set, case-insensitive matches are only remembered, and the last one seen
        /// is returned if no exact match turns up. For example, searching children 'Data' and
        /// 'DATA' for 'data' with ignoreCase returns 'DATA', while searching for 'DATA' returns it
        /// immediately.
        /// </summary>
        public Object _Search(string name, bool ignoreCase = false)
        {
            Object ci = null;
            IRepository r = _Repository.BaseRepository;

            // We have to assume that all these objects are in the same background repo and hence need to be preloaded.
            // this is very likely the case, as they are usually in the same folder.
            if (Objects.Count > 1)
                r.Preload(ObjectID);

            foreach (ObjectID op in _prop_Objects)
            {
                Object o = r.TryGetHeader<Object>(op);

                // A child whose header cannot be read is skipped. The warning is logged only when
                // the child's ID is valid, so invalid IDs are skipped without logging.
                if (o == null)
                {
                    if (op.IsValid())
                        Log.Warn("Object in " + _prop_Objects._This.FullPath() + " not found");
                    continue;
                }

                if (String.IsNullOrEmpty(o.Name))
                {
                    // comparison with empty or null string is forbidden
                    continue;
                }

                ++_SearchCompares;
                if (o.Name.Equals(name, StringComparison.InvariantCulture))
                {
                    return o;
                }

                if (ignoreCase)
                {
                    ++_SearchCompares;
                    if (o.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        ci = o;
                    }
                }

            }

            return ci;
        }

        /// <summary>
        /// Collects the children of type T that match the predicate, first from this folder and
        /// then, when recursively is set, from every reachable sub-folder, depth first. The folder
        /// itself is never tested. One visited set is shared across the whole walk.
        /// </summary>
        public List<T> SearchContent<T>(Predicate<Object> predicate, bool recursively)
            where T : Object
        {
            var visited = new HashSet<ObjectID>();
            var results = new List<T>();

            this.SearchContentInternal(predicate, recursively, visited, results);

            return results;
        }
        
        private void SearchContentInternal<T>(Predicate<Object> predicate, bool recursively, HashSet<ObjectID> visited,
            List<T> results)
            where T : Object
        {
            // cycle guard
            if (visited.Contains(this.ObjectID)) {
                // A folder reached a second time, either through a cycle or through a second
                // parent, is skipped after this warning, so each folder contributes its children
                // only once.
                Log.Warn($"Cycle in folder structure at {this.ObjectID}");
                return;
            }
            visited.Add(this.ObjectID);

            // preload all objects in one request
            var objects = Objects
                .Select(id => _Repository.TryGetHeader<Object>(id))
                .ToArray();

            // check predicate
            var typed = objects.OfType<T>();
            // Headers that could not be read are null and are dropped by OfType, so the predicate
            // only sees objects of type T.
            var filtered = typed.Where(x => predicate(x));
            results.AddRange(filtered);

            // recursive search into dictionaries
            if (!recursively) return;
            // Sub-folders come from the same header array whether or not they matched the
            // predicate. Each nested call passes true, so the walk continues down to the deepest
            // folder.
            var dictionairies = objects.OfType<Dictionary>().ToArray();
            foreach (var dict in dictionairies)
            {
                dict.SearchContentInternal(predicate, true, visited, results);
            }
        }

        public Object _Find(params string[] path)
        {
            return _Find(path, false);
        }
        /// <summary>
        /// Every segment except the last must name a Dictionary found by _Search; the last can name
        /// any object, and links are not followed. For example, ('a','b','c') finds a in this
        /// folder, b in a, and returns c from b, or null if any step fails. An empty array returns
        /// null.
        /// </summary>
        public Object _Find(string[] path, bool ignoreCase)
        {
            Dictionary d = this;

            for (int i = 0; d != null && i < path.Length - 1; ++i)
            {
                d = d._Search(path[i], ignoreCase) as Dictionary;
            }
            if (d != null && path.Length > 0)
            {
                return d._Search(path[path.Length - 1], ignoreCase);
            }
            return null;
        }

        /// <summary>
        /// Split keeps empty pieces, so 'a..b' with '.' produces an empty middle segment. _Search
        /// never matches an empty name, so the result is null.
        /// </summary>
        public Object _Find(string path, char separator, bool ignoreCase = false)
        {
            string[] arr = path.Split(separator);
            return _Find(arr, ignoreCase);
        }
        /// <summary>
        /// Returns null both when nothing is found and when the object found is not a TObject.
        /// </summary>
        public TObject _Find<TObject>(params string[] path)
            where TObject : Object
        {
            return _Find(path) as TObject;
        }
        #endregion

        #region Locate
        /// <summary>
        /// After the name search, a Link is replaced by its Reference and a KeyValue by its Value,
        /// repeatedly, until the current object is neither or its target ID is invalid. For
        /// example, a Link to a KeyValue whose Value is a folder returns the folder. If a target is
        /// missing from the base repository, the walk ends with null.
        /// </summary>
        public Object _Locate(string name, bool ignoreCase = false)
        {
            Object i = _Search(name, ignoreCase);

            bool found = false;
            if (i != null)
            {
                IRepository r = _Repository.BaseRepository;
                while (!found && i != null)
                {
                    Link l = i as Link;
                    if (l != null && l.Reference.IsValid())
                    {
                        i = r.TryGet<Object>(l.Reference);
                        continue;
                    }

                    KeyValue kv = i as KeyValue;
                    if (kv != null && kv.Value.IsValid())
                    {
                        i = r.TryGet<Object>(kv.Value);
                        continue;
                    }

                    found = true;
                }
            }
            return i;
        }

        public Object _Locate(params string[] path)
        {
            return _Locate(path, false);
        }

        /// <summary>
        /// Intermediate segments are resolved with _Locate, so links and KeyValues that lead to
        /// folders are followed. Two trailing empty segments select strict mode: they are dropped,
        /// and the last real segment is returned by _Search without being resolved. For example,
        /// 'a.b..' split on '.' gives ['a','b','',''] and count becomes 2; a is located, and b is
        /// returned as stored even if it is a Link.
        /// </summary>
        public Object _Locate(string[] path, bool ignoreCase)
        {
            Dictionary d = this;

            int i = 0;
            int count = path.Length;

            bool strictfind = false;
            // The 1 < count test keeps count - 2 in range. A path made only of two empty segments
            // leaves count at 0 and returns null.
            if (1 < count && path[count - 1].Length == 0 && path[count - 2].Length == 0)
            {
                count -= 2;
                strictfind = true;
            }

            while (d != null && i < count - 1)
            {
                d = d._Locate(path[i], ignoreCase) as Dictionary;
                ++i;
            }
            if (d != null && count > 0)
            {
                if (strictfind)
                {
                    return d._Search(path[count - 1], ignoreCase);
                }
                else
                {
                    return d._Locate(path[count - 1], ignoreCase);
                }
            }
            return null;
        }

        public Object _Locate(string path, char separator, bool ignoreCase = false)
        {
            string[] arr = path.Split(separator);
            return _Locate(arr, ignoreCase);
        }
        #endregion

        /// <summary>
        /// A null or empty string produces a null segment array, which CreatePath treats as an
        /// empty path and answers with this folder.
        /// </summary>
        public Dictionary CreatePath(string path, char separator)
        {
            var segments = string.IsNullOrEmpty(path) ? null : path.Split(separator);
            return this.CreatePath(segments);
        }

        /// <summary>
        /// Resolves or creates the first segment in this folder, then continues recursively with
        /// the remaining segments inside it; an empty remainder returns the deepest folder reached.
        /// For example, ('a','b') with a present and b missing reuses a, creates b inside a, and
        /// returns b. It returns null on an empty segment, on a non-folder that holds a segment's
        /// name, or on a failed creation. Folders created before such a failure stay in place.
        /// </summary>
        public Dictionary CreatePath(params string[] path)
        {
            if (path == null || path.Length == 0)
            {
                return this;
            }

            // empty/null is not allowed
            if (path.Any(string.IsNullOrEmpty))
            {
                Log.Error("Cannot create path: Invalid path segment");
                return null;
            }

            // Case A exit.
            string first = path.First();
            var rest = path.Skip(1).ToArray();

            // The lookup is exact-case only, so a folder whose name differs only in case is not
            // reused and a new folder is created next to it.
            Object child = _Search(first);
            Dictionary childD = child as Dictionary;

            // Case B: there is something in this spot that is not a dictionary
            if (child != null && childD == null)
            {
                Log.Error(
                    "Cannot create path segment " + first + " in " + Name + ". An object of that name already exists but is not a folder.");
                return null;
            }

            // Case C: there is no folder at this position in this dictionary
            if (childD == null)
            {
                // Created with this class's _ClassID and appended directly, since the name lookup
                // has already been done above.
                childD = this._ForceCreate<Dictionary>(_ClassID, first);
            }

            if (childD == null)
            {
                Log.Error("Creating folder " + first + " in " + Name + " failed.");
                return null;
            }

            return childD.CreatePath(rest);
        }

        /// <summary>
        ///     Can be used as a shortcut for path creation and container creation.
        /// </summary>
        /// <typeparam name="T">The type of object to create at this position.</typeparam>
        /// <param name="path">
        ///     The path where the object should be created.
        ///     The path is scanned as far as possible. If the path is not complete, it is created.
        /// </param>
        /// <param name="separator">Separator to use in path.</param>
        /// <example>
        ///     repo.root.CreateAt&lt;MyClassID&gt;("path/to/object", '\'); will create "path" and "to" if it does not exist,
        ///     and create object of type T. Will cause an error if another object is found instead.
        /// </example>
        public T CreateAt<T>(string path, char separator) where T : Object
        {
            // A null or empty string becomes a null array, which the array overload answers with
            // default(T).
            var segments = string.IsNullOrEmpty(path) ? null : path.Split(separator);
            return this.CreateAt<T>(segments);
        }

        /// <summary>
        ///     Create an object of type T at the given path. The path is scanned as far as
        ///     possible. If part of the path is not found, it is created.
        /// </summary>
        /// <typeparam name="T">Type of the child to create.</typeparam>
        /// <param name="path">
        ///     specifies the dict path to the browser object, the last element is the
        ///     name of the object, the rest is a dict path
        /// </param>
        /// <returns></returns>
        public T CreateAt<T>(params string[] path) where T : Object
        {
            if (path == null || path.Length == 0)
            {
                return default(T);
            }

            // empty/null is not allowed
            if (path.Any(string.IsNullOrEmpty))
            {
                Log.Error("CreateAt failed: Invalid path segment");
                return default(T);
            }

            // The last segment is the object's name and the rest are folders. With a single
            // segment the folder array is empty, and CreatePath returns this folder.
            string first = path.Last();
            int pathBegin = path.Length - 1;
            var folders = path.Take(pathBegin).ToArray();
            var dict = this.CreatePath(folders);
            if (dict == null)
            {
                Log.Error("CreateAt failed: Cannot create/get subfolder");
                return default(T);
            }

            // Create child
            var classId = ClassIdReader.FromType(typeof(T));
            // _Create returns any existing child with this name instead of creating one, so the
            // cast below is what detects a name already taken by an object of another type.
            var child = dict._Create<Object>(classId, first);

            if (child == null)
            {
                Log.Error("CreateAt failed: Cannot create/get child");
                return default(T);
            }

            var result = child as T;
            if (result == null)
            {
                // The existing wrong-typed object is left in place, and null is returned.
                Log.Error("CreateAt failed: Child has wrong type. Name conflict?");
            }

            return result;
        }

        /// <summary>
        /// Walks the segments with _Locate, so existing folders reached through links are reused.
        /// Each missing folder is created through the repository, named, given the ACL, and
        /// appended with its own class ID. Returns the last folder, or this folder for an empty
        /// path. Empty segments are not rejected here, unlike in CreatePath.
        /// </summary>
        public Dictionary AddPath(ObjectID acl, params string[] path)
        {
            var parent = this;
            if (parent != null)
            {
                foreach (var p in path)
                {
                    Dictionary child = parent._Locate(p) as Dictionary;
                    if (child == null)
                    {
                        child = parent._Repository.create<Dictionary>(Standard.DictionaryClassID, false);
                        child.Name = p;
                        child.ACL = acl;
                        ((IContainerBase)parent.Objects).Append(child.Class, child.ObjectID);
                    }
                    parent = child;
                }
            }
            return parent;
        }

        /// <summary>
        /// A null or empty string becomes a null array, which the array overload treats as nothing
        /// to remove.
        /// </summary>
        public void Remove(string path, char separator)
        {
            var segments = string.IsNullOrEmpty(path) ? null : path.Split(separator);
            this.Remove(segments);
        }

        /// <summary>
        /// Removes the object named by the last segment from the folder that _Find reaches over the
        /// preceding segments, so links are not followed and names match case-sensitively.
        /// </summary>
        public void Remove(params string[] path)
        {
            if (path == null || path.Length == 0) {
                return;
            }

            string first = path.Last();

            if (path.Length == 1)
            {
                // Overload resolution prefers the non-params Remove(string), so this is not a
                // recursive call.
                Remove(first);
                return;
            }

            int pathBegin = path.Length - 1;
            var folders = path.Take(pathBegin).ToArray();

            Dictionary d = _Find(folders) as Dictionary;

            if (d == null)
            {
                Log.Info("Cannot remove object '" + first + "' from subdir in '" + Name + "'. Subdir not found.");
                return;
            }

            d.Remove(first);
        }

        /// <summary>
        /// Removes only the first container slot holding the found object's ID, even if that ID
        /// appears more than once; the ObjectID overload removes every occurrence.
        /// </summary>
        public void Remove(string name)
        {
            var item = this._Search(name);
            if (item == null)
            {
                Log.Info("Cannot remove object '" + name + "' from folder '" + Name + "'. No such element found.");
                return;
            }
            
            // Find index
            int index = this.GetIndexOfChild(item.ObjectID);

            if (index == -1)
            {
                Log.Error($"Tried to remove object '{name}' from folder '{Name}', but could not get container index.");
                return;
            }

            // Remove
            this.Objects.Remove(index);
        }

        /// <summary>
        /// Removes every slot holding the ID. Walking from the end means each removal leaves the
        /// indices still to be visited unchanged. For example, removing A from [A,B,A] removes
        /// index 2, checks 1, then removes 0, leaving [B]. A null ID does nothing.
        /// </summary>
        public void Remove(ObjectID removeID)
        {
            if (removeID.IsNull())
            {
                return;
            }

            for (int i = Objects.Count; 0 < i; )
            {
                --i;
                if (Objects[i].Equals(removeID))
                {
                    // NOTE: Does not disconnect references.
                    Objects.Remove(i);
                }
            }
        }

        /// <summary>
        /// Returns the first index whose ID equals id, or -1 if the ID is not present.
        /// </summary>
        public int GetIndexOfChild(ObjectID id)
        {
            for (int i = 0; i < this.Objects.Count; i++)
            {
                var childId = Objects[i];
                if (childId == id) return i;
            }

            return -1;
        }

        #region Key/Value pairs
        /// <summary>
        /// Answers from KeyValueMap, so the first lookup builds the index and attaches its
        /// handlers. Returns null when no indexed KeyValue has this key.
        /// </summary>
        public KeyValue _FindKeyValue(ObjectID keyID)
        {
            KeyValue kv;
            if (!KeyValueMap.TryGetValue(keyID, out kv))
            {
                kv = null;
            }
            return kv;
        }

        public bool _ContainsKeyValue(ObjectID keyID)
        {
            return KeyValueMap.ContainsKey(keyID);
        }
        #endregion

        public T _Create<T>(ObjectID classID, string name) where T : Object
        {
            bool created;
            return this._Create<T>(classID, name, out created);
        }

        /// <summary>
        /// Create or return an Object with the specified name and the specified ClassID
        /// </summary>
        public T _Create<T>(ObjectID classID, string name, out bool created) where T : Object
        {
            // Works as get-or-create by name. A child found by exact-case _Search is returned even
            // if its class differs from classID; in that case the cast yields null and created
            // stays false.
            created = false;
            Object child = _Search(name);
            if (child == null)
            {
                child = this._ForceCreate<T>(classID, name);
                created = true;
            }
            return child as T;
        }

        /// <summary>
        /// Always creates and appends, even when a child with the same name already exists, so
        /// duplicate names are possible. The container entry is tagged with Standard.ObjectClassID
        /// rather than classID. A null name leaves Name unset here. On failure nothing is appended
        /// and null is returned.
        /// </summary>
        public T _ForceCreate<T>(ObjectID classID, string name) where T : Object
        {
            T child = _Repository.create<T>(classID, false);
            if (child != null)
            {
                if (name != null)
                    child.Name = name;

                ((IContainerBase)Objects).Append(Standard.ObjectClassID, child.ObjectID);
            }
            else
            {
                Log.Error(
                    $"Creation of child object failed. Dictionary = {this.ObjectID}, classID = {classID}, name = '{name}'. ");
            }

            return child;
        }

        /// <summary>
        /// Exports each child the repository can load, in container order, and skips the rest; the
        /// folder itself writes nothing.
        /// </summary>
        public override void _ExportCS(string outputPath)
        {
            IRepository r = _Repository;
            var objects = Objects;
            foreach (var valProp in objects._Value)
            {
                Object child = r.TryGet<Object>(valProp.Value);
                if (child != null)
                {
                    child._ExportCS(outputPath);
                }
            }
        }

        public override bool _CanExportCS()
        {
            return true;
        }

        /// <summary>
        /// Treats the name as a '.'-separated path, so 'a.b' finds b inside folder a.
        /// </summary>
        public Object _func_Find(IDependenceTarget target, string name)
        {
            return _Find(name, '.');
        }

        /// <summary>
        /// Uses the same '.' path format but resolves it through _Locate, so links and KeyValues
        /// are followed and a trailing '..' selects strict mode.
        /// </summary>
        public Object _func_Locate(IDependenceTarget target, string name)
        {
            return _Locate(name, '.');
        }

        public Object _func_Search(IDependenceTarget target, string name)
        {
            return _Search(name);
        }

        /// <summary>
        /// Logs the tree depth first and adds one '.' to the prefix per level. For example, with
        /// prefix '', a root R holding folder F and item x logs '-&gt;R', '.-&gt;F' and '.__x'.
        /// Objects that cannot be loaded are skipped.
        /// </summary>
        public void _Dump(string prefix)
        {
            Log.Info(prefix + "->" + Name);
            string p = prefix + ".";
            foreach (ObjectID oid in Objects){
                IObjectProperty op = _Repository.TryGetObject(oid);
                if (op == null) continue;
                Object o = op.ObjectValue;
                if (o != null) {
                    Dictionary d = o as Dictionary;
                    if (d != null)
                    {
                        d._Dump(p);
                    }
                    else
                    {
                        Log.Info(p + "__" + o.Name);
                    }
                }
            }
        }

        public static ComplexField _field_Objects
        {
            get { return _m_field_Objects; }
            set { _m_field_Objects = value; }
        }

        /// <summary>
        /// Created on first access by _CreateProperty with _fieldID_Objects; Objects is an alias
        /// for this property.
        /// </summary>
        public virtual IContainerValueProperty<ObjectID> _prop_Objects
        {
            get
            {
                if (_m_prop_Objects == null)
                {
                    this._CreateProperty<IContainerValueProperty<ObjectID>>(_fieldID_Objects, ref _m_prop_Objects);
                }
                return _m_prop_Objects;
            }
            set { _m_prop_Objects = value; }
        }

        public IContainerValueProperty<ObjectID> Objects
        {
            get { return _prop_Objects; }
            set { _prop_Objects = value; }
        }

    }

}

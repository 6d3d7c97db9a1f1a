/*
 * Exports repository objects as XML, starting from a list of object IDs. Export(List<ObjectID>)
 * has Structure.Context identify the objects' entries, and Order walks each entry's Uses depth
 * first so that an entry lands in the sequence only after what it uses. The sequence-level Export
 * then names often referenced entries, writes the Define elements and writes each non-external
 * object. The Order* methods share two collections passed down every call: the sequence being
 * built and an underway stack of entries still being visited. Meeting an entry that is underway
 * again marks a cycle, which OutOfOrder handles for types. With SeparateDicts, one dictionary
 * becomes an index of File elements, and each member object is written by a nested context of its
 * own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Tools.General;

using Type = VELNENEX.Core.Types.Type;
using log4net;

namespace VELNENEX.Core
{

    /// <summary>
    /// Writes a set of repository objects as one XML document rooted at "VELNENEX", ordered so that what
    /// an object uses comes before it. Objects referenced often get short symbolic names. Output
    /// rolls over to a new numbered file once a file grows past the size limit. The constructor
    /// already creates the first file and writes the root start element, so a context is single use
    /// and Close (or Export, which calls it) must run to finish the document.
    /// </summary>
    public class XportContext
        : IExportContext
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private const int Version = 10;

        /// <summary>
        /// Entries whose RefCount reaches the limit get a SymbolicName from ComposeSymbolicNames.
        /// An entry with no name is referenced by its plain ObjectID text.
        /// </summary>
        public class Entry
            : Structure.Entry
        {
            public string SymbolicName;
        }

        /// <summary>
        /// Keeps insertion order in the list, which becomes the export order, and mirrors
        /// membership in a hash set so that the Contains checks made on every Order* visit are
        /// constant time.
        /// </summary>
        public class HashedList<TComponent>
            : IEnumerable<TComponent>
        {

            public HashedList()
            {
                m_List = new List<TComponent>();
                m_Hash = new HashSet<TComponent>();
            }

            /// <summary>
            /// Returns the backing list itself, so Export(sequence.List, ...) walks exactly the
            /// order that Order built.
            /// </summary>
            public List<TComponent> List
            {
                get
                {
                    return m_List;
                }
            }

            private List<TComponent> m_List;
            private HashSet<TComponent> m_Hash;

            public int Count
            {
                get
                {
                    return m_List.Count;
                }
            }

            /// <summary>
            /// No duplicate check here; the Order* methods test Contains first. An item added twice
            /// would appear twice in the list but once in the set, and one Remove would then clear
            /// its membership while a copy stays listed.
            /// </summary>
            public void Add(TComponent item)
            {
                m_List.Add(item);
                m_Hash.Add(item);
            }

            public void Remove(TComponent item)
            {
                m_List.Remove(item);
                m_Hash.Remove(item);
            }

            public bool Contains(TComponent item)
            {
                return m_Hash.Contains(item);
            }

            public TComponent[] ToArray()
            {
                return m_List.ToArray();
            }

            /// <summary>
            /// Walks the list in insertion order. Changing the list during the walk makes
            /// List&lt;T&gt;'s enumerator throw.
            /// </summary>
            public IEnumerator<TComponent> GetEnumerator()
            {
                foreach (TComponent item in m_List)
                {
                    yield return item;
                }
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        /// <summary>
        /// A stack with a hash set mirror. The set holds each item once, so Push twice then Pop
        /// once would leave Contains false. The Order* methods push only entries that are not
        /// already underway, so this does not arise there.
        /// </summary>
        public class HashedStack<TComponent>
        {

            public HashedStack()
            {
                m_Stack = new Stack<TComponent>();
                m_Hash = new HashSet<TComponent>();
            }

            private Stack<TComponent> m_Stack;
            private HashSet<TComponent> m_Hash;

            public int Count
            {
                get
                {
                    return m_Stack.Count;
                }
            }

            public void Push(TComponent item)
            {
                m_Stack.Push(item);
                m_Hash.Add(item);
            }

            public TComponent Pop()
            {
                TComponent item = m_Stack.Pop();
                m_Hash.Remove(item);
                return item;
            }

            /// <summary>
            /// Stack&lt;T&gt;.Peek throws on an empty stack. The Order* methods call it only after
            /// Contains returned true, so the stack is not empty then.
            /// </summary>
            public TComponent Peek()
            {
                TComponent item = m_Stack.Peek();
                return item;
            }

            public bool Contains(TComponent item)
            {
                return m_Hash.Contains(item);
            }

            /// <summary>
            /// Stack&lt;T&gt;.ToArray lists the top first, in pop order. ShowUnderway depends on
            /// that ordering to print the chain.
            /// </summary>
            public TComponent[] ToArray()
            {
                return m_Stack.ToArray();
            }
        }

        /// <summary>
        /// GetReference returns this for a null ID, and ExportNames always defines it first, mapped
        /// to ObjectID.Null, so a reader can resolve it.
        /// </summary>
        private const string SymbolOfNull = "@NULL@";
        private System.Xml.XmlWriterSettings m_Settings;
        private string m_DirectoryName;
        private string m_FileName;
        private string m_Extension;
        private string m_FilePath;
        private string m_FileNameWithExtension;
        private IRepository m_Repository;
        private Stream m_Stream;
        /// <summary>
        /// Checked only after a whole object is written, so a file can pass this size by part of
        /// one object before the rollover.
        /// </summary>
        private long m_MaxFileLength;
        /// <summary>
        /// Counts the paths built so far. The first path has no suffix, and later ones get _1, _2
        /// and so on.
        /// </summary>
        private int m_FileCount;
        private ExportOptions m_Options;

        /// <summary>
        /// Lowest RefCount that earns a symbolic name. It starts at 0, and while AnonymousIDs is
        /// set it is held at 0, so every entry with a RefCount of at least 0 is named.
        /// </summary>
        protected int m_SymbolizeRefCountLimit;

        public XportContext(IRepository repository, string filepath)
            : this(repository, filepath, ExportOptions.None)
        {
        }

        /// <summary>
        /// Filled by Export before anything is written. A GetReference call made before that
        /// returns raw IDs.
        /// </summary>
        private Dictionary<ObjectID, Entry> SymbolicNames = new Dictionary<ObjectID, Entry>();

        /// <summary>
        /// Opens the first file at once, and FileMode.Create truncates any file already at that
        /// path. A folder that does not exist makes the FileStream constructor throw here.
        /// </summary>
        public XportContext(IRepository repository, string filepath, ExportOptions exportOptions)
        {
            m_Repository = repository;
            m_Settings = new XmlWriterSettings();
            m_Settings.Indent = true;
            m_Settings.IndentChars = "  ";
            m_Settings.OmitXmlDeclaration = false;
            m_Settings.NewLineOnAttributes = false;
            m_Settings.CheckCharacters = false;

            // Path.GetDirectoryName gives an empty string for a bare name, so "out.xml" becomes
            // "." plus the separator plus "out.xml", relative to the working directory.
            m_DirectoryName = Path.GetDirectoryName(filepath);
            if (string.IsNullOrEmpty(m_DirectoryName))
            {
                m_DirectoryName = ".";
            }

            m_FileName = Path.GetFileNameWithoutExtension(filepath);
            m_Extension = Path.GetExtension(filepath);
            Options = exportOptions;
            // 512 * 1024 * 1024 = 536,870,912, which still fits in int before widening to long.
            m_MaxFileLength = 512 * 1024 * 1024; // 512 MB
            m_FileCount = 0;
            m_Stream = null;

            // Must come before _OpenFile, because it is what sets m_FilePath.
            _NextFilePath();
            _OpenFile(m_FilePath);
        }

        /// <summary>
        /// Example for "data/export.xml": the first call gives "export.xml", the second
        /// "export_1.xml", the third "export_2.xml". The count goes up only after the name is
        /// built, and Length logs as 0 on the first call because no stream is open yet.
        /// </summary>
        private void _NextFilePath()
        {
            System.Text.StringBuilder pathBuilder = new System.Text.StringBuilder();
            pathBuilder.Append(m_FileName);

            if (0 < m_FileCount)
            {
                pathBuilder.Append("_").Append(m_FileCount.ToString());
            }

            pathBuilder.Append(m_Extension);
            m_FileNameWithExtension = pathBuilder.ToString();

            pathBuilder.Clear();
            pathBuilder.Append(m_DirectoryName).Append(Path.DirectorySeparatorChar);
            pathBuilder.Append(m_FileNameWithExtension);
            m_FilePath = pathBuilder.ToString();

            Log.InfoFormat("next file:{0} L={1}", m_FilePath, Length);

            ++m_FileCount;
        }

        /// <summary>
        /// Replaces m_Stream and m_Writer outright, so callers must close the previous ones first,
        /// as the rollover in Export does. Each file opens its own "VELNENEX" root, and only the
        /// first one later gets Version and Main attributes.
        /// </summary>
        private void _OpenFile(string filepath)
        {
            m_Stream = new FileStream(filepath, FileMode.Create, FileAccess.Write);
            m_Writer = XmlWriter.Create(m_Stream, m_Settings);
            // Passing true declares the document standalone. Every file, continuation files
            // included, gets its own "VELNENEX" root.
            Writer.WriteStartDocument(true);
            Writer.WriteStartElement("VELNENEX");
        }

        public long Length
        {
            get
            {
                if (m_Stream != null)
                {
                    return m_Stream.Length;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Turning AnonymousIDs on forces the limit to 0. Turning it off later does not bring back
        /// an earlier limit.
        /// </summary>
        public ExportOptions Options
        {
            get
            {
                return m_Options;
            }
            set
            {
                m_Options = value;

                if ((m_Options & ExportOptions.AnonymousIDs) != 0)
                {
                    m_SymbolizeRefCountLimit = 0;
                }
            }
        }

        public bool AnonymousIDs
        {
            get
            {
                return (Options & ExportOptions.AnonymousIDs) != 0;
            }
            set
            {
                if (value)
                {
                    Options |= ExportOptions.AnonymousIDs;
                }
                else
                {
                    Options &= ~ExportOptions.AnonymousIDs;
                }
            }
        }

        /// <summary>
        /// Ignored while AnonymousIDs is set, so a limit has effect only when it is set with
        /// anonymous IDs off.
        /// </summary>
        public int SymbolizeRefCountLimit
        {
            get
            {
                return m_SymbolizeRefCountLimit;
            }
            set
            {
                if (!AnonymousIDs)
                {
                    m_SymbolizeRefCountLimit = value;
                }
            }
        }


        private XmlWriter m_Writer;
        public XmlWriter Writer
        {
            get
            {
                return m_Writer;
            }
        }

        public void AddObject(IValueProperty<ObjectID> src)
        {
        }

        /// <summary>
        /// Always false, so this context treats no reference as external.
        /// </summary>
        public bool IsExternalReference(IValueProperty<ObjectID> src)
        {
            return false;
        }

        public string GetReference(ObjectID id)
        {
            if (id.IsNull())
            {
                return SymbolOfNull;
            }

            string result;

            Entry entry;
            if (SymbolicNames.TryGetValue(id, out entry))
            {
                result = entry.SymbolicName;
            }
            else
            {
                result = id.ToString();
            }

            return result;
        }

        /// <summary>
        /// Nulls the stream and writer, so a second call does nothing. Any later write through
        /// Writer meets a null writer.
        /// </summary>
        public void Close()
        {
            if (m_Stream != null)
            {
                Writer.Flush();
                Writer.Close();
                m_Stream.Close();
                m_Writer = null;
                m_Stream = null;
            }
        }

        /// <summary>
        /// Debug listing of the sequence with reference counts. For external entries it adds the
        /// full dotted path.
        /// </summary>
        public void ShowOrder(HashedList<Entry> sequence)
        {
            Log.DebugFormat(">>>> Show Order >>>>");
            foreach (Entry entry in sequence)
            {
                Object obj = entry.GetData();
                if (obj != null)
                {
                    if (entry.External)
                    {
                        Log.DebugFormat("{0} #{1} : {2} -->[{3}]", obj.ObjectID, entry.RefCount, obj.Name, obj._FullPath('.'));
                    }
                    else
                    {
                        Log.DebugFormat("{0} #{1} : {2} ", obj.ObjectID, entry.RefCount, obj.Name);
                    }
                }
            }
            Log.DebugFormat("<<<< Show Sequence <<<<");
        }

        public void ShowSequence(HashedList<Entry> sequence)
        {
            Log.DebugFormat(">>>> Show Sequence >>>>");
            foreach (Entry entry in sequence)
            {
                Object obj = entry.GetData();
                if (obj != null)
                {
                    Log.DebugFormat("{0} : {1}", obj.ObjectID, obj.Name);
                }
            }
            Log.DebugFormat("<<<< Show Sequence <<<<");
        }

        /// <summary>
        /// Logs the cycle that led back to entry. Example: A, B and C are pushed and A is met
        /// again. ToArray gives [C, B, A] and p = 2, so the loop prints A --&gt; B --&gt; C --&gt;
        /// and the message ends with A. An entry not on the stack gives p = -1 and an empty chain.
        /// </summary>
        public void ShowUnderway(string caller, Entry entry, HashedStack<Entry> underway)
        {
            Object obj = entry.GetData();
            if (obj == null)
            {
                return;
            }

            Entry[] array = underway.ToArray();
            int p = Array.IndexOf(array, entry);

            System.Text.StringBuilder s = new System.Text.StringBuilder();
            for (int i = p; 0 <= i; --i)
            {
                Object o = array[i].GetData();
                if (o != null)
                {
                    s.Append(string.Format("{0} ({1}) --> ", o.Name, o.ObjectID));
                }
                else
                {
                    s.Append(string.Format("{0} ({1}) --> ", "<not found>", array[i].ObjectID));
                }
            }

            Log.Warn(string.Format("{0}) Export maybe wrong: {1}{2} ({3})", caller, s, obj.Name, obj.ObjectID));
        }

        /// <summary>
        /// All references by the underway objects must be inspected for reassignment.
        /// An entry which is out of order will violate the condition which said that an under way ojbect may not be in the sequence.
        /// After this violation the entry must be reassigned in the correct place.
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="sequence"></param>
        /// <param name="underway"></param>
        private void OutOfOrder(string caller, Entry entry, HashedList<Entry> sequence, HashedStack<Entry> underway)
        {
            // Entries whose data is missing, and non-type entries, are left as they are. Only
            // types get the repair below.
            Object obj = entry.GetData();
            if (obj == null)
            {
                return;
            }

            if (obj is Type)
            {
                // If the out of order item is a Type, its reference is spurious and its cause may be complex.
                // The reference to an out of ordered object must be inspected to determine if it is really a
                // spurious reference or not. If it not strictly required by the referencer, it may be re-directed
                // to one which is in sequence.
                // If the reference is determined to be a one of a parent, it cannot be redirected.
                if (!ParentsDependsOn(entry, underway))
                {
                    // A fresh underway stack lets OrderDirectTypes visit the type's type uses even
                    // though they are underway in the outer walk. Any type it appends reaches the
                    // sequence before the outer frames finish.
                    OrderDirectTypes(entry, sequence, new HashedStack<Entry>());
                }
                else
                {
                    // This means that a type derived from another, which can cause
                    // a loop of order demands 
                    ShowUnderway(caller, entry, underway);
                }
            }
        }

        /// <summary>
        /// Pops type entries off the top of underway until it reaches entry (true), meets a
        /// non-type (false) or empties the stack (stays true). The popped entries then go back in
        /// their first order. Example: the stack from bottom to top is [Obj, T1, T2] and entry is
        /// T1. T2 moves to the buffer, T1 matches, the result is true, and T2 is pushed back.
        /// </summary>
        private bool ParentsDependsOn(Entry entry, HashedStack<Entry> underway)
        {
            bool result;
            Object obj = entry.GetData();
            if (obj == null)
            {
                return false;
            }

            if (obj is Type)
            {
                Stack<Entry> buffer = new Stack<Entry>();
                bool recursion = false;
                result = true;
                while (!recursion && result)
                {
                    if (underway.Count <= 0)
                    {
                        break;
                    }
                    if (underway.Peek() == entry)
                    {
                        recursion = true;
                    }
                    else if (underway.Peek().GetData() is Type)
                    {
                        buffer.Push(underway.Pop());
                    }
                    else
                    { 
                        result = false;
                    }
                }

                // Restoring the stack matters because the calling Order* frames will Pop their own
                // entries later. The HashedStack Push also adds the popped entries back into its
                // membership set.
                while (buffer.Count > 0)
                {
                    underway.Push(buffer.Pop());
                }
            }
            else
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Fixx order by iterating through Uses = Derived + Referenced + Owned
        /// </summary>
        private void OrderDirectTypes(Entry entry, HashedList<Entry> sequence, HashedStack<Entry> underway)
        {
            // Follows only type uses, depth first, and appends each type after the types it uses.
            if (!sequence.Contains(entry))
            {
                if (!underway.Contains(entry))
                {
                    underway.Push(entry);
                    foreach (Entry use in entry.Uses)
                    {
                        if (use.GetData() is Type)
                        {
                            OrderDirectTypes(use, sequence, underway);
                        }
                    }
                    if (!sequence.Contains(entry))
                    {
                        sequence.Add(entry);
                    }
                    underway.Pop();
                }
                else if (underway.Peek() != entry)
                {
                    // This may be wrong due to that the next (below) uses will be appended by the next if:
                    ShowUnderway("OrderDirectTypes", entry, underway);
                    // When a cycle is met, an ObjectType entry is appended at once and other types
                    // are left to the frame that pushed them. An entry on top of the stack is a
                    // direct self-use and is skipped without a warning.
                    if (entry.GetData() is Types.ObjectType && !sequence.Contains(entry))
                    {
                        sequence.Add(entry);
                    }
                }
            }
        }

        /// <summary>
        /// Two passes over Uses: non-type uses are ordered first, then type uses.
        /// OrderNonTypeChilds and OrderObjectChilds walk the same way.
        /// </summary>
        private void OrderTypeChilds(Entry entry, HashedList<Entry> sequence, HashedStack<Entry> underway)
        {
            foreach (Entry use in entry.Uses)
            {
                if (!(use.GetData() is Type))
                {
                    OrderNonTypeObjects(use, sequence, underway);
                }
            }

            foreach (Entry use in entry.Uses)
            {
                if (use.GetData() is Type)
                {
                    OrderTypeObjects(use, sequence, underway);
                }
            }
        }

        /// <summary>
        /// Type sequence
        /// 
        /// From the core nad category there should not be references out of the category
        /// However might be non-type references in attributes
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="sequence"></param>
        /// <param name="underway"></param>
        private void OrderTypeObjects(Entry entry, HashedList<Entry> sequence, HashedStack<Entry> underway)
        {
            // Post-order: the entry is appended after its uses.
            if (!sequence.Contains(entry))
            {
                if (!underway.Contains(entry))
                {
                    underway.Push(entry);
                    OrderTypeChilds(entry, sequence, underway);
                    // Checked again because a cycle repair through OutOfOrder and OrderDirectTypes
                    // may already have appended this entry while its uses were being visited.
                    // Without the check it would be listed twice.
                    if (!sequence.Contains(entry))
                    {
                        sequence.Add(entry);
                    }
                    underway.Pop();
                }
                else if (underway.Peek() != entry)
                {
                    OutOfOrder("OrderTypeObjects", entry, sequence, underway);
                }
            }
        }

        private void OrderNonTypeChilds(Entry entry, HashedList<Entry> sequence, HashedStack<Entry> underway)
        {

            foreach (Entry use in entry.Uses)
            {
                if (!(use.GetData() is Type))
                {
                    OrderNonTypeObjects(use, sequence, underway);
                }
            }

            foreach (Entry use in entry.Uses)
            {
                if (use.GetData() is Type)
                {
                    OrderTypeObjects(use, sequence, underway);
                }
            }
        }

        private void OrderNonTypeObjects(Entry entry, HashedList<Entry> sequence, HashedStack<Entry> underway)
        {
            // Same post-order scheme as OrderTypeObjects, reached for uses that are not types.
            if (!sequence.Contains(entry))
            {
                if (!underway.Contains(entry))
                {
                    underway.Push(entry);
                    OrderNonTypeChilds(entry, sequence, underway);
                    if (!sequence.Contains(entry))
                    {
                        sequence.Add(entry);
                    }
                    underway.Pop();
                }
                else if (underway.Peek() != entry)
                {
                    OutOfOrder("OrderNonTypeObjects", entry, sequence, underway);
                }
            }
        }

        private void OrderObjectChilds(Entry entry, HashedList<Entry> sequence, HashedStack<Entry> underway)
        {
            foreach (Entry use in entry.Uses)
            {
                if (!(use.GetData() is Type))
                {
                    OrderNonTypeObjects(use, sequence, underway);
                }
            }

            foreach (Entry use in entry.Uses)
            {
                if (use.GetData() is Type)
                {
                    OrderTypeObjects(use, sequence, underway);
                }
            }
        }

        /// <summary>
        /// Entry point of the walk for each requested object. It is the same post-order visit, and
        /// OutOfOrder handles cycles.
        /// </summary>
        private void OrderObjects(Entry entry, HashedList<Entry> sequence, HashedStack<Entry> underway)
        {
            if (!sequence.Contains(entry))
            {
                if (!underway.Contains(entry))
                {
                    underway.Push(entry);
                    OrderObjectChilds(entry, sequence, underway);
                    if (!sequence.Contains(entry))
                    {
                        sequence.Add(entry);
                    }
                    underway.Pop();
                }
                else if (underway.Peek() != entry)
                {
                    OutOfOrder("OrderObjects", entry, sequence, underway);
                }
            }
        }

        private HashedList<Entry> Order(Structure.Context<Entry> structure, List<ObjectID> objects)
        {
            // One sequence for all requested objects, so an entry reached from an earlier object
            // is not ordered or listed again.
            HashedList<Entry> sequence = new HashedList<Entry>();
            HashedStack<Entry> underway = new HashedStack<Entry>();

            int cntObjOrders = 0;
            foreach (ObjectID objID in objects)
            {
                cntObjOrders++;

                Entry entry = structure.Structure[objID];
                OrderObjects(entry, sequence, underway);

                // Logs progress after every 1000 requested objects, not after every 1000 ordered
                // entries.
                if (cntObjOrders % 1000 == 0)
                {
                    Log.InfoFormat("{0}. Object ordered", cntObjOrders);
                }
            }

            return sequence;
        }

        /// <summary>
        /// Works on a copy sorted by RefCount, highest first, so the most used entries claim the
        /// plain names before clashes add a parent or number. The entries are shared objects, so
        /// the names set here also show on the caller's sequence. The sorted copy is what gets
        /// returned.
        /// </summary>
        public IEnumerable<Entry> ComposeSymbolicNames(List<Entry> sequence, int refCountLimit)
        {
            List<Entry> names = new List<Entry>(sequence);
            names.Sort((Entry e1, Entry e2) =>
            {
                return e1.RefCount > e2.RefCount ? -1 : 1;
            });

            HashSet<string> taken = new HashSet<string>();
            foreach (Entry entry in names)
            {
                if (entry.RefCount >= refCountLimit)
                {
                    Object obj = entry.GetData();
                    if (obj != null)
                    {
                        string name = obj.Name;

                        char first;
                        // The prefix marks the kind. The Singleton test runs first, so a Singleton
                        // that is also an ObjectType gets '#'.
                        if (obj is Singleton)
                        {
                            first = '#';
                        }
                        else if (obj is Types.ObjectType)
                        {
                            first = '$';
                        }
                        else if (obj is Dictionary)
                        {
                            first = '~';
                        }
                        else
                        {
                            first = '@';
                        }

                        if (string.IsNullOrEmpty(name))
                        {
                            name = obj._ComplexType.Name;
                        }

                        if (!string.IsNullOrEmpty(name))
                        {
                            // Example: "List<Point, 3>" loses its space to give "List<Point,3>".
                            // '<' becomes '$', and '>' and ',' are dropped, giving "List$Point3".
                            // With the '@' prefix the name is "@List$Point3".
                            name = name
                                .TrimEnd(new char[] { '.', ' ', '/', '\\' })
                                .Replace(" ", "")
                                .Replace("<", "$")
                                .Replace(">", "")
                                .Replace(",", "");
                        }

                        // Covers names that were empty at the start or became empty after
                        // trimming, such as ".".
                        if (string.IsNullOrEmpty(name))
                        {
                            name = "Object";
                        }

                        // On a clash the cleaned parent name is put in front, and only when the
                        // parent has a name. Example: a second "@Item" whose parent is "Group A"
                        // becomes "@GroupA.Item".
                        if (taken.Contains(first + name))
                        {
                            Object parent = obj._Parent;
                            if (parent != null && !string.IsNullOrEmpty(parent.Name))
                            {
                                name = parent.Name
                                    .TrimEnd(new char[] { '.', ' ', '/', '\\' })
                                    .Replace(" ", "")
                                    .Replace("<", "$")
                                    .Replace(">", "")
                                    .Replace(",", "") + "." + name;
                            }
                        }
                        {
                            string model = name;
                            int index = 1;
                            // If the name is still taken, numbers are added to the model:
                            // "GroupA.Item.1", then "GroupA.Item.2", and so on until the name is
                            // free.
                            while (taken.Contains(first + name))
                            {
                                name = model + "." + (index++).ToString();
                            }
                        }

                        entry.SymbolicName = first + name;
                        taken.Add(entry.SymbolicName);
                    }
                }
            }

            return names;
        }

        /// <summary>
        /// Writes one Define per named entry, mapping the name to an ID. The null define always
        /// comes first, and the rest are sorted by name. Entries below the limit have no name and
        /// are skipped.
        /// </summary>
        protected virtual void ExportNames(IEnumerable<Entry> names)
        {
            Writer.WriteStartElement("Define");
            Writer.WriteAttributeString("Name", SymbolOfNull);
            Writer.WriteAttributeString("ID", ObjectID.Null.ToString());
            Writer.WriteEndElement();

            foreach (Entry entry in names.OrderBy(Entry => Entry.SymbolicName))
            {
                if (string.IsNullOrEmpty(entry.SymbolicName))
                {
                    continue;
                }
                else
                {
                    Object obj = entry.GetData();
                    if (obj != null)
                    {
                        Writer.WriteStartElement("Define");
                        Writer.WriteAttributeString("Name", entry.SymbolicName);

                        // With anonymous IDs, only internal objects that are neither types nor
                        // singletons get "NEW". External entries, types and singletons keep their
                        // real IDs so that they still resolve on import.
                        if (AnonymousIDs && !entry.External
                            && !(obj is Types.ObjectType)
                            && !(obj is Singleton))
                        {
                            // Objects MUST have explicit ID to be constructed
                            Writer.WriteAttributeString("ID", "NEW");
                        }
                        else
                        {
                            Writer.WriteAttributeString("ID", obj.ObjectID.ToString());
                        }

                        Writer.WriteEndElement();
                    }
                }
            }
        }

        /// <summary>
        /// Dictionary must be a valid category
        /// </summary>
        /// <param name="dict"></param>
        private void _ExportDict(Dictionary dict)
        {
            // The folder is named after the dictionary and placed under this context's output
            // folder. Member files are written into it, and a nested context creates deeper
            // folders for nested dictionaries.
            string dictPath = Util.CorrectPathname(dict.Name);
            string rootPath = m_DirectoryName;
            Directory.CreateDirectory(rootPath + Path.DirectorySeparatorChar + dictPath);

            Writer.WriteComment("   ");
            {
                System.Text.StringBuilder labelBuilder = new System.Text.StringBuilder();
                labelBuilder.Append(" Object=");
                labelBuilder.Append(dict.Name);
                labelBuilder.Append(" Class=");
                labelBuilder.Append(dict._Property.ComplexValueType.Name);
                labelBuilder.Append(" ");

                Writer.WriteComment(labelBuilder.ToString());
            }
            Writer.WriteComment("   ");

            {
                // The dictionary's own element is written in this file. Its members are not
                // written here; each one becomes a File element that points to a separate
                // document.
                Writer.WriteStartElement("Object");
                string dictRef = GetReference(dict.ObjectID);
                Writer.WriteAttributeString("ID", dictRef);
                Writer.WriteAttributeString("Class", GetReference(dict.Class));
                dict._ComplexType._ExportDictionary(this, dict._Property, false);
                Writer.WriteEndElement();

                System.Text.StringBuilder pathBuilder = new System.Text.StringBuilder();
                for (int i = 0; i < dict.Objects.Count; ++i)
                {
                    ObjectID objID = dict.Objects[i];
                    // Members with no local object are skipped, and they get no File element.
                    IObjectProperty objProp = m_Repository.getLocalObject(objID);
                    if (objProp != null)
                    {
                        pathBuilder.Length = 0;
                        Object obj = objProp.ComplexValue as Object;

                        // The dictRef prefix or directory must be flat during export because 
                        // VELNENEX reference notation cannot handle so.
                        pathBuilder.Append(dictPath);
                        pathBuilder.Append(Path.DirectorySeparatorChar);
                        // Members whose class is the standard object type get a '$' file prefix.
                        // Example: in "Colors", the type "Red" goes to Colors/$Red.xml and the
                        // object "Blue" to Colors/Blue.xml.
                        if (obj.Class.Equals(Standard.ObjectTypeID))
                        {
                            pathBuilder.Append("$");
                        }

                        pathBuilder.Append(Tools.General.Strings.FileName.MakeValid(obj.Name, true));
                        pathBuilder.Append(".xml");
                        string path = pathBuilder.ToString();
                        // File must be flat during import

                        Writer.WriteStartElement("File");
                        // The relative path is written, and Target links the file back to the
                        // dictionary's reference.
                        Writer.WriteAttributeString("Path", path);
                        Writer.WriteAttributeString("Target", dictRef);
                        Writer.WriteEndElement();

                        pathBuilder.Length = 0;
                        pathBuilder.Append(rootPath);
                        pathBuilder.Append(Path.DirectorySeparatorChar);
                        pathBuilder.Append(path);

                        // The nested context reads from the base repository with the same options.
                        // A member that is itself a dictionary is therefore split again under its
                        // own folder.
                        IExportContext context = new XportContext(m_Repository.BaseRepository, pathBuilder.ToString(), Options);
                        context.Export(objID);
                        // Export has already closed the nested context, so this Close finds no
                        // stream and does nothing.
                        context.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Writes a comment banner and then an Object element whose ID and Class go through
        /// GetReference, so they carry symbolic names where these exist. Objects in the top list
        /// take the top-object path of their complex type.
        /// </summary>
        protected virtual void ExportObject(Object obj, bool topObject)
        {
            Writer.WriteComment("   ");
            System.Text.StringBuilder labelBuilder = new System.Text.StringBuilder();
            labelBuilder.Append(" Object=");
            labelBuilder.Append(obj.Name);
            labelBuilder.Append(" Class=");
            labelBuilder.Append(obj._Property.ComplexValueType.Name);
            labelBuilder.Append(" ");
            Writer.WriteComment(labelBuilder.ToString());
            Writer.WriteComment("   ");

            Writer.WriteStartElement("Object");
            Writer.WriteAttributeString("ID", GetReference(obj.ObjectID));
            Writer.WriteAttributeString("Class", GetReference(obj.Class));

            if (topObject)
            {
                obj._ComplexType._ExportTopObject(this, obj._Property);
            }
            else
            {
                obj._ComplexType._ExportComplex(this, obj._Property);
            }

            Writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the header attributes, the Defines, then either the dictionary layout or every
        /// non-external entry in sequence order. Exceptions are logged and rethrown, and Close always runs.
        /// A failed export therefore leaves a truncated file and the caller gets the exception.
        /// Because the stream is closed at the end, a context can run Export only once.
        /// </summary>
        public void Export(List<Entry> sequence, List<ObjectID> topObjects)
        {
            try
            {
                Log.InfoFormat("Export Objects >>>");

                // A set of the top IDs, so the per-object top check is constant time.
                HashSet<ObjectID> topHash = new HashSet<ObjectID>(topObjects);

                // Names must be composed and registered before the first GetReference call,
                // including the call for Main below. Otherwise references would fall back to raw
                // IDs.
                IEnumerable<Entry> names = ComposeSymbolicNames(sequence, SymbolizeRefCountLimit);

                foreach (Entry name in names)
                {
                    if (!string.IsNullOrEmpty(name.SymbolicName))
                    {
                        // Dictionary.Add throws on a duplicate ObjectID; that exception is logged
                        // and rethrown below, and the export stops.
                        SymbolicNames.Add(name.ObjectID, name);
                    }
                }

                // An empty topObjects throws here. The catch below logs the exception and rethrows
                // it. Example of a Main value: "$Shape,@Item.1".
                string mainRef = GetReference(topObjects[0]);
                for (int i = 1; i < topObjects.Count; ++i)
                {
                    mainRef += "," + GetReference(topObjects[i]);
                }

                // These attributes land on the root element that _OpenFile opened. They must come
                // before the comments, because XmlWriter accepts no attribute after element
                // content.
                Writer.WriteAttributeString("Version", string.Format("{0}.{1}", 1, 0));
                Writer.WriteAttributeString("Main", mainRef);
                Writer.WriteComment("   ");
                Writer.WriteComment("Defines");
                Writer.WriteComment("   ");
                ExportNames(names);

                bool exportedAsDict = false;
                // The dictionary layout applies only with exactly one top object that resolves to
                // a Dictionary. Any other case falls through to the plain object walk.
                if (Options.HasFlag(ExportOptions.SeparateDicts))
                {
                    // Only 1 allowed
                    if (topObjects.Count == 1)
                    {
                        Dictionary dict = m_Repository.TryGetObject(topObjects[0])?.ObjectValue as Dictionary;
                        if (dict != null)
                        {
                            _ExportDict(dict);
                            exportedAsDict = true;
                        }
                    }
                }

                if (!exportedAsDict)
                {
                    // Counts the internal entries, including any whose data is later missing and
                    // skipped, for logging and for the rollover estimate.
                    int cntSeq = 0;
                    foreach (Entry entry in sequence)
                    {
                        if (!entry.External)
                        {
                            cntSeq++;
                        }
                    }
                    Log.Info($"Export {cntSeq} Objects");

                    int remained = cntSeq;
                    int written = 0;
                    int cntFiles = 0;
                    long msec = 0;

                    System.Diagnostics.Stopwatch timer = new System.Diagnostics.Stopwatch();
                    timer.Start();

                    foreach (Entry entry in sequence)
                    {
                        if (!entry.External)
                        {
                            Object obj = entry.GetData();
                            if (obj == null)
                            {
                                continue;
                            }
                            {
                                ExportObject(obj, topHash.Contains(obj.ObjectID));

                                ++written;
                                // Rollover order: build the next name first so that Continue can
                                // point to it. Then close Continue and this file's root, close the
                                // writer and stream, and start the new file with its own root.
                                if (m_MaxFileLength < Length)
                                {
                                    // Keeps the name of the file that is being finished; the new
                                    // file's opening comment quotes it.
                                    string nextFile = m_FileNameWithExtension;

                                    _NextFilePath();

                                    Writer.WriteStartElement("Continue");
                                    Writer.WriteAttributeString("Path", m_FileNameWithExtension);
                                    Writer.WriteEndElement();
                                    Writer.WriteEndElement();
                                    Writer.Close();
                                    m_Stream.Close();

                                    long mdt = timer.ElapsedMilliseconds / 1000; // sec
                                    msec += mdt;
                                    ++cntFiles;
                                    remained -= written;

                                    // Worked example: with 10000 objects and the first rollover
                                    // after 3000, remained becomes 7000. The average is (10000 -
                                    // 7000) / 1 = 3000 objects per file, and 7000 / 3000 = 2 files
                                    // are left.
                                    int filesRemaining = (cntSeq - remained) / cntFiles;
                                    int filesLeft = remained / filesRemaining;
                                    int leftSeconds = (int)(msec / cntFiles * filesLeft);
                                    Log.Info($"written objects {written}, remaining {cntSeq}, per file {filesRemaining}, files left {filesLeft}");

                                    written = 0;

                                    _OpenFile(m_FilePath);
                                    Writer.WriteComment($" continue from {nextFile} ");
                                }
                            }
                        }
                    }
                }

                // Closes the root of the file that is currently open, which is the last one after
                // any rollovers.
                Writer.WriteEndElement();

            }
            catch (Exception ex)
            {
                Log.ErrorFormat("(ExportContext) {0}\n{1}", ex.Message, ex.StackTrace);
                throw;
            }
            finally
            {
                // Runs on success and on failure alike. It flushes and closes the current file, so
                // this context cannot export again.
                Close();
            }
        }

        /// <summary>
        /// With SeparateDicts and a single object, that object is identified, ordered and exported
        /// on its own. Several objects are exported together in one document, since Export closes
        /// this context.
        /// </summary>
        public void Export(List<ObjectID> objects)
        {
            // The loop body runs once, because this branch requires a single object.
            if (Options.HasFlag(ExportOptions.SeparateDicts) && objects.Count == 1)
            {
                foreach (ObjectID id in objects)
                {
                    List<ObjectID> objIDs = new List<ObjectID>(new ObjectID[] { id });

                    Structure.Context<Entry> structure
                        = new Structure.Context<Entry>(m_Repository.BaseRepository).Identify(objIDs);

                    HashedList<Entry> sequence = Order(structure, objIDs);

                    Export(sequence.List, objIDs);
                }
            }
            else
            {
                // Structure comes from the base repository, and all requested objects are ordered
                // into one shared sequence for a single document.
                Structure.Context<Entry> structure
                    = new VELNENEX.Core.Structure.Context<Entry>(m_Repository.BaseRepository).Identify(objects);

                HashedList<Entry> sequence = Order(structure, objects);

                Export(sequence.List, objects);
            }
        }

        /// <summary>
        /// Convenience for a single object. It goes through the list overload and also closes this
        /// context.
        /// </summary>
        public void Export(ObjectID objectID)
        {
            Export(new List<ObjectID>(new ObjectID[] { objectID }));
        }
    }
}

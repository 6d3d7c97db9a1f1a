using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using log4net;
using VELNENEX.Core.Modification;
using VELNENEX.Core.Types;

namespace VELNENEX.Core
{
    /// <summary>
    /// Reads the XML that ExportContext and XportContext write into a repository: a root element
    /// &lt;VELNENEX Version="1.0" Main="id"&gt; holding &lt;Define Name ID&gt; (symbolic names used in
    /// place of IDs, each file its own), &lt;Object ID Class [Name Frozen]&gt;
    /// elements whose &lt;Field&gt; children are read by the types of the fields, &lt;File Path
    /// Target&gt; elements naming separately exported files and a &lt;Continue Path&gt; element naming
    /// the next file of the chain. References to objects that are not there yet are bound as soon
    /// as the object is read (so a type's field type may follow the type), the rest once the whole
    /// import has been read.
    /// </summary>
    public class ImportContext
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected IRepository m_Repository;
        protected ObjectID m_DefaultACLID;
        protected bool m_ExistingObject;
        protected Application m_Application;

        private readonly string m_StartPath;
        private XmlTextReader m_Reader;
        private string m_ReaderFilename;
        private string m_ReplaceSearch;
        private string m_ReplaceWith;
        private int m_ErrorCount;
        private Dictionary<string, ObjectID> m_Defines = new Dictionary<string, ObjectID>();
        private readonly Dictionary<Guid, string> m_OldFieldNames = new Dictionary<Guid, string>();
        private readonly Dictionary<Guid, string> m_NewFieldNames = new Dictionary<Guid, string>();

        public ImportContext(Application application, IRepository repository, ObjectID defaultACL, string startPath)
        {
            m_Application = application;
            m_Repository = repository;
            m_DefaultACLID = defaultACL;
            m_StartPath = string.IsNullOrEmpty(startPath) ? "." : startPath;
            Version = 10;
            References = new Dictionary<ObjectID, IValueProperty<ObjectID>>();
            UndefinedRefs = new Dictionary<ObjectID, List<UndefinedRefInfo>>();
            ObjectsParent = new Dictionary<ObjectID, ObjectID>();
            ObjectsGroup = new Dictionary<ObjectID, ObjectID>();
            ImportedObjects = new List<ObjectID>();
        }

        #region State

        public XmlTextReader Reader
        {
            get { return m_Reader; }
        }

        public IRepository Repository
        {
            get { return m_Repository; }
        }

        /// <summary> format version of the current file, "major.minor" as major*10+minor (1.0 = 10) </summary>
        public int Version { get; protected set; }

        public bool IsFrozen { get; set; }

        public ObjectID CurrentObjectID { get; set; }

        /// <summary> the object being read existed before the import </summary>
        public bool ExistingObject
        {
            get { return m_ExistingObject; }
        }

        /// <summary> containers of existing objects are emptied before the imported elements are added </summary>
        public bool ClearContainer { get; set; }

        /// <summary> class and type objects that already exist are left as they are </summary>
        public bool SkipClass { get; set; }

        /// <summary> first property that refers to an object, per referenced ID </summary>
        public Dictionary<ObjectID, IValueProperty<ObjectID>> References { get; private set; }

        public Dictionary<ObjectID, List<UndefinedRefInfo>> UndefinedRefs { get; private set; }

        /// <summary> child to parent / member to group links recorded by a remote import </summary>
        public Dictionary<ObjectID, ObjectID> ObjectsParent { get; private set; }
        public Dictionary<ObjectID, ObjectID> ObjectsGroup { get; private set; }

        public List<ObjectID> ImportedObjects { get; private set; }

        /// <summary> "old=new": every imported text has old replaced by new </summary>
        public void SetReplaceTextOption(string replaceText)
        {
            m_ReplaceSearch = null;
            m_ReplaceWith = null;
            if (!string.IsNullOrEmpty(replaceText))
            {
                int pos = replaceText.IndexOf('=');
                if (pos > 0)
                {
                    m_ReplaceSearch = replaceText.Substring(0, pos);
                    m_ReplaceWith = replaceText.Substring(pos + 1);
                }
            }
        }

        #endregion

        #region References

        /// <summary>
        /// ObjectID written in the XML; the root alias stands for the root of the repository.
        /// A symbolic name that no &lt;Define&gt; declares ($class, @object, ~dictionary of the view
        /// format of ExportViewContext) names an object of the file: it gets a new ID.
        /// Other text that is no ID gives ObjectID.Null, reported as an error unless it is a
        /// reference value (which may be empty).
        /// </summary>
        public ObjectID GetReference(string text, bool isReference)
        {
            ObjectID id;
            if (text != null && m_Defines.TryGetValue(text.Trim(), out id))
            {
                // symbolic name declared by a <Define> (XportContext output)
            }
            else if (text != null && text.Trim().Length > 1 && "$@~#".IndexOf(text.Trim()[0]) >= 0)
            {
                id = m_Defines[text.Trim()] = ObjectID.New();
            }
            else if (text == null || !ObjectID.TryParse(text.Trim(), out id))
            {
                if (!isReference)
                    Error("Invalid object ID: \"{0}\"", text);
                return ObjectID.Null;
            }
            if (id == Standard.RootAliasID)
                id = m_Repository.Root;
            return id;
        }

        private void AddUndefinedRef(ObjectID refID, UndefinedRefInfo info)
        {
            List<UndefinedRefInfo> infos;
            if (!UndefinedRefs.TryGetValue(refID, out infos))
            {
                infos = new List<UndefinedRefInfo>();
                UndefinedRefs.Add(refID, infos);
            }
            infos.Add(info);
        }

        public void AddUndefinedRef(ObjectID refID, IValueProperty<ObjectID> prop)
        {
            IXmlLineInfo li = m_Reader as IXmlLineInfo;
            AddUndefinedRef(refID, new UndefinedRefInfo(prop, li != null ? li.LineNumber : 0, li != null ? li.LinePosition : 0, m_ReaderFilename));
        }

        public void AddUndefinedRef(ObjectID refID, Detail detailHead)
        {
            IXmlLineInfo li = m_Reader as IXmlLineInfo;
            AddUndefinedRef(refID, new UndefinedRefInfo(detailHead, li != null ? li.LineNumber : 0, li != null ? li.LinePosition : 0, m_ReaderFilename));
        }

        /// <summary> binds every reference whose target exists now; the others are reported </summary>
        public virtual void BindRefs()
        {
            foreach (var pair in UndefinedRefs)
            {
                if (!pair.Key.IsValid())
                    continue;
                bool exists = m_Repository.tryGetObject(pair.Key) != null;
                foreach (UndefinedRefInfo info in pair.Value)
                {
                    if (exists)
                        info.Bind(m_Repository, pair.Key);
                    else
                        LogError(string.Format("Undefined reference to Object: {0} in {1}", pair.Key, info.PropertyInfoText()), info.LineNumber, info.LinePosition, info.ReaderFilename);
                }
            }
            UndefinedRefs.Clear();
        }

        /// <summary> enters the imported objects into the groups of their leaders </summary>
        public virtual void PopulateGroups()
        {
            foreach (ObjectID id in ImportedObjects)
            {
                Object obj = m_Repository.tryGet<Object>(id);
                if (obj == null || obj._IsFrozen || !obj.Group.IsValid())
                    continue;
                try
                {
                    GroupManager.GetGroupManager(obj._Repository).Register(obj, true);
                }
                catch (Exception e)
                {
                    Error("IMPORT: group of {0} not registered: {1}", id, e.Message);
                }
            }
        }

        #endregion

        #region Reader helpers

        /// <summary> reads until a node of the given type </summary>
        public void SkipTo(XmlNodeType nodeType)
        {
            while (!m_Reader.EOF && m_Reader.NodeType != nodeType)
            {
                m_Reader.Read();
            }
        }

        /// <summary> the reader is on a node of this name and type </summary>
        public bool Accept(string name, XmlNodeType nodeType)
        {
            return m_Reader.NodeType == nodeType && m_Reader.Name == name;
        }

        /// <summary> text of the current node (empty before an end element), the reader moved past it </summary>
        public string ReadFromReaderAsString()
        {
            string result = "";
            if (m_Reader.NodeType == XmlNodeType.Text || m_Reader.NodeType == XmlNodeType.CDATA || m_Reader.NodeType == XmlNodeType.SignificantWhitespace)
            {
                result = m_Reader.Value;
                m_Reader.Read();
            }
            if (m_ReplaceSearch != null)
                result = result.Replace(m_ReplaceSearch, m_ReplaceWith);
            return result;
        }

        public void Error(string format, params object[] args)
        {
            IXmlLineInfo li = m_Reader as IXmlLineInfo;
            string message = args != null && args.Length > 0 ? string.Format(format, args) : format;
            LogError(message, li != null ? li.LineNumber : 0, li != null ? li.LinePosition : 0, m_ReaderFilename);
        }

        public void LogError(string message, int lineNumber, int linePosition, string filename)
        {
            m_ErrorCount++;
            Log.ErrorFormat("{0} (Line:{1}, Pos:{2}, File:{3})", message, lineNumber, linePosition, filename);
        }

        #endregion

        #region Field name lists (class definitions that are imported over existing ones)

        public void _ResetNamesList()
        {
            m_OldFieldNames.Clear();
            m_NewFieldNames.Clear();
        }

        public void _AddToFieldsListOld(Guid fieldID, string name)
        {
            m_OldFieldNames[fieldID] = name;
        }

        public void _AddToFieldsListNew(Guid fieldID, string name)
        {
            m_NewFieldNames[fieldID] = name;
        }

        /// <summary> logs fields that were dropped, added or renamed by the import </summary>
        public void _ShowNamesListDiff()
        {
            foreach (var pair in m_OldFieldNames)
            {
                string newName;
                if (!m_NewFieldNames.TryGetValue(pair.Key, out newName))
                    Log.WarnFormat("IMPORT: field {0} ({1}) no longer defined", pair.Value, pair.Key);
                else if (newName != pair.Value)
                    Log.WarnFormat("IMPORT: field {0} renamed to {1} ({2})", pair.Value, newName, pair.Key);
            }
            foreach (var pair in m_NewFieldNames)
            {
                if (!m_OldFieldNames.ContainsKey(pair.Key))
                    Log.InfoFormat("IMPORT: field {0} ({1}) added", pair.Value, pair.Key);
            }
        }

        #endregion

        #region Import

        /// <summary>
        /// Imports a file and the files it names, then binds the open references and fills the
        /// groups. mainObjects gets the Main object of the file. Returns Status.ID.Success, or
        /// ObjectNotFound when the file is missing and UnknownMessage when it is no import file.
        /// </summary>
        public ObjectID ImportFile(string filename, out List<ObjectID> mainObjects)
        {
            mainObjects = new List<ObjectID>();
            string path = filename;
            if (!File.Exists(path) && !Path.IsPathRooted(path))
                path = Path.Combine(m_StartPath, filename);
            if (!File.Exists(path))
            {
                LogError("Import file not found", 0, 0, filename);
                return VELNENEX.Core.Status.ID.ObjectNotFound;
            }
            try
            {
                if (!ImportOneFile(path, mainObjects))
                    return VELNENEX.Core.Status.ID.UnknownMessage;
                BindRefs();
                PopulateGroups();
            }
            catch (XmlException e)
            {
                LogError("IMPORT: " + e.Message, e.LineNumber, e.LinePosition, m_ReaderFilename ?? path);
                return VELNENEX.Core.Status.ID.UnknownMessage;
            }
            Log.InfoFormat("IMPORT: {0} objects from {1}, {2} errors", ImportedObjects.Count, path, m_ErrorCount);
            return VELNENEX.Core.Status.ID.Success;
        }

        private static string RelativePath(string baseFile, string relative)
        {
            relative = relative.Replace('\\', Path.DirectorySeparatorChar);
            if (Path.IsPathRooted(relative))
                return relative;
            string directory = Path.GetDirectoryName(baseFile);
            return Path.Combine(string.IsNullOrEmpty(directory) ? "." : directory, relative);
        }

        private static int ParseVersion(string text)
        {
            if (string.IsNullOrEmpty(text))
                return 10;
            string[] parts = text.Split('.');
            int major, minor = 0;
            if (!int.TryParse(parts[0], out major))
                return 10;
            if (parts.Length > 1)
                int.TryParse(parts[1], out minor);
            return major * 10 + minor;
        }

        /// <returns>false when the file has no VELNENEX root element</returns>
        private bool ImportOneFile(string path, List<ObjectID> mainObjects)
        {
            XmlTextReader previousReader = m_Reader;
            string previousFilename = m_ReaderFilename;
            int previousVersion = Version;
            string continuePath = null;
            m_Reader = new XmlTextReader(path);
            m_Reader.WhitespaceHandling = WhitespaceHandling.None;
            m_Reader.DtdProcessing = DtdProcessing.Ignore;
            m_ReaderFilename = path;
            try
            {
                m_Reader.MoveToContent();
                if (m_Reader.NodeType != XmlNodeType.Element || m_Reader.Name != "VELNENEX")
                {
                    Error("<VELNENEX> root element required");
                    return false;
                }
                Version = ParseVersion(m_Reader.GetAttribute("Version"));
                // Main may be a symbolic name defined further down, so it is resolved at the end
                string main = m_Reader.GetAttribute("Main");
                if (m_Reader.IsEmptyElement)
                    m_Reader.Skip();
                else
                    m_Reader.Read();
                while (!m_Reader.EOF)
                {
                    if (m_Reader.NodeType == XmlNodeType.Element)
                    {
                        switch (m_Reader.Name)
                        {
                            case "Object":
                                ObjectElement();
                                break;
                            case "File":
                                string filePath = m_Reader.GetAttribute("Path");
                                string fileTarget = m_Reader.GetAttribute("Target");
                                if (!string.IsNullOrEmpty(filePath))
                                {
                                    string nested = RelativePath(path, filePath);
                                    if (File.Exists(nested))
                                    {
                                        List<ObjectID> nestedMain = new List<ObjectID>();
                                        Dictionary<string, ObjectID> defines = m_Defines;
                                        m_Defines = new Dictionary<string, ObjectID>();
                                        ImportOneFile(nested, nestedMain);
                                        m_Defines = defines;
                                        AppendToTarget(GetReference(fileTarget, true), nestedMain);
                                    }
                                    else
                                    {
                                        Error("File {0} not found", nested);
                                    }
                                }
                                m_Reader.Skip();
                                break;
                            case "Define":
                                string defineName = m_Reader.GetAttribute("Name");
                                ObjectID defineID;
                                if (defineName != null && ObjectID.TryParse(m_Reader.GetAttribute("ID"), out defineID))
                                    m_Defines[defineName] = defineID;
                                else
                                    Error("Invalid <Define> {0}", defineName);
                                m_Reader.Skip();
                                break;
                            case "Continue":
                                continuePath = m_Reader.GetAttribute("Path");
                                m_Reader.Skip();
                                break;
                            default:
                                m_Reader.Skip();
                                break;
                        }
                    }
                    else if (m_Reader.NodeType == XmlNodeType.EndElement && m_Reader.Name == "VELNENEX")
                    {
                        break;
                    }
                    else
                    {
                        m_Reader.Read();
                    }
                }
                if (mainObjects != null && !string.IsNullOrEmpty(main))
                    mainObjects.Add(GetReference(main, false));
            }
            finally
            {
                m_Reader.Close();
                m_Reader = previousReader;
                m_ReaderFilename = previousFilename;
                if (continuePath == null)
                    Version = previousVersion;
            }
            if (!string.IsNullOrEmpty(continuePath))
            {
                string next = RelativePath(path, continuePath);
                if (File.Exists(next))
                    return ImportOneFile(next, null);
                Error("Continue file {0} not found", next);
            }
            return true;
        }

        /// <summary>
        /// The main objects of a separately exported file belong into the distinguished container
        /// (e.g. Objects of a dictionary) of the object that names the file.
        /// </summary>
        private void AppendToTarget(ObjectID targetID, List<ObjectID> objects)
        {
            Object target = m_Repository.tryGet<Object>(targetID);
            IContainerBase container = target != null ? target._DistinguishedProperty as IContainerBase : null;
            if (container == null)
            {
                if (objects.Count > 0)
                    Error("IMPORT: no container in {0} for the objects of a separate file", targetID);
                return;
            }
            foreach (ObjectID id in objects)
            {
                if (id.IsValid() && !container.ContainsID(id))
                    container.Append(Standard.ObjectClassID, id);
            }
        }

        /// <summary>
        /// Reads one &lt;Object&gt; element: the object is looked up or created (name and default
        /// ACL for new ones), its fields are imported by its class and the reader is left behind
        /// &lt;/Object&gt;. Returns true on an error in the source.
        /// </summary>
        protected virtual bool ObjectElement()
        {
            bool sourceError = false;
            m_ExistingObject = false;

            string n = Reader.GetAttribute("Name");
            string i = Reader.GetAttribute("ID");
            string c = Reader.GetAttribute("Class");
            string frozen = Reader.GetAttribute("Frozen");
            IsFrozen = (frozen != null) && (frozen.ToLower() == "true");
            CurrentObjectID = ObjectID.Null;

            ComplexType classType = null;
            ObjectID classID = ObjectID.Null;
            if (c != null)
            {
                classID = GetReference(c, false);
                classType = m_Repository.tryGet<ComplexType>(classID);
                if (classType == null)
                    Error("IMPORT: Class {0} not found", c);
            }
            else
            {
                Error("IMPORT: Class attribute omitted.");
            }

            Object o = null;
            if (classType != null)
            {
                try
                {
                    ObjectID newObjectID = string.IsNullOrEmpty(i) ? ObjectID.New() : GetReference(i, false);
                    o = m_Repository.tryGet<Object>(newObjectID);
                    if (o == null)
                    {
                        o = m_Repository.create<Object>(classID, newObjectID, false);
                        if (o != null)
                        {
                            if (!string.IsNullOrEmpty(n))
                                o.Name = n;
                            if (m_DefaultACLID.IsValid())
                                o.ACL = m_DefaultACLID;
                            List<UndefinedRefInfo> waiting;
                            if (UndefinedRefs.TryGetValue(newObjectID, out waiting) && UndefinedRefs.Remove(newObjectID))
                                waiting.ForEach(info => info.Bind(m_Repository, newObjectID));
                        }
                    }
                    else
                    {
                        m_ExistingObject = true;
                        if (SkipClass && o is Types.Type)
                        {
                            Log.InfoFormat("IMPORT: class {0} exists, skipped", o.Name);
                            o = null;
                        }
                    }
                }
                catch (Exception e)
                {
                    sourceError = true;
                    Error("IMPORT: Error creating object ID: {0} -- {1}\n{2}", i, e.Message, e.StackTrace);
                    for (Exception en = e.InnerException; en != null; en = en.InnerException)
                    {
                        Error("IMPORT: Inner Exception : {0} ", en.Message);
                    }
                    o = null;
                }
            }

            if (o != null)
            {
                CurrentObjectID = o.ObjectID;
                try
                {
                    if (!Reader.IsEmptyElement && Reader.Read() && Reader.NodeType != XmlNodeType.EndElement)
                    {
                        classType._Import(o._Property, this);
                    }
                    if (IsFrozen)
                        o._IsFrozen = true;
                    ImportedObjects.Add(o.ObjectID);
                }
                catch (Exception e)
                {
                    sourceError = true;
                    Error("IMPORT: Error reading object {0} -- {1}\n{2}", o.ObjectID, e.Message, e.StackTrace);
                }
            }

            // move behind </Object>
            if (Reader.IsEmptyElement && Reader.NodeType == XmlNodeType.Element && Reader.Name == "Object")
            {
                sourceError |= !Reader.Read();
            }
            else if (Reader.NodeType == XmlNodeType.EndElement && Reader.Name == "Object")
            {
                sourceError |= !Reader.Read();
            }
            else
            {
                int depth = Reader.NodeType == XmlNodeType.Element && Reader.Name == "Object" ? Reader.Depth : -1;
                if (depth >= 0)
                {
                    Reader.Skip();
                }
                else
                {
                    bool encounteredEndElement = false;
                    while (!encounteredEndElement && Reader.Read())
                    {
                        if ((Reader.NodeType == XmlNodeType.EndElement) && (Reader.Name == "Object"))
                        {
                            encounteredEndElement = true;
                            sourceError |= !Reader.Read();
                        }
                    }
                }
            }
            return sourceError;
        }

        #endregion
    }
}

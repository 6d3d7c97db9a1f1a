using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using log4net;

namespace VELNENEX.Core.Setup
{
    /// <summary>
    /// Application that runs batch commands on the repository without a user interface. Each
    /// command line (from -c, or the lines of the file named by -cmdfile) is parsed into
    /// BatchOptions; its first word picks the method in m_BatchMethods, which derived
    /// applications fill. The repository is saved at the end unless -nosaveonexit is given.
    /// </summary>
    public class BatchApplication : Application
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static readonly ObjectID _ClassID = new ObjectID("0AC0AC0A-C0AC-0BEC-0002-000000000277");

        /// <summary> command word (lower case) to method; a method returns false when it failed </summary>
        protected Dictionary<string, Func<BatchOptions, bool>> m_BatchMethods = new Dictionary<string, Func<BatchOptions, bool>>();

        /// <summary> root dictionary of the application (-r, else the database root) </summary>
        protected Dictionary m_MainRoot;
        /// <summary> separator of paths given to the commands (-delimiter, else '\') </summary>
        protected char m_delimiter = '\\';
        protected User m_MainUser;
        protected User m_DefaultUser;

        /// <summary> objects already handled by the running command </summary>
        protected HashSet<ObjectID> m_Done = new HashSet<ObjectID>();
        protected HashSet<ObjectID> m_Visited = new HashSet<ObjectID>();
        protected int m_ObjectCount;
        protected int m_DictCount;
        protected int m_DoneCount;
        protected int m_Removed;
        protected bool _pointTest;

        /// <summary> folder of the command file being run; relative file names are looked up there </summary>
        private string m_CmdFileDirectory;

        public BatchApplication(IComplexProperty parent)
            : base(parent)
        {
        }

        /// <summary> path of the OA translation files below the database root </summary>
        public string OATranslationsPath { get; set; }

        /// <summary> name of the link in a user's Configuration that refers to that user's main user </summary>
        public string MainUserAliasName
        {
            get { return getMainUserAliasName(); }
        }

        /// <summary> false when a command failed or was unknown </summary>
        public bool Succeeded { get; private set; } = true;

        #region Virtual hooks

        protected virtual string getMainUserAliasName()
        {
            return "MainUser";
        }

        /// <summary> true: the object takes part in the run </summary>
        protected virtual bool DoPointTest(Object current, string currentFullPath)
        {
            return true;
        }

        /// <summary> compares the (modification or creation) date of the object with sinceDate, like DateTime.Compare </summary>
        protected virtual int CompareDateResult(Object current, DateTime sinceDate, bool modified)
        {
            return DateTime.Compare(modified ? current.ModificationDate : current.CreationDate, sinceDate);
        }

        protected virtual string getObjectDate(Object current, bool modified)
        {
            return (modified ? current.ModificationDate : current.CreationDate).ToShortDateString();
        }

        /// <summary> true: the field of the parent is not followed by _StepDownObjects </summary>
        protected virtual bool ExcludeDeviceMap(Object parent, string parentFieldName)
        {
            return false;
        }

        #endregion

        #region Run

        public override void _Run(Options options)
        {
            _Start(options, null);
            m_MainRoot = _Repository.TryGet<Dictionary>(this.Root);
            if (m_MainRoot == null)
            {
                Log.ErrorFormat("Batch: root {0} not found", this.Root);
                Succeeded = false;
                return;
            }
            if (string.IsNullOrEmpty(options.Command))
            {
                Log.Error("Batch: no command given (-c)");
                Succeeded = false;
            }
            else
            {
                _RunCommandLine(options.Command);
            }
            if (!options.Nosaveonexit)
            {
                _Repository.MainRepository.Save();
            }
        }

        /// <summary>
        /// Runs one command line; a line with -cmdfile runs the lines of that file instead (empty
        /// lines and lines starting with '#' or ';' are skipped). Returns false when a command
        /// failed, which stops the rest of a command file.
        /// </summary>
        protected bool _RunCommandLine(string line)
        {
            string[] args = SplitCommandLine(line);
            if (args.Length == 0)
            {
                return true;
            }
            BatchOptions batchOptions = new BatchOptions(args);
            if (!string.IsNullOrEmpty(batchOptions.CmdFile))
            {
                if (!File.Exists(batchOptions.CmdFile))
                {
                    Log.ErrorFormat("Batch: command file not found: {0}", batchOptions.CmdFile);
                    Succeeded = false;
                    return false;
                }
                string previousDirectory = m_CmdFileDirectory;
                m_CmdFileDirectory = Path.GetDirectoryName(Path.GetFullPath(batchOptions.CmdFile));
                try
                {
                    foreach (string fileLine in File.ReadAllLines(batchOptions.CmdFile))
                    {
                        string text = fileLine.Trim();
                        if (text.Length == 0 || text.StartsWith("#") || text.StartsWith(";"))
                        {
                            continue;
                        }
                        if (!_RunCommandLine(text))
                        {
                            return false;
                        }
                    }
                }
                finally
                {
                    m_CmdFileDirectory = previousDirectory;
                }
                return true;
            }
            return _RunBatch(batchOptions);
        }

        protected bool _RunBatch(BatchOptions options)
        {
            Func<BatchOptions, bool> method;
            if (!m_BatchMethods.TryGetValue(options.Command.ToLower(), out method))
            {
                Log.ErrorFormat("Batch: unknown command '{0}'", options.Command);
                Succeeded = false;
                return false;
            }
            m_delimiter = options.Delimiter != '\0' ? options.Delimiter : '\\';
            m_Done.Clear();
            m_Visited.Clear();
            m_ObjectCount = 0;
            m_DictCount = 0;
            m_DoneCount = 0;
            m_Removed = 0;
            Log.InfoFormat("Batch: {0} >>>", options.Command);
            bool result = method(options);
            Log.InfoFormat("Batch: {0} <<< {1}", options.Command, result ? "done" : "failed");
            if (!result)
            {
                Succeeded = false;
            }
            return result;
        }

        /// <summary>
        /// Splits at blanks outside double quotes; the quotes are removed, so -o="a b" gives -o=a b.
        /// </summary>
        private static string[] SplitCommandLine(string line)
        {
            var result = new List<string>();
            var current = new System.Text.StringBuilder();
            bool inQuotes = false;
            bool hasToken = false;
            foreach (char c in line)
            {
                if (c == '"')
                {
                    inQuotes = !inQuotes;
                    hasToken = true;
                }
                else if (char.IsWhiteSpace(c) && !inQuotes)
                {
                    if (hasToken)
                    {
                        result.Add(current.ToString());
                        current.Clear();
                        hasToken = false;
                    }
                }
                else
                {
                    current.Append(c);
                    hasToken = true;
                }
            }
            if (hasToken)
            {
                result.Add(current.ToString());
            }
            return result.ToArray();
        }

        #endregion

        #region Helpers

        /// <summary> the object that target names: an object ID, or a path below root </summary>
        protected Object _TargetObject(Dictionary root, string target)
        {
            if (root == null || string.IsNullOrEmpty(target))
            {
                return null;
            }
            ObjectID id;
            if (ObjectID.TryParse(target.Trim(), out id))
            {
                return _Repository.TryGet<Object>(id);
            }
            return root._Find(target, m_delimiter);
        }

        /// <summary>
        /// The user dictionaries that belong to rootID: for a user, the users whose Configuration
        /// holds a link named mainAlias to it (and the user itself when withRoot); for a
        /// dictionary holding "User", every user in there; else the dictionary itself.
        /// </summary>
        protected List<ObjectID> _GetUserDicts(IRepository repository, ObjectID rootID, string mainAlias, bool withRoot = true)
        {
            var result = new List<ObjectID>();
            Dictionary root = repository.TryGet<Dictionary>(rootID);
            if (root == null)
            {
                return result;
            }
            Dictionary users = repository.TryGet<Dictionary>(repository.Root)?._Locate("User", false) as Dictionary;
            if (root is User)
            {
                if (withRoot)
                {
                    result.Add(rootID);
                }
                if (users != null)
                {
                    foreach (ObjectID userID in users.Objects)
                    {
                        User user = repository.TryGet<User>(userID);
                        if (user == null || userID.Equals(rootID) || user._Configuration == null)
                        {
                            continue;
                        }
                        Link mainLink = user._Configuration._Search(mainAlias) as Link;
                        if (mainLink != null && mainLink.Reference.Equals(rootID))
                        {
                            result.Add(userID);
                        }
                    }
                }
                return result;
            }
            Dictionary userDict = root._Locate("User", false) as Dictionary;
            if (userDict == null && root == users)
            {
                userDict = root;
            }
            if (userDict != null)
            {
                foreach (ObjectID userID in userDict.Objects)
                {
                    if (repository.TryGet<User>(userID) != null)
                    {
                        result.Add(userID);
                    }
                }
                return result;
            }
            result.Add(rootID);
            return result;
        }

        /// <summary> full path of the object, or ?id? when it is not there </summary>
        protected string _fullPath(ObjectID id)
        {
            IObjectProperty prop = _Repository.TryGetObject(id);
            return prop != null ? prop.ObjectValue.FullPath() : "?" + id.ToString() + "?";
        }

        /// <summary> a relative file name taken from the folder of the command file, else from the program folder </summary>
        protected string _m_Filepath(string path)
        {
            if (string.IsNullOrEmpty(path) || Path.IsPathRooted(path))
            {
                return path;
            }
            string baseDir = m_CmdFileDirectory ?? AppDomain.CurrentDomain.BaseDirectory;
            return Path.Combine(baseDir, path);
        }

        /// <summary>
        /// Walks the objects from startID down through the reference and container fields. The
        /// handler gets (path of the parent, parent, object); when it returns true the object is
        /// handled and its fields are not followed. Each object is visited once (m_Done); a
        /// dictionary reached through a field of a non-dictionary is not descended into.
        /// </summary>
        protected void _StepDownObjects(string prefix, Object parent, ObjectID currentID, Func<string, Object, Object, bool> handler)
        {
            if (currentID.IsNull() || m_Done.Contains(currentID))
            {
                return;
            }
            Object current = _Repository.TryGet<Object>(currentID);
            if (current == null || current is Types.ObjectType)
            {
                return;
            }
            if (parent != null && !(parent is Dictionary) && current is Dictionary)
            {
                return;
            }
            m_Done.Add(currentID);
            if (handler(prefix, parent, current))
            {
                return;
            }
            string path = string.IsNullOrEmpty(prefix) ? current.Name : prefix + m_delimiter + current.Name;
            foreach (IValueProperty<ComplexField> item in current._ComplexType)
            {
                ComplexField field = item.Value;
                if (field._IsHeaderField || ExcludeDeviceMap(current, field.Name))
                {
                    continue;
                }
                IPropertyBase property = current._Property[field._FieldID];
                IContainerProperty<ObjectID> container = property as IContainerProperty<ObjectID>;
                if (container != null)
                {
                    foreach (ObjectID element in container)
                    {
                        _StepDownObjects(path, current, element, handler);
                    }
                    continue;
                }
                IValueProperty<ObjectID> reference = property as IValueProperty<ObjectID>;
                if (reference != null)
                {
                    _StepDownObjects(path, current, reference.Value, handler);
                }
            }
        }

        #endregion
    }
}

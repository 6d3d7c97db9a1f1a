/*
 * Turns a command line into one set of batch settings: the first argument is the command, and each
 * recognized option writes its value into a public field through a handler registered on an
 * OptionSet. Options that are not given keep their defaults, which are empty strings for text and
 * -1 for Index and Level. Dump then writes the command and a few of those settings as one info log
 * line.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using log4net;
using Tools.General;

namespace VELNENEX.Core
{

    public class BatchOptions
    {
        /// <summary>
        /// Logger named after the declaring type, which reflection finds from the static
        /// initializer that runs this line.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public bool Append;
        /// <summary>
        /// Text options start as empty strings so that Dump can test Length without a null check.
        /// </summary>
        public string ACLPath = "";
        public string Assembly = "";
        public bool Clean;
        public string ClassPath = "";
        public string CmdFile = "";
        public string Command;
        public bool ConveniantNames;
        public string Default = "";
        public string Delta = "";
        public char Delimiter;
        public string Dictionary = "";
        public bool ExceptDicts;
        public string ExceptNames = "";
        public string ExceptParent = "";
        public bool Fast;
        public bool Force;
        public List<string> Extra;
        public string FieldName = "";
        public string FilePath = "";
        public string From = "";
        public bool Full;
        public bool Group;
        public string IDstr = "";
        public bool Ignore;
        /// <summary>
        /// -1 means the option was not given; any given value, even one that fails to parse,
        /// overwrites it.
        /// </summary>
        public int Index = -1;
        public int Level = -1;
        public string Key = "";
        public string Lower = "";
        public string MainUser = "";
        public string Message = "";
        public bool Modified;
        public string Name = "";
        public string Namespace = "";
        public string New = "";
        public string ObjectName = "";
        public bool Overwrite;
        public string Parameter = "";
        public string Path = "";
        public string Pattern = "";
        public string ReplaceString = "";
        public bool Reset;
        public string Root = "";
        public string SaveAt = "";
        public string SearchString = "";
        public bool Separate;
        public bool Sensitive;
        public string SinceDate = "";
        public bool SkipClass;
        public bool SkipBlobData;
        public string SubCommand = "";
        public string Target = "";
        public bool Traverse;
        public string Text = "";
        public string Time = "";
        public string Trim = "";
        public string Type = "";
        public string Upper = "";
        public string Value = "";
        public bool Verbose;
        public string Version = "";


        public BatchOptions(string[] args)
        {
            // A name ending in '=' takes a value, which is stored as given; a name without it is a
            // switch whose handler sets its field to true when the value it receives is non-null.
            // Names joined by '|' are alternative spellings of one option, such as c and class.
            // Delimiter keeps only the first character, so -delimiter=;, gives ';', and an empty
            // value gives '\0'. For index and level, int.TryParse writes 0 into the field when the
            // text is not a number, so -level=x gives 0, not -1.
            OptionSet p = new OptionSet().
                Add("acl=", v => ACLPath = v).
                Add("append", v => Append = null != v).
                Add("assembly=", v => Assembly = v).
                Add("c|class=", v => ClassPath = v).
                Add("clean", v => Clean = null != v).
                Add("cmdfile=", v => CmdFile = v).
                Add("conveniantnames", x => ConveniantNames = null != x).
                Add("default=", v => Default = v).
                Add("delta=", v => Delta = v).
                Add("delimiter=", v => Delimiter = string.IsNullOrEmpty(v) ? '\0' : v[0]).
                Add("d|dict=", v => Dictionary = v).
                Add("exceptdicts", v => ExceptDicts = null != v).
                Add("exceptnames=", v => ExceptNames = v).
                Add("exceptparent=", v => ExceptParent = v).
                Add("fast", v => Fast = null != v).
                Add("force", v => Force = null != v).
                Add("field=", v => FieldName = v).
                Add("f|file=", v => FilePath = v).
                Add("from=", v => From = v).
                Add("full", v => Full = null != v).
                Add("group", v => Group = null != v).
                Add("id=", v => IDstr = v).
                Add("ignore", v => Ignore = null != v).
                Add("index=", v => int.TryParse(v, out Index)).
                Add("level=", v => int.TryParse(v, out Level)).
                Add("key=", v => Key = v).
                Add("lower=", v => Lower = v).
                Add("main=", v => MainUser = v).
                Add("message=", v => Message = v).
                Add("modified", v => Modified = null != v).
                Add("name=", v => Name = v).
                Add("namespace|space=", v => Namespace = v).
                Add("new=", v => New = v).
                Add("o|object=", v => ObjectName = v).
                Add("overwrite", v => Overwrite = null != v).
                Add("p|parameter=", v => Parameter = v).
                Add("pattern=", v => Pattern = v).
                Add("path=", v => Path = v).
                Add("replace=", v => ReplaceString = v).
                Add("reset", v => Reset = null != v).
                Add("r|root=", v => Root = v).
                Add("saveat=", v => SaveAt = v).
                Add("search=", v => SearchString = v).
                Add("separate", v => Separate = null != v).
                Add("sensitive", v => Sensitive = null != v).
                Add("sincedate=", v => SinceDate = v).
                Add("skipblobdata", v => SkipBlobData = null != v).
                Add("skipclass", v => SkipClass = null != v).
                Add("s|subcommand=", v => SubCommand = v).
                Add("t|target=", v => Target = v).
                Add("traverse", v => Traverse = null != v).
                Add("text=", v => Text = v).
                Add("time=", v => Time = v).
                Add("trim=", v => Trim = v).
                Add("type=", v => Type = v).
                Add("upper=", v => Upper = v).
                Add("v|value=", v => Value = v).
                Add("verbose", v => Verbose = null != v).
                Add("version=", v => Version = v);

            // Read before parsing, so an empty args array throws IndexOutOfRangeException here;
            // the command word is not removed and Parse sees it with the rest.
            Command = args[0];
            // The handlers above run while Parse walks args; Extra keeps the list that Parse
            // returns.
            Extra = p.Parse(args);
        }

        /// <summary>
        /// Logs the command and then only the non-empty settings among file, parameter, root,
        /// subcommand, target and main, in that order. For Command export, FilePath a.xml and Root
        /// R, the line reads "Batch: export -file=a.xml -root=R".
        /// </summary>
        public void Dump()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Command);
            if (0 < FilePath.Length)
            {
                sb.Append(" -file=").Append(FilePath);
            }
            if (0 < Parameter.Length)
            {
                sb.Append(" -parameter=").Append(Parameter);
            }
            if (0 < Root.Length)
            {
                sb.Append(" -root=").Append(Root);
            }
            if (0 < SubCommand.Length)
            {
                sb.Append(" -sub=").Append(SubCommand);
            }
            if (0 < Target.Length)
            {
                sb.Append(" -target=").Append(Target);
            }
            if (0 < MainUser.Length)
            {
                sb.Append(" -main=").Append(MainUser);
            }
            Log.InfoFormat("Batch: {0}", sb.ToString());
        }

    };

}

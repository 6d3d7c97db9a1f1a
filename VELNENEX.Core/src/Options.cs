/*
 * Gathers startup settings from command-line arguments, an arguments file or an ini entry, and
 * exposes them as public flags and properties. Connection values sit in OptionsItem wrappers that
 * remember whether they were assigned. Later Set calls from a connection or options configuration
 * can therefore fill gaps without replacing values given as arguments, unless told to overwrite.
 * The constructor parses its arguments first, then the first usable line of a file named by -args,
 * then an ini argument list chosen by -ini. All passes run through one OptionSet, so a later pass
 * overrides an earlier one. Password values are redacted whenever arguments are logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using VELNENEX.Core.ConnectionConfiguration;
using VELNENEX.Core.OptionsConfiguration;

using Tools.General;
using Tools.General.Strings;

using log4net;

namespace VELNENEX.Core
{
    public class Options
    {
        #region Constants and Fields

        // ReSharper disable NotAccessedField.Local
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        // ReSharper restore NotAccessedField.Local

        private readonly OptionsItem<bool> _loginDialog;
        /// <summary>
        /// Each wrapper returns the default given in the constructor until something assigns it.
        /// From then on IsSet is true, and Set with overwrite false leaves the value alone.
        /// </summary>
        private readonly OptionsItem<string> _user;
        private readonly OptionsItem<string> _password;
        private readonly OptionsItem<string> _host;
        private readonly OptionsItem<int> _port;
        private readonly OptionsItem<string> _baseDir;
        private readonly OptionsItem<bool> _preferHost;
        private readonly OptionsItem<string> _application;
        private readonly OptionsItem<string> _replaceText;
        private readonly OptionsItem<int> _connectTCPwaitSeconds;
        private readonly OptionsItem<string> _initialXMLfile;
        private readonly OptionsItem<bool> _showLabControlStatus;

        /// <summary>
        /// Host stays null until set, so IsLoginDialogNecessary reports true for a run without a
        /// host argument or configuration.
        /// </summary>
        public const string DefaultHost = null;
        public const int DefaultPort = 1958;

        public const string DefaultBaseDir = null;
        public const bool DefaultShowLabControlStatus = false;
        public const bool DefaultProtectAdminFeatures = true;

        public bool BriefDialog;
        public bool ExportSeparated;
        public bool Help;
        public bool Install;
        public bool Minimized;
        public bool Nosaveonexit;
        public bool NoMutex;
        /// <summary>
        /// No parser option writes this property, so it keeps true unless code outside this class
        /// uses the setter.
        /// </summary>
        public bool ProtectAdminFeatures { get; set; } = true;
        public bool ShowProtected;
        public bool ShowSplash;
        public bool Standalone;
        public bool Uninstall;
        public string Arguments = "";
        public string Command = "";
        public string GoTo;
        /// <summary>
        /// Holds the arguments the most recent parse pass did not handle. Each pass replaces the
        /// list instead of adding to it, so leftovers from earlier passes are lost.
        /// </summary>
        public List<string> Extra;

        public string IniCode = "";
        public string LogFolder = "";
        public string Root = "";

        /// <summary>
        /// These names build the password option prototype and are also used to spot password
        /// values that must be redacted in logs.
        /// </summary>
        private static readonly string[] _passwordArgumentNames = new[] { "p", "password", "pwd" };
        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="Options"/> class preset with the application's arguments from the command line.
        /// </summary>
        public Options()
            : this(GetApplicationArgs())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Options"/> class.
        /// </summary>
        /// <param name="commandline">The commandline.</param>
        /// <param name="separator">The separator.</param>
        public Options(string commandline, char separator = ' ')
            : this(SplitOptions(commandline, separator))
        {
        }

        /// <summary>
        /// The wrappers are created before the parser is built because the parser's handlers write
        /// through properties that delegate to them.
        /// </summary>
        public Options(string[] args)
        {
            _loginDialog = new OptionsItem<bool>();
            _user = new OptionsItem<string>("");
            _password = new OptionsItem<string>("");
            _host = new OptionsItem<string>(DefaultHost);
            _port = new OptionsItem<int>(DefaultPort);
            _baseDir = new OptionsItem<string>(DefaultBaseDir);
            _preferHost = new OptionsItem<bool>(false);
            _application = new OptionsItem<string>("NavigatorApplication");
            _replaceText = new OptionsItem<string>("");
            _connectTCPwaitSeconds = new OptionsItem<int>(0);
            _initialXMLfile = new OptionsItem<string>("");
            _showLabControlStatus = new OptionsItem<bool>(DefaultShowLabControlStatus);

            // With three names this yields "p|password|pwd=": one option that takes a value and
            // answers to any of the names.
            var secretArguments = string.Join("|", _passwordArgumentNames) + "=";
            // Flag handlers store x != null, while preferhost and verbose always store true. Value
            // handlers strip surrounding double quotes with Trim('"'), so -a="My App" stores My
            // App. Port and connecttcpwaitseconds receive an int converted by OptionSet.
            var options = new Tools.General.OptionSet()
                .Add("?|help", x => Help = (x != null))
                .Add("args|arguments=", x => Arguments = x.Trim('"'))
                .Add("a|application=", x => Application = x.Trim('"'))
                .Add("basedir=", x => Basedir = x.Trim('"'))
                .Add("briefdialog|brief", x => BriefDialog = (x != null))
                .Add("c|cmd=", x => Command = x.Trim('"'))
                .Add("exportseparated", x => ExportSeparated = (x != null))
                .Add("goto=", x => GoTo = x.Trim('"'))
                .Add("host=", x => Host = x.Trim('"'))
                .Add("initialize=", x => InitialXMLfile = x.Trim('"'))
                .Add("install", x => Install = (x != null))
                .Add("i|ini=", x => IniCode = x.Trim('"'))
                .Add("logindialog|login", x => LoginDialog = (x != null))
                .Add("logfolder=", x => LogFolder = x.Trim('"'))
                .Add("minimized", x => Minimized = (x != null))
                .Add("nomutex", x => NoMutex = (x != null))
                .Add("nosaveonexit", x => Nosaveonexit = (x != null))
                .Add(secretArguments, x => Password = x.Trim('"'))
                .Add("port=", (int x) => Port = x)
                .Add("preferhost", x => PreferHost = true)
                .Add("replace=", x => ReplaceText = x.Trim('"'))
                .Add("r|root=", x => Root = x.Trim('"'))
                .Add("showprotected", x => ShowProtected = (x != null))
                .Add("showsplash", x => ShowSplash = (x != null))
                .Add("s|standalone", x => Standalone = (x != null))
                .Add("showlabcontrolstatus", x => ShowLabControlStatus = (x != null))
                .Add("connecttcpwaitseconds=", (int x) => ConnectTCPwaitSeconds = x)
                .Add("uninstall", x => Uninstall = (x != null))
                .Add("u|user=", x => User = x.Trim('"'))
                .Add("v|verbose", x => VerboseLogging = true);

            Extra = options.Parse(args);
            // The file is only read when -args was given and names an existing file. Its line is
            // parsed after the command line, so its values win.
            if (!string.IsNullOrEmpty(Arguments) && File.Exists(Arguments))
            {
                var lines = File.ReadAllLines(Arguments);
                foreach (var s in lines)
                {
                    var line = s.Trim();
                    // Only lines starting with # or ! are skipped here. A blank line is split into
                    // an empty argument list and then ends the loop through the break below.
                    if (line.StartsWith("#") || line.StartsWith("!"))
                    {
                        // ignore comment
                        continue;
                    }
                    line = StringTool.SimplifyWhiteSpace(line);
                    var args2 = SplitOptions(line, ' ');
                    Extra = options.Parse(args2);
                    // Only the first line that is not a comment is used. Later lines are never
                    // read.
                    break;
                }
            }

            // The ini list is resolved last, so its values override both earlier passes. An -ini
            // given inside the arguments file also takes effect here.
            ResolveIniCode(options);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// If IniCode names an entry, its stored argument string is parsed through the same
        /// OptionSet. An -ini inside that string sets IniCode but is not resolved again, because
        /// this method runs only once.
        /// </summary>
        private void ResolveIniCode(OptionSet options)
        {
            if (string.IsNullOrEmpty(IniCode))
            {
                return;
            }
            Log.Info("IniCode = " + IniCode);
            var appPath = System.Windows.Forms.Application.ExecutablePath;
            var iniFile = System.IO.Path.ChangeExtension(appPath, ".ini");
            var dir = Path.GetDirectoryName(appPath);
            var commonIniFile = Path.Combine(dir, "options.ini");
            // options.ini beside the executable is tried before the ini file named after the
            // executable (for App.exe that is App.ini). The first file with a non-empty value ends
            // the search.
            foreach (var file in new[] { commonIniFile, iniFile })
            {
                var profile = new Profile(file);
                // A null or empty result counts as "not in this file", and the loop moves on to
                // the next file.
                var args = profile.ReadValue("ARGLIST", IniCode);
                if (!string.IsNullOrEmpty(args))
                {
                    Log.DebugFormat("IniCode '{0}' found in file '{1}'", IniCode, file);
                    var argsList = SplitOptions(args, ' ');
                    // Parsing replaces Extra. Values set here overwrite those from the command
                    // line and the arguments file.
                    Extra = options.Parse(argsList);
                    return;
                }
                Log.DebugFormat("IniCode '{0}' not found in file '{1}'", IniCode, file);
            }

        }

        #endregion

        #region Public Properties

        // from command line - hard opts
        public bool VerboseLogging { get; set; }

        public bool LoginDialog
        {
            get { return _loginDialog.Value; }
            set { _loginDialog.Value = value; }
        }

        /// <summary>
        /// Returns true when either User or Host is null or empty.
        /// </summary>
        private bool IsLoginDialogNecessary() => string.IsNullOrEmpty(User) || string.IsNullOrEmpty(Host);

        public bool ShowLabControlStatus
        {
            get { return _showLabControlStatus.Value; }
            set { _showLabControlStatus.Value = value; }
        }

        public bool PreferHost
        {
            get
            {
                return _preferHost.Value;
            }
            set
            {
                // Set with overwrite true always assigns, so IsSet becomes true even when false is
                // stored.
                _preferHost.Set(value, true);
            }
        }

        /// <summary>
        /// This tells an explicit false apart from the default false, which Value alone cannot
        /// show.
        /// </summary>
        public bool IsPreferHostSet => _preferHost.IsSet;

        public int Port
        {
            get { return _port.Value; }
            set { _port.Value = value; }
        }

        public int ConnectTCPwaitSeconds
        {
            get { return _connectTCPwaitSeconds.Value; }
            set { _connectTCPwaitSeconds.Value = value; }
        }

        public string Application
        {
            get { return _application.Value; }
            set { _application.Value = value; }
        }
        /// <summary>
        /// Application defaults to "NavigatorApplication", so only this flag shows whether a value
        /// was actually supplied.
        /// </summary>
        public bool IsApplicationSet => _application.IsSet;

        // from command line (and config file)
        public string Basedir
        {
            get { return _baseDir.Value; }
            set { _baseDir.Value = value; }
        }

        public string Host
        {
            get { return _host.Value; }
            set { _host.Value = value; }
        }

        public string InitialXMLfile
        {
            get { return _initialXMLfile.Value; }
            set { _initialXMLfile.Value = value; }
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        public string Password
        {
            get { return _password.Value; }
            set { _password.Value = value; }
        }

        public string User
        {
            get { return _user.Value; }
            set { _user.Value = value; }
        }

        public string ReplaceText
        {
            get { return _replaceText.Value; }
            set { _replaceText.Value = value; }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Environment.GetCommandLineArgs puts the executable path at index 0, so a length above 1
        /// means real arguments exist. In that case the array is returned with the executable path
        /// still in front.
        /// </summary>
        private static string[] GetApplicationArgs()
        {
            var args = Environment.GetCommandLineArgs();
            if (args.Length > 1)
            {
                return args;
            }

            Log.Debug("No application args provided by command line. Looking for other sources...");
            var argsFile = GetApplicationArgsFromFile();
            if (argsFile != null)
            {
                for (var i = 0; i < argsFile.Length; i++)
                {
                    Log.InfoFormat("Application args[{0}] from file: {1}", i, IsSecretArgument(argsFile, i) ? "[REDACTED]" : argsFile[i]);
                }
                return argsFile;
            }
            // With no command line and no arguments file, parsing an empty array leaves every
            // option at its default.
            return new string[0];
        }

        /// <summary>
        /// Gets the application args from a file that resides in the user's settings folder.
        /// If this fails, we get them from an arguments file which resides in VELNENEX's installation directory.
        /// </summary>
        /// <remarks>
        /// The first non-empty line read from the file that is not a comment is split into the arguments.
        /// Comments start with '[', '#', '!' or ';', and are ignored.
        /// </remarks>
        /// <returns>An array of strings representing the options given.</returns>
        private static string[] GetApplicationArgsFromFile()
        {
            // ChangeExtension turns App.exe into App.Args.txt, and only that file name is kept for
            // both lookup folders.
            var argsFileName = Path.GetFileName(Path.ChangeExtension(System.Windows.Forms.Application.ExecutablePath, ".Args.txt"));
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // The per-user file lives under the roaming application data folder, and an "VELNENEX32" in
            // the file name is mapped to "VELNENEX" so both builds share one file.
            var argsFile = Path.Combine(folder, "ELVIFEN", "VELNENEX", argsFileName.Replace("VELNENEX32", "VELNENEX"));
            if (!File.Exists(argsFile))
            {
                Log.InfoFormat("Application args file '{0}' not found.", argsFile);
                var dir = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
                // The fallback uses the unmapped file name next to the executable, so a VELNENEX32
                // build looks there for VELNENEX32.Args.txt.
                argsFile = dir + Path.DirectorySeparatorChar + argsFileName;
                if (!File.Exists(argsFile))
                {
                    Log.InfoFormat("Application args file '{0}' not found.", argsFile);
                    return null;
                }
            }
            Log.Info("Application args file '" + argsFile + "' found.");
            string[] lines = null;
            // Only IOException is caught and turned into null, which makes the caller fall back to
            // an empty argument list. Other exceptions from reading propagate.
            try
            {
                lines = File.ReadAllLines(argsFile);
            }
            catch (IOException ex)
            {
                Log.Error($"!! File {argsFile} locked by another user !!\n{ex}");
                return null;
            }                       
            Log.DebugFormat("{0} line(s) read from args file.", lines.Length);
            var lineCount = 0;
            // Unlike the -args file loop in the constructor, this loop also skips blank lines and
            // lines starting with [ or ;.
            foreach (var s in lines)
            {
                lineCount++;
                var line = s.Trim();
                // ignore comments
                if (string.IsNullOrEmpty(line) | line.StartsWith("[") | line.StartsWith("#") | line.StartsWith("!") | line.StartsWith(";"))
                {
                    continue;
                }            
                line = StringTool.SimplifyWhiteSpace(line);
                var lineArgs = SplitOptions(line, ' ');
                // lineCount counts every line, comments included, so the logged number matches the
                // line's 1-based position in the file.
                Log.DebugFormat("Using args file line {0}: {1}", lineCount, string.Join(" ", lineArgs.Select((a, idx) => IsSecretArgument(lineArgs, idx) ? "[REDACTED]" : a)));
                return lineArgs;
            }
            return null;
        }

        /// <summary>
        /// Splits on the separator except inside double quotes, and keeps the quotes in the tokens.
        /// For example, -u=bob -a="My App" gives -u=bob and -a="My App". Runs of separators produce
        /// no empty tokens. An unmatched quote joins the rest of the line into one token.
        /// </summary>
        private static string[] SplitOptions(string line, char separator)
        {
            var retVal = new List<string>();
            var inString = false;
            var argBeg = 0; var argEnd = 0;
            while (argEnd < line.Length)
            {
                if (line[argEnd].Equals(separator))
                {
                    if (!inString)
                    {
                        // When the separator follows another separator or starts the line, argBeg
                        // equals argEnd and nothing is added.
                        if (argBeg < argEnd)
                        {
                            retVal.Add(line.Substring(argBeg, argEnd - argBeg));
                        }
                        argBeg = argEnd + 1;
                    }
                }
                else
                {
                    // Only quotes toggle the state; any other character simply extends the current
                    // token.
                    if (line[argEnd].Equals('"'))
                    {
                        inString = !inString;
                    }
                }

                argEnd++;
            }
            // This flushes the last token, which has no separator after it. An empty line gives an
            // empty array.
            if (argBeg < argEnd) { retVal.Add(line.Substring(argBeg, argEnd - argBeg)); }

            return retVal.ToArray();
        }
        public void DumpToLog()
        {
            Log.DebugFormat("Arguments: {0}", Arguments);
            Log.InfoFormat("Application: {0}", Application);
            Log.InfoFormat("User: {0}", User);
            // The password itself is never written. The log only shows whether one is present.
            Log.InfoFormat("Password: {0}", string.IsNullOrEmpty(Password) ? "[none]" : "[REDACTED]");
            Log.InfoFormat("Host: {0}", Host);
            Log.InfoFormat("Port: {0}", Port);
            Log.InfoFormat("Database: {0}", Basedir);

            if (!string.IsNullOrEmpty(InitialXMLfile))
            {
                Log.DebugFormat("Initialize: {0}", InitialXMLfile);
            }

            Log.DebugFormat("Nosaveonexit: {0}", Nosaveonexit);
            Log.DebugFormat("ShowSplash: {0}", ShowSplash);
            Log.DebugFormat("ShowLabControlStatus: {0}", ShowLabControlStatus);
            Log.DebugFormat("LoginDialog: {0}", LoginDialog);
            Log.DebugFormat("BriefDialog: {0}", BriefDialog);
            Log.DebugFormat("Minimized: {0}", Minimized);
            Log.DebugFormat("Standalone: {0}", Standalone);
            Log.DebugFormat("ExportSeparated: {0}", ExportSeparated);
            Log.DebugFormat("GoTo: {0}", GoTo);

            Log.DebugFormat("ProtectAdminFeatures: {0}", ProtectAdminFeatures);

            // ConnectTCPwaitSeconds defaults to 0 and is only logged when positive.
            if (0 < ConnectTCPwaitSeconds)
            {
                Log.DebugFormat("Connect TCP wait seconds: {0}", ConnectTCPwaitSeconds);
            }

            int i = 0;
            // The index printed is the token's position in the most recent parse pass's leftovers.
            foreach (var s in Extra)
            {
                Log.DebugFormat("Extra[{0}] : {1}", i, s);
                ++i;
            }
        }

        /// <summary>
        /// With overwrite false, each wrapper takes the configuration value only if no argument set
        /// it. DatabasePath feeds Basedir, the value logged as Database.
        /// </summary>
        public void Set(ConnectionConfiguration.Configuration configuration, bool overwrite = false)
        {
            _baseDir.Set(configuration.DatabasePath, overwrite);
            _host.Set(configuration.Host, overwrite);
            _password.Set(configuration.Password, overwrite);
            _port.Set(configuration.Port, overwrite);
            _user.Set(configuration.User, overwrite);
            Log.Debug("ConnectionConfig copied to Options.");
        }

        /// <summary>
        /// Follows the same rule as the connection overload, but only for ShowLabControlStatus.
        /// </summary>
        public void Set(OptionsConfiguration.Configuration configuration, bool overwrite = false)
        {
            _showLabControlStatus.Set(configuration.ShowLabControlStatus, overwrite);
            Log.Debug("OptionsConfig copied to Options.");
        }

        #endregion

        /// <summary>
        /// Tests if a command line argument provides a password. 
        /// </summary>
        /// <param name="argument">The command line argument.</param>
        /// <returns>True if the argument is a password option.</returns>
        public static bool IsPasswordArgument(string argument)
        {
            // Null or empty input is never treated as a password argument.
            if (string.IsNullOrEmpty(argument))
            {
                return false;
            }
            // Whitespace is removed first, so "-p = x" still matches the "-p=" form.
            argument = StringTool.RemoveWhiteSpace(argument);
            // Three names times three prefixes times two separators gives 18 accepted forms,
            // compared case-insensitively. For example, --PWD:abc matches. A bare -p without a
            // separator does not match here.
            foreach (var passwordArgument in _passwordArgumentNames)
            {
                foreach (var prefix in new[] { "-", "--", "/" })
                {
                    foreach (var separator in new[] { "=", ":" })
                    {
                        if (argument.StartsWith(prefix + passwordArgument + separator, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private static bool IsSecretArgument(string[] args, int index)
        {
            // Also redacts the value that follows a bare password option name. For
            // ["-u","bob","-p","x"], index 3 is secret because index 2 is "-p". The index > 0
            // check keeps the first element from looking before the array.
            return IsPasswordArgument(args[index]) || (index > 0 && IsPasswordOptionName(args[index - 1]));
        }

        private static bool IsPasswordOptionName(string argument)
        {
            if (string.IsNullOrEmpty(argument))
            {
                return false;
            }
            var trimmed = argument.Trim();
            // All leading dashes and slashes are removed. When nothing was removed (for example,
            // plain "p"), the text is not treated as an option name.
            var name = trimmed.TrimStart('-', '/');
            if (name.Length == trimmed.Length)
            {
                return false;
            }
            // "--password" reduces to "password", which is in the name list, so this returns true.
            return Array.Exists(_passwordArgumentNames, n => string.Equals(n, name, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}

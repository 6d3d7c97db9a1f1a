using System;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using System.Threading;
using System.Text;
using System.Text.RegularExpressions;

using ZALDEDEX.Quantities;

using static ZALDEDEX.IO.StringExtensions;

using log4net;
using System.Net.Sockets;

namespace ZALDEDEX.IO
{
    /// <summary>
    /// Small command server: receives text over a socket adapter, matches mnemonics against a CQ
    /// tree, parses parameters, runs actions and records failures in an error queue.
    /// </summary>
    public class SCPI
    {
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        readonly IEnumerable<CQ> CommandTree;

        readonly Adapter Adapter;
        readonly Action<string> DoSend;
        readonly Func<string> DoReceive;
        /// <summary>
        /// A mnemonic has an optional leading '*', a letter, then word characters and an optional
        /// trailing '?'.
        /// </summary>
        static readonly Regex mnRE = new Regex(@"^[\*]?[a-zA-Z]\w*\??$");
        /// <summary>
        /// Group 1 is the mnemonic, optionally prefixed by '*' or ':'; group 2 is the rest of the
        /// input.
        /// </summary>
        static readonly Regex coqRE = new Regex(@"^(?:\s*)([\*\:]?[a-zA-Z]\w*\??)(.*)");

        /// <summary>
        /// Send failures are only logged, so a lost client does not stop command handling.
        /// </summary>
        protected static void Send(CQ cq, string response)
        {
            Log.Debug($"Send({cq.SCPI.GetType().Name},\"{response}\")");
            try
            {
                cq.SCPI.DoSend(response + "\n");
            }
            catch (Exception e)
            {
                Log.Error($"Send({cq.SCPI.GetType().Name},\"{response}\") - {e.GetType().Name}: {e.Message}");
            }
        }

        /// <summary>
        /// One command or query node. ParamValues keeps one slot per parameter type and is
        /// overwritten on every call, so actions must read it within the same call.
        /// </summary>
        public class CQ
        {
            public readonly string Short;
            public readonly string Long;
            public readonly Action<CQ> Action;
            public readonly List<CQ> SubCQs = new List<CQ>();
            public readonly List<Type> ParamTypes = new List<Type>();
            public readonly List<object> ParamValues = new List<object>();
            public object Param => ParamValues[0];
            public CQ Parent { get; internal set; }
            public SCPI SCPI { get; internal set; }

            public CQ(string s, string l, Action<CQ> a, IEnumerable<Type> paramTypes = null, IEnumerable<CQ> subCQs = null)
            {
                if (string.IsNullOrEmpty(s)) throw new ArgumentException("Short mnemonic may not be null or empty");
                if (!mnRE.IsMatch(s) || !(string.IsNullOrEmpty(l) || mnRE.IsMatch(l))) throw new ArgumentException("Mnemonic pattern error");
                Short = s.ToUpper();
                if (!string.IsNullOrEmpty(l))
                {
                    Long = l.ToUpper();
                    // Short and Long must agree on a leading '*' and on a trailing '?', so both
                    // forms match the same kind of command.
                    if (Short[0] == '*' || Long[0] == '*')
                        if (Short[0] != Long[0])
                            throw new ArgumentException("CQ " + Short + " - if one mnemonic starts with '*', both must start with it");
                    if (Short.EndsWith("?") || Long.EndsWith("?"))
                        if (!Short.EndsWith(Long.Substring(Long.Length - 1)))
                            throw new ArgumentException("CQ " + Short + " - if one mnemonic ends with '?', both must end with it");
                    // Long should extend Short, for example "MEAS" and "MEASURE"; a mismatch is
                    // only warned about.
                    if (!Long.StartsWith(Short.Substring(0, Short.Length - (Short[Short.Length - 1] == '?' ? 1 : 0))))
                        Log.Warn($"Mnemonic Long \"{Long}\" should start with Short (\"{Short}\")");
                }
                Action = a;

                if (subCQs != null)
                    foreach (CQ cq in subCQs)
                        SubCQs.Add(cq);

                if (paramTypes != null)
                    foreach (Type type in paramTypes)
                    {
                        ParamTypes.Add(type);
                        ParamValues.Add(null);
                    }
            }

            /// <summary>
            /// Gives the full path, for example "SYST:ERR?".
            /// </summary>
            public override string ToString()
            {
                var t = this;
                var s = Short;
                while (t.Parent != null)
                {
                    t = t.Parent;
                    s = t.Short + ":" + s;
                }
                return s;
            }
        }

        /// <summary>
        /// Every number passed to EnqueueError must be a key here, or the lookup throws
        /// KeyNotFoundException.
        /// </summary>
        static readonly Dictionary<int, string> Errors = new Dictionary<int, string>
        {
            { -101, "Invalid character" },
            { -113, "Undefined SCPI header" },
            { 10, "Execution error" }
        };

        public static CQ MN(string @short, Action<CQ> action)
        {
            return new CQ(@short, null, action);
        }        

        public static CQ MN(string @short, string @long, Action<CQ> action)
        {
            return new CQ(@short, @long, action);
        }

        public static CQ MN(string @short, IEnumerable<CQ> subCommands)
        {
            return new CQ(@short, null, null, null, subCommands);
        }

        public static CQ MN(string @short, string @long, IEnumerable<CQ> subCommands)
        {
            return new CQ(@short, @long, null, null, subCommands);
        }

        public static CQ MN(string @short, string @long, Action<CQ> action, IEnumerable<CQ> subCommands)
        {
            return new CQ(@short, @long, action, null, subCommands);
        }

        public static CQ MN<P1>(string @short, Action<CQ> action)
        {
            return new CQ(@short, null, action, new Type[] { typeof(P1) } );
        }

        public static CQ MN<P1>(string @short, string @long, Action<CQ> action)
        {
            return new CQ(@short, @long, action, new Type[] { typeof(P1) });
        }

        public static CQ MN<P1, P2>(string @short, Action<CQ> action)
        {
            return new CQ(@short, null, action, new Type[] { typeof(P1), typeof(P2) });
        }

        public static CQ MN<P1, P2>(string @short, Action<CQ> action, IEnumerable<CQ> subCommands)
        {
            return new CQ(@short, null, action, new Type[] { typeof(P1), typeof(P2) }, subCommands);
        }

        public static CQ MN<P1, P2>(string @short, string @long, Action<CQ> action)
        {
            return new CQ(@short, @long, action, new Type[] { typeof(P1), typeof(P2) });
        }

        public static CQ MN<P1, P2>(string @short, string @long, Action<CQ> action, IEnumerable<CQ> subCommands)
        {
            return new CQ(@short, @long, action, new Type[] { typeof(P1), typeof(P2) }, subCommands);
        }

        [Flags]
        public enum SES
        {
            OperationComplete = 1,
            RequestControl = 2,
            QueryError = 4,
            DeviceDependentError = 8,
            ExecutionError = 16,
            CommandError = 32,
            UserRequest = 64,
            PowerOn = 128,
        }

        public SES SESRegister { get; protected set; }

        /// <summary>
        /// Bit 2 is set while errors are queued, and bit 5 while any SES bit is set.
        /// </summary>
        public byte StatusByte => (byte)((ErrorEventQueue.Count > 0 ? 4 : 0) + ((int)SESRegister != 0 ? 32 : 0));

        protected readonly Queue<(int,string,DateTime)> ErrorEventQueue = new Queue<(int, string, DateTime)>();

        readonly byte[] receiveBuffer = new byte[1024];
        Socket handler = null;

        public SCPI(string connectionString, IEnumerable<CQ> commandTree)
        {
            // '*' commands must be top level. Parent and SCPI links are set here, which Send and
            // ToString rely on.
            void CheckTree(IEnumerable<CQ> tree, CQ parent)
            {
                foreach (var cq in tree)
                {
                    if (cq.Short[0] == '*' && parent != null)
                    {
                        throw new ArgumentException("'*' commands and queries must be top level");
                    }

                    cq.Parent = parent;
                    cq.SCPI = this;
                    CheckTree(cq.SubCQs, cq);
                }
            }
            Adapter = Adapter.Parse(connectionString);
            Log.Debug($"SCPI Adapter type = {Adapter.GetType().Name}");
            switch (Adapter)
            {
                case ISocketAdapter sa:
                    // A listening socket is bound to the first address of matching family and put
                    // into listening with a backlog of 1.
                    var listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    foreach (var hostAddress in sa.Uri.HostNameType == UriHostNameType.Dns ? System.Net.Dns.GetHostAddresses(sa.Uri.Host) : new System.Net.IPAddress[] {System.Net.IPAddress.Parse(sa.Uri.Host) })
                    {
                        if (hostAddress.AddressFamily == listener.AddressFamily)
                        {
                            listener.Bind(new System.Net.IPEndPoint(hostAddress, sa.Uri.Port));
                            Log.Debug($"Bind({hostAddress})");
                            listener.Listen(1);
                            break;
                        }
                    }
                    DoReceive = () =>
                    { 
                        int l = 0;
                        SocketException se = null;
                        // Up to three tries per call. A timeout or a new connection resets the
                        // count, so an idle link waits without limit, and a reset makes the next
                        // try accept a new client.
                        while (l++ < 3)
                        {

                            if (handler == null || se?.SocketErrorCode == SocketError.ConnectionReset)
                            {
                                se = null;
                                Log.Debug("Wait for connect ...");
                                handler = listener.Accept();
                                Log.Debug("Connected");
                                handler.ReceiveTimeout = 500;
                                handler.SendTimeout = 500;
                                l = 0;
                            }
                            try
                            {
                                int bytesReceived = handler.Receive(receiveBuffer);
                                if (bytesReceived == 0)
                                {
                                    handler.Close();
                                    handler = null;
                                    continue;
                                }
                                return Encoding.ASCII.GetString(receiveBuffer, 0, bytesReceived);
                            }
                            catch (SocketException e)
                            {
                                // Mono reports a receive timeout as WouldBlock.
                                if (e.SocketErrorCode == SocketError.TimedOut || e.SocketErrorCode == SocketError.WouldBlock)
                                {
                                    l = 0;
                                    continue;
                                }

                                Log.Error($"Receive (#{l}) - {e.GetBaseException().Message}, SocketErrorCode={e.SocketErrorCode}");
                                se = e;
                            }
                        }
                        Log.Error("unknown error ...");
                        throw new Exception("unknown error");
                    };
                    // Replies go to the last accepted client.
                    DoSend = (s) => { handler.Send(Encoding.ASCII.GetBytes(s)); };
                    break;
                default:
                    throw new ArgumentException($"Adapter {Adapter?.GetType().Name} not supported");
            }
            CheckTree(commandTree, null);
            CommandTree = commandTree;

        }

        public void Execute(string input)
        {
            Execute(ref input, CommandTree);
        }

        void Execute(ref string input, IEnumerable<CQ> commandTree)
        {
            while (!string.IsNullOrEmpty(input))
            {
                // A leading ':' returns to the root of the tree.
                if (input[0] == ':')
                {
                    commandTree = CommandTree;
                    input = input.Substring(1);
                }

                CQ found;
                var m = coqRE.Match(input);
                if (!m.Success || m.Groups.Count != 3)
                {
                    EnqueueError(-101);
                    return;
                }
                found = null;
                var muc = m.Groups[1].Value.ToUpper();
                // '*' mnemonics are always looked up at the root, wherever the current position in
                // the tree is.
                foreach (var cq in muc[0] == '*' ? CommandTree : commandTree)
                {
                    if ((cq.Short == muc) || (cq.Long == muc))
                    {
                        found = cq;
                        break;
                    }

                }
                if (found == null)
                {
                    EnqueueError(-113);
                    return;
                }

                input = m.Groups[2].Value.Trim();
                Log.Debug($"Found={found.Short}; input={input}");
                // A ':' after a leaf is an error, while a ':' after a node descends into its
                // sub-commands. Everything after the descent is handled by the recursive call.
                if ((found.SubCQs.Count == 0) && input.StartsWith(":"))
                {
                    EnqueueError(-101, $"{found.Short} does not have sub mnemonics");
                    return;
                }
                else
                if ((found.SubCQs.Count > 0) && input.StartsWith(":"))
                {
                    input = input.Substring(1).Trim();
                    Execute(ref input, found.SubCQs);
                    break ;
                }
                if (found.ParamTypes.Count > 0)
                {
                    for (int i = 0; i < found.ParamTypes.Count; i++)
                    {
                        var type = found.ParamTypes[i];

                        if (input.Length == 0)
                        {
                            EnqueueError(-101, $"Missing param #{i + 1} of {found.Short}");
                            return;
                        }

                        int pos;

                        // A quoted string parameter ends at the next '"', and the quotes are
                        // dropped. For example, "\"ab\",1" gives ab and leaves ",1".
                        if (type == typeof(string) && input[0] == '"')
                        {
                            var strEnd = input.Substring(1).IndexOf('"');
                            if (strEnd < 0)
                            {
                                EnqueueError(-101, "Closing \" missing");
                                return;
                            }
                            found.ParamValues[i] = input.Substring(1, strEnd);
                            input = input.Substring(strEnd + 2).Trim();
                        }
                        else
                        {
                            // Parameters are separated by ',' except the last, which ends at ';'
                            // or at the end of the input.
                            if (i + 1 < found.ParamTypes.Count)
                            {
                                if ((pos = input.IndexOf(',')) < 0)
                                    pos = input.Length;
                            }
                            else if ((pos = input.IndexOf(';')) < 0)
                                pos = input.Length;
                            try
                            {
                                var inputPart = input.Substring(0, pos);
                                found.ParamValues[i] = type.IsEnum
                                    ? Enum.Parse(type, inputPart)
                                    : Util.ChangeType(inputPart, type);
                            }
                            catch (Exception e)
                            {
                                EnqueueError(-101, "Can't convert \"" + input.Substring(0, pos) + "\" to " + type.Name + " (" + e.GetType().Name + ")");
                                return;
                            }
                        input = input.Substring(pos);
                    }
                        // After each parameter, the separator must match its position: ',' between
                        // parameters, ';' after the last.
                        if (input.Length > 0)
                        {
                            if ((i + 1 == found.ParamTypes.Count && input[0] != ';') ||
                                (i + 1 < found.ParamTypes.Count && input[0] != ','))
                            {
                                EnqueueError(-101);
                                return;
                            }
                            input = input.Substring(1).Trim();
                        }
                    }
                }
                else
                {
                    // A command without parameters may be followed only by ';' and a further
                    // command.
                    input = input.Trim();
                    if (input.Length > 0)
                    {
                        if (input[0] != ';')
                        {
                            EnqueueError(-101, "expecting ';'");
                            return;
                        }
                        input = input.Substring(1).Trim();
                    }
                }
                try
                {
                    // The action runs only after all parameters have parsed. A failed parse leaves
                    // earlier ParamValues overwritten, and the rest of the input is dropped.
                    found.Action(found);
                }
                catch (Exception e)
                {
                    EnqueueError(10, found.Short + " threw " + e.GetType().Name + ": " + e.Message);
                    return;
                }
            }
        }

        protected string GetErrorNext()
        {
            // With an empty queue this returns the fixed no-error reply. Otherwise errors come out
            // oldest first, with a timestamp.
            if (ErrorEventQueue.Count == 0) return "0, \"No Error;0;0 0\"";
            var (n, t, d) = ErrorEventQueue.Dequeue();
            return $"{n}, \"{t};1;{d:yyyy/MM/dd HH:mm:ss.fff}\"";
        }
        protected void EnqueueError(int number, string logText = "")
        {
            ErrorEventQueue.Enqueue((number, Errors[number], DateTime.Now));
            Log.Warn($"Error {number}: {Errors[number]};{logText}");
        }

        public CancellationTokenSource RunCTS { get; set; }

        /// <summary>
        /// RunCTS must be set before Run. Receive timeouts are swallowed, and any other exception
        /// ends the loop.
        /// </summary>
        public void Run()
        {
            Log.Debug($"SCPI.Run(…)");
            while (!RunCTS.IsCancellationRequested)
            {
                try
                {
                    var receivebuffer = DoReceive();
                    Log.Debug($"Received {receivebuffer.ToLiteral()}");
                    foreach (var message in receivebuffer.Split('\n'))
                        Execute(message);
                }
                catch (TimeoutException)
                {
                    Log.Debug($"Run: TimeoutException");
                }
            }
            Log.Debug($"SCPI.Run(…) - canceled");
        }
    }
}

/*
 * Serves SCPI-style text commands over a listening TCP socket. Received text is split into lines,
 * and each line is parsed against a tree of mnemonics. Matched parameters are converted and stored
 * on the tree node before its action runs. Parse and execution errors are not thrown; they are
 * queued with a timestamp, read back oldest first by GetErrorNext and reflected in StatusByte.
 * RunCTS must be assigned before Run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using System.Net.Sockets;
using ZALDEDEX.IO;
using System.Threading;
using Tinkerforge;
using System.Reflection;
using System.Globalization;

namespace ZALDEDEX {
	public class SCPI {
		protected readonly static log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private readonly IEnumerable<CQ> CommandTree;
		private readonly ZALDEDEX.IO.Adapter Adapter;

		/// <summary>
		/// One tree node. Short and Long are upper-cased alternative names, and SubCQs are children
		/// reached with ':'. Execute writes converted arguments into ParamValues, index-aligned
		/// with ParamTypes, then calls Action with this node.
		/// </summary>
		public class CQ {
			public readonly string Short;
			public readonly string? Long;
			public readonly Action<CQ> Action;
			public readonly List<CQ> SubCQs = new List<CQ>();
			public readonly List<Type> ParamTypes = new List<Type>();
			public readonly List<object?> ParamValues = new List<object?>();
			/// <summary>
			/// Only valid for nodes with at least one parameter type; otherwise the list index is
			/// out of range.
			/// </summary>
			public object? Param { get { return this.ParamValues[0]; } }
			public CQ? Parent { get; internal set; }
			public SCPI? SCPI { get; internal set; }
			public CQ(
					string s, string? l, Action<CQ> a,
					IEnumerable<Type>? paramTypes = null, IEnumerable<CQ>? subCQs = null
			) {
				if(string.IsNullOrEmpty(s)) { throw new ArgumentException("Short mnemonic may not be null or empty"); }
				// Each name is an optional '*', a letter, word characters and an optional trailing
				// '?', e.g. "*IDN?" or "VOLT".
				if(!mnRE.IsMatch(s) || !(string.IsNullOrEmpty(l) || mnRE.IsMatch(l))) { throw new ArgumentException("Mnemonic pattern error"); }
				this.Short = s.ToUpper();
				if(!string.IsNullOrEmpty(l)) {
					this.Long = l.ToUpper();
					if(this.Short[0] == '*' || this.Long[0] == '*') {
						if(this.Short[0] != this.Long[0]) {
							throw new ArgumentException("CQ " + this.Short + " - if one mnemonic starts with '*', both must start with it");
						}
					}
					if(this.Short.EndsWith("?") || this.Long.EndsWith("?")) {
						// Short must end with Long's last character, so "MEAS?" with "MEASURE", or
						// "MEAS" with "MEASURE?", is rejected.
						if(!this.Short.EndsWith(this.Long.Substring(this.Long.Length - 1))) {
							throw new ArgumentException("CQ " + this.Short + " - if one mnemonic ends with '?', both must end with it");
						}
					}
					// Long is compared against Short minus its '?', so VOLT? with VOLTAGE? passes;
					// a mismatch is only a warning.
					if(!this.Long.StartsWith(this.Short.Substring(0, this.Short.Length - (this.Short[this.Short.Length-1] == '?' ? 1 : 0)))) {
						SCPI.Log.Warn($"Mnemonic Long \"{this.Long}\" should start with Short (\"{this.Short}\")");
					}
				}
				this.Action = a;
				if(subCQs != null) {
					foreach(CQ subCQ in subCQs) {
						this.SubCQs.Add(subCQ);
					}
				}
				if(paramTypes != null) {
					foreach(Type type in paramTypes) {
						this.ParamTypes.Add(type);
						this.ParamValues.Add(null);
					}
				}
			}

			public override string? ToString() {
				CQ? cq = this;
				string sh = this.Short;
				while(cq.Parent != null) {
					cq = cq.Parent;
					sh = cq.Short + ":" + sh;
				}
				return sh;
			}
		}
		public static CQ MN(string @short, Action<CQ> action) {
			return new CQ(@short, null, action, null, null);
		}
		public static CQ MN(string @short, string? @long, Action<CQ> action) {
			return new CQ(@short, @long, action, null, null);
		}
		public static CQ MN(string @short, IEnumerable<CQ> subCommands) {
			return new CQ(@short, null, null, null, subCommands);
		}
		public static CQ MN(string @short, string? @long, IEnumerable<CQ> subCommands) {
			return new CQ(@short, @long, null, null, subCommands);
		}
		public static CQ MN(string @short, string? @long, Action<CQ> action, IEnumerable<CQ> subCommands) {
			return new CQ(@short, @long, action, null, subCommands);
		}
		public static CQ MN<P1>(string @short, Action<CQ> action) {
			return new CQ(@short, null, action, new[] { typeof(P1) }, null);
		}
		public static CQ MN<P1>(string @short, string? @long, Action<CQ> action) {
			return new CQ(@short, @long, action, new[] { typeof(P1) }, null);
		}
		public static CQ MN<P1, P2>(string @short, Action<CQ> action) {
			return new CQ(@short, null, action, new[] { typeof(P1), typeof(P2) }, null);
		}
		public static CQ MN<P1, P2>(string @short, Action<CQ> action, IEnumerable<CQ> subCommands) {
			return new CQ(@short, null, action, new[] { typeof(P1), typeof(P2) }, subCommands);
		}
		public static CQ MN<P1, P2>(string @short, string? @long, Action<CQ> action) {
			return new CQ(@short, @long, action, new[] { typeof(P1), typeof(P2) }, null);
		}
		public static CQ MN<P1, P2>(string @short, string? @long, Action<CQ> action, IEnumerable<CQ> subCommands) {
			return new CQ(@short, @long, action, new[] { typeof(P1), typeof(P2) }, subCommands);
		}
		private static readonly Regex mnRE = new Regex(@"^[\*]?[a-zA-Z]\w*\??$");
		/// <summary>
		/// Group 1 is the leading mnemonic and group 2 the rest: for "VOLT 1.5;CURR 2" they are
		/// "VOLT" and " 1.5;CURR 2".
		/// </summary>
		private static readonly Regex coqRE = new Regex(@"^(?:\s*)([\*\:]?[a-zA-Z]\w*\??)(.*)");
		#region status reporting
		[Flags]
		public enum SES {
			OperationComplete = 1,
			RequestControl = 2,
			QueryError = 4,
			DeviceDependentError = 8,
			ExecutionError = 16,
			CommandError = 32,
			UserRequest = 64,
			PowerOn = 128
		}
		public SCPI.SES SESRegister { get; protected set; } = 0;
		/// <summary>
		/// Example: one queued error with SESRegister 0 gives 4; with SESRegister also nonzero it
		/// gives 36.
		/// </summary>
		public byte StatusByte {
			get {
				return (byte)
					  ((this.ErrorEventQueue.Count > 0 ? (byte)SCPI.SES.QueryError : 0)
					+ (this.SESRegister != 0 ? (byte)SCPI.SES.CommandError : 0));         // * ESB (Event Summary Bit ESB) is set if STB:ESR is unequal 0
			}
		}
		protected readonly Queue<(int, string, DateTime)> ErrorEventQueue = new Queue<(int, string, DateTime)>();
		/// <summary>
		/// EnqueueError accepts only these numbers; any other makes the lookup throw
		/// KeyNotFoundException.
		/// </summary>
		private static readonly Dictionary<int, string> Errors = new Dictionary<int, string>() {
			{ -101, "Invalid character" },
			{ -113, "Undefined SCPI header" },
			{  10 , "Execution error" }
		};
		/// <summary>
		/// Each read removes the entry it returns; an empty queue yields the fixed entry with
		/// number 0.
		/// </summary>
		protected string GetErrorNext() {
			if(this.ErrorEventQueue.Count == 0) {
				return "0, \"No Error;0;0 0\"";
			} else {
				(int number, string descr, DateTime time) = this.ErrorEventQueue.Dequeue();
				return $"{number}, \"{descr};1;{time:yyyy/MM/dd HH:mm:ss.fff}\"";
			}
		}
		protected void EnqueueError(int number, string logText = "") {
			this.ErrorEventQueue.Enqueue((number, SCPI.Errors[number], DateTime.Now));
			SCPI.Log.Warn($"Error {number}: {Errors[number]};{logText}");
		}
		#endregion
		public SCPI(string connectionString, IEnumerable<CQ> commandTree) {
			// Sets Parent and SCPI on every node and rejects '*' names below the top level,
			// because Execute looks those up only at the root.
			void CheckTree(IEnumerable<CQ> tree, CQ? parent) {
				foreach(CQ cq in tree) {
					if(cq.Short[0] == '*' && parent != null) {
						throw new ArgumentException("'*' commands and queries must be top level");
					}
					cq.Parent = parent;
					cq.SCPI = this;
					CheckTree(cq.SubCQs, cq);
				}
			}

			// Only ISocketAdapter is accepted; SERIAL and every other adapter type end in
			// ArgumentException.
			this.Adapter = ZALDEDEX.IO.Adapter.Parse(connectionString);
			SCPI.Log.Debug("SCPI Adapter type = " + this.Adapter.GetType().Name);
			switch(this.Adapter) {
				case ISocketAdapter itsSocket:
					// Binds the first resolved address of the socket's family.
					foreach(IPAddress ipAddress in itsSocket.Uri.HostNameType == UriHostNameType.Dns
							? Dns.GetHostAddresses(itsSocket.Uri.Host)
							: new IPAddress[] { IPAddress.Parse(itsSocket.Uri.Host) }) {
						if(ipAddress.AddressFamily == itsSocket.Socket.AddressFamily) {
							itsSocket.Socket.Bind(new IPEndPoint(ipAddress, itsSocket.Uri.Port));
							Log.Debug(string.Format("Bind({0})", ipAddress));
							break;
						}
					}
					itsSocket.Socket.Listen(1);
					// Returns the text of a single Receive call, so one message can arrive split,
					// or several lines together. A client is accepted when none is connected or
					// the last error was ConnectionReset.
					this.DoReceive = () => {
						int cnt = 0;
						SocketException? exc = null;
						// cnt counts consecutive failures and is reset after a connect and after
						// each timeout. A silent client is therefore waited on indefinitely, while
						// three other socket errors in a row end in the exception below.
						while(cnt++ < 3) {
							if(this.handler == null || exc?.SocketErrorCode == SocketError.ConnectionReset) {
								// es gab ein Problem. Ist NC verbunden ?
								exc = null;
								ZALDEDEX.SCPI.Log.Debug("Wait for connect ...");
								this.handler = itsSocket.Socket.Accept();
								ZALDEDEX.SCPI.Log.Debug("Connected");
								this.handler.ReceiveTimeout = 500;
								this.handler.SendTimeout = 500;
								cnt = 0;  // begin from scratch
							}
							try {
								int bytesRe = this.handler.Receive(this.receiveBuffer);
								// Zero bytes means the peer closed; dropping the handler makes the
								// next pass wait for a new client.
								if(bytesRe == 0) {
									this.handler.Close();
									this.handler = null!;
									continue;
								}
								return Encoding.ASCII.GetString(this.receiveBuffer, 0, bytesRe);
							} catch(SocketException se) when(se.SocketErrorCode == SocketError.TimedOut) {
								cnt = 0;
								// wenn es ein Timeout gab, versuche es gleich noch einmal.
							} catch(SocketException se) {
								// bei anderen Fehlern versuch es weiter bis zu 3 mal
								// falls beim nächsten mal noch ein Fehler war übergib letzte Fehler
								Log.Error($"Receive (#{cnt}) - {se.GetBaseException().Message}, SocketErrorCode={se.SocketErrorCode}");
								exc = se;
							}
						}
						Log.Error("unknown error ...");
						throw new Exception("unknown error");
					};
					this.DoSend = (string msg) => this.handler.Send(Encoding.ASCII.GetBytes(msg));
					break;
				case SERIAL serial:
				default:
					throw new ArgumentException("Adapter " + this.Adapter?.GetType().Name + " not supported");
			}
			CheckTree(commandTree, null);
			this.CommandTree = commandTree;
		}
		/// <summary>
		/// Appends the newline terminator and logs a failed send instead of throwing.
		/// </summary>
		protected static void Send(CQ cq, string response) {
			SCPI.Log.Debug($"Send({cq.SCPI.GetType().Name},\"{response}\")");
			try {
				cq.SCPI.DoSend(response + "\n");
			} catch(Exception e) {
				SCPI.Log.Error($"Send({cq.SCPI.GetType().Name},\"{response}\") - {e.GetType().Name}: {e.Message}");
			}
		}
		private readonly Action<string> DoSend;
		private readonly Func<string> DoReceive;
		private readonly byte[] receiveBuffer = new byte[1024];
		private Socket handler;
		public CancellationTokenSource RunCTS { get; set; }
		/// <summary>
		/// "*IDN?\nMEAS?\n" runs "*IDN?", "MEAS?" and an empty string, which Execute ignores. Only
		/// TimeoutException is caught, so the exception from DoReceive leaves Run.
		/// </summary>
		public void Run() {
			SCPI.Log.Debug("SCPI.Run(…)");
			while(!this.RunCTS.IsCancellationRequested) {
				try {
					// Get Message
					string rcv = this.DoReceive();
					SCPI.Log.Debug($"Received [{Util.ReplaceCtlChars(rcv)}])");
					foreach(string message in rcv.Split('\n')) {
						this.Execute(message);
					}
				} catch(TimeoutException) {
					Log.Debug("Run: TimeoutException");
				}
			}
			SCPI.Log.Debug("SCPI.Run(…) - canceled");
		}
		public void Execute(string input) {
			this.Execute(ref input, this.CommandTree);
		}
		/// <summary>
		/// Consumes commands separated by ';'. Lookup stays in the last subtree, so "SOUR:VOLT
		/// 1;CURR 2" finds CURR under SOUR; a leading ':' returns to the root.
		/// </summary>
		private void Execute(ref string input, IEnumerable<CQ> commandTree) {
			while(!string.IsNullOrEmpty(input)) {
				if(input[0] == ':') {
					commandTree = this.CommandTree;
					input = input.Substring(1);
				}
				Match m;
				if(!(m = SCPI.coqRE.Match(input)).Success || m.Groups.Count != 3) {
					this.EnqueueError(-101);
					return;
				} else {
					CQ? found = null;
					string mn = m.Groups[1].Value.ToUpper();
					// check for '*' command or query
					foreach(CQ cq in mn[0] == '*' ? this.CommandTree : commandTree) {
						if(cq.Short == mn || cq.Long == mn) {
							found = cq;
							break;
						}
					}
					if(found == null) {
						EnqueueError(-113);
						return;
					} else {
						input = m.Groups[2].Value.Trim();
						SCPI.Log.Debug($"Found=" + found.Short + "; input=" + input);
						if(found.SubCQs.Count == 0 && input.StartsWith(":")) {
							this.EnqueueError(-101, found.Short + " does not have sub mnemonics");
							return;
						}
						// The recursive call consumes the rest of the line through the ref
						// parameter, so this loop ends once it returns.
						if(found.SubCQs.Count > 0 && input.StartsWith(":")) {
							input = input.Substring(1).Trim();
							Execute(ref input, found.SubCQs);
							break;
						}
						if(found.ParamTypes.Count > 0) {
							for(int j = 0; j < found.ParamTypes.Count; j++) {
								Type type = found.ParamTypes[j];
								if(input.Length == 0) {
									this.EnqueueError(-101, string.Format("Missing param #{0} of {1}", j + 1, found.Short));
									return;
								}
								// A quoted string runs to the next quote, with no escapes: for
								// "ab";X, cnt is 2, the value is ab and the rest is ;X.
								if(type == typeof(string) && input[0] == '"') {
									int cnt = input.Substring(1).IndexOf('"');
									if(cnt < 0) {
										EnqueueError(-101, "Closing \" missing");
										return;
									}
									found.ParamValues[j] = input.Substring(1, cnt);
									input = input.Substring(cnt + 2).Trim();
								} else {
									int i;
									// A non-final parameter ends at the next ','; the last one
									// ends at ';' or at the end of input.
									if(j + 1 < found.ParamTypes.Count) {
										if((i = input.IndexOf(',')) < 0) {
											this.EnqueueError(-101, string.Format("Missing param #{0} of {1}", j + 2, found.Short));
											return;
										}
									} else if((i = input.IndexOf(';')) < 0) {
										i = input.Length;
									}
									try {
										string st = input.Substring(0, i);
										// Enums parse by name or number; other types use invariant
										// culture, so 1.5 needs a dot.
										found.ParamValues[j] = type.IsEnum
												? Enum.Parse(type, st)
												: Convert.ChangeType(st, type, CultureInfo.InvariantCulture);
									} catch(Exception conversionException) {
										EnqueueError(-101, "Can't convert \"" + input.Substring(0, i) + "\" to " + type.Name + " (" + conversionException.GetType().Name + ")");
										return;
									}
									input = input.Substring(i);
								}
								if(input.Length > 0) {
									// After the last parameter only ';' may follow, and between
									// parameters only ','; the separator is removed before
									// continuing.
									if(j + 1 == found.ParamTypes.Count && input[0] != ';' || j + 1 < found.ParamTypes.Count && input[0] != ',') {
										EnqueueError(-101);
										return;
									}
									input = input.Substring(1).Trim();
								}
							}
						} else {
							input = input.Trim();
							if(input.Length > 0) {
								if(input[0] != ';') {
									this.EnqueueError(-101, "expecting ';'");
									return;
								}
								input = input.Substring(1).Trim();
							}
						}
						// The action reads the parameters from its node argument. Any exception,
						// including invoking a node built without an action, is queued as error 10
						// and drops the rest of the line.
						try {
							found.Action(found);
						} catch(Exception db) {
							EnqueueError(10, found.Short + " threw " + db.GetType().Name + ": " + db.Message);
							return;
						}
					}
				}
			}
		}

	}
}

/*
 * Runs an HttpListener that serves files from a document root and passes requests whose first path
 * segment names a registered responder to that responder. Run performs Setup once (default prefix,
 * document root, listener prefixes, built-in AXTest responder) and starts the listener. A pool
 * thread then accepts contexts in a loop and queues each to HandleRequest on another pool thread.
 * Responders write into the context's response, and HandleRequest closes its output stream
 * afterwards.
 */
using log4net.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using static System.Net.WebRequestMethods;

namespace ZALDEDEX.Net {
	public class WebServer {

		static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Keys include the leading dot because GetMimeMapping looks them up with Path.GetExtension
		/// output; the comparer already ignores case.
		/// </summary>
		public static Dictionary<string, string> MimetypeDict = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase) {
			{ ".css", "text/css" },
			{ ".html", "text/html" },
			{ ".ico", "image/vnd.microsoft.icon" },
			{ ".jpeg", "image/jpeg" },
			{ ".jpg", "image/jpeg" },
			{ ".js", "application/x-javascript" },
			{ ".json", "application/json" },
			{ ".png", "image/png" },
			{ ".txt", "text/plain" },
        };
        /// <summary>
        /// A missing or unknown extension falls back to application/octet-stream, as for "readme"
        /// or "data.bin"; "INDEX.HTML" maps to text/html.
        /// </summary>
        public static string GetMimeMapping(string fileName) {
            string fileExtension = Path.GetExtension(fileName);
			string? mimeType = null;
            if(fileExtension != null && fileExtension != string.Empty) {
				MimetypeDict.TryGetValue(fileExtension.ToLower(), out mimeType);

			}
			return string.IsNullOrEmpty(mimeType) ? "application/octet-stream" : mimeType;
        }



        protected readonly HttpListener Listener = new HttpListener();
        /// <summary>
        /// Keyed by the first path segment of the request URL, e.g. "AXTest" for /AXTest/anything.
        /// </summary>
        protected readonly Dictionary<string, Action<HttpListenerContext, WebServer>> ResponseDict = new Dictionary<string, Action<HttpListenerContext, WebServer>>();

		protected string m_documentRoot;       // document root für request ( files etc )
		/// <summary>
		/// A port of 0 or less leaves that scheme out of the listener prefixes in Setup; https
		/// stays 0 unless set.
		/// </summary>
		protected int m_http = 21000;          // http port
		protected int m_https;                 // https port
		protected string m_prefix;             // http - prefix
		protected AuthenticationSchemes m_authenticationSchemes = AuthenticationSchemes.Anonymous;

        public string DocumentRoot {            	set { m_documentRoot = value; } 	get { return m_documentRoot; }	}
		public int Http {           			set { m_http = value; }          	get { return m_http; }			}
		public int Https {          			set { m_https = value; }         	get { return m_https; }			}
		public string Prefix {      			set { m_prefix = value; }        	get { return m_prefix; }        }
		public AuthenticationSchemes AuthenticationSchemes {
			set { m_authenticationSchemes = value; }
			get { return m_authenticationSchemes; }
		}

		/// <summary>
		/// Dictionary.Add throws ArgumentException for a prefix already registered, including
		/// AXTest, which Setup registers itself.
		/// </summary>
		public void AddResponder(Action<HttpListenerContext, WebServer> responder, string[] prefixes) {
			foreach(string prefix in prefixes) {
				this.ResponseDict.Add(prefix, responder);
				WebServer.Log.Debug($"Added Responder for {prefix}");
			}
		}
		/// <summary>
		/// ContentLength64 is set before writing because HttpListener sends the headers with the
		/// first write. The stream stays open for HandleRequest to close.
		/// </summary>
		public static void SendString(HttpListenerContext ctx, string Response) {
			var data_resp = Encoding.UTF8.GetBytes(Response);

			ctx.Response.ContentLength64 = data_resp.Length;
			ctx.Response.ContentType = "text/plain";

			ctx.Response.OutputStream.Write(data_resp, 0, data_resp.Length);
		}

        public delegate void AXTestResponseHandler(HttpListenerContext ctx, WebServer Server);
        public event AXTestResponseHandler AXTestResponse;
        public event EventHandler Connect;
        /// <summary>
        /// Logs the query string as key=[value] pairs, then lets AXTestResponse subscribers answer;
        /// with no subscribers, a fixed plain-text reply is sent.
        /// </summary>
        protected static void AXTestResonse(HttpListenerContext ctx, WebServer Server) {
			string p = "";
			foreach(string key in ctx.Request.QueryString.AllKeys) {
				p = p + key + "=[" + ctx.Request.QueryString[key] + "]  ";
            }
            WebServer.Log.Debug($"AX Huhu ! {p}");
			if(Server.AXTestResponse != null) {
				Server.AXTestResponse(ctx, Server);
			} else {
                WebServer.SendString(ctx, "Oh wie schön ist Panama");
            }
        }
        protected static void StringResponse(HttpListenerContext ctx, WebServer Server) {
		}

		protected static void SendFileResponse(HttpListenerContext ctx, WebServer Server) {
            // LocalPath is appended directly: root C:\www and /css/a.css give C:\www/css/a.css,
            // which IsBelowRoot normalises.
            string filePath = Server.DocumentRoot + ctx.Request.Url.LocalPath;
			// A request that resolves outside the root, such as /../x, gets 404 before any file is
			// opened.
			if(!IsBelowRoot(Server.DocumentRoot, filePath)) {
				ctx.Response.StatusCode = 404;
				return;
			}
            FileInfo fileInfo = new FileInfo(filePath);
			// A directory is served through its index.html, or gets 404 if that file is absent.
			if(!fileInfo.Exists && new DirectoryInfo(filePath).Exists) {
				filePath += "/index.html";
				fileInfo = new FileInfo(filePath);
			}
			if(fileInfo.Exists) {
				var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
				ctx.Response.ContentLength64 = fileInfo.Length;
				ctx.Response.ContentType = GetMimeMapping(filePath);

				stream.CopyTo(ctx.Response.OutputStream);
				stream.Close();
			} else {
				ctx.Response.StatusCode = 404;
			}
		}

		/// <summary>
		/// Both paths are normalised and given exactly one trailing separator, so root C:\www does
		/// not accept C:\wwwx\file. The comparison ignores case, and the root itself counts as
		/// below it.
		/// </summary>
		private static bool IsBelowRoot(string root, string path) {
			char[] seps = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
			string fullRoot = Path.GetFullPath(root).TrimEnd(seps) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(path).TrimEnd(seps) + Path.DirectorySeparatorChar;
			return fullPath.StartsWith(fullRoot, StringComparison.OrdinalIgnoreCase);
		}


        /// <summary>
        /// For /AXTest/q?a=1, group 1 is "AXTest" and group 2 is "q?a=1". A URL without a second
        /// slash does not match and is served as a file.
        /// </summary>
        protected static Regex SelectorRegex = new Regex(@"^/([^/]+)/(.*)$");

        /// <summary>
        /// Keeps Setup to a single run, since adding the AXTest responder a second time would
        /// throw.
        /// </summary>
        protected bool isInitialized = false;
        protected void Setup() {
			m_prefix = string.IsNullOrEmpty(m_prefix) ? "*" : m_prefix;
			// The default root is the html folder under the application base directory.
			m_documentRoot = string.IsNullOrEmpty(m_documentRoot) ? AppDomain.CurrentDomain.BaseDirectory + @"html" : m_documentRoot;

            WebServer.Log.Debug("prefix = " + m_prefix + " documentRoot = " + m_documentRoot);
            Listener.AuthenticationSchemes = m_authenticationSchemes;

            try {
				if(m_http > 0) {
					Log.Debug("http://" + m_prefix + ":" + m_http.ToString());
					Listener.Prefixes.Add("http://" + m_prefix + ":" + m_http.ToString() + "/");
				}
                if(m_https > 0) {
                    Log.Debug("https://" + m_prefix + ":" + m_https.ToString());
                    Listener.Prefixes.Add("https://" + m_prefix + ":" + m_https.ToString() + "/");
                }
			} catch(Exception e) {
				Log.Error("ohh, " + e.Message);
				throw;
			}

            AddResponder(AXTestResonse, new string[] { "AXTest" });

            isInitialized = true;

		}

		/// <summary>
		/// Per-request worker: logs the identity, raises Connect, dispatches /name/... to a registered
		/// responder or serves a file, and always closes the output stream.
		/// </summary>
		protected void HandleRequest(Object c) {
			HttpListenerContext ctx = c as HttpListenerContext;

            if(ctx.User != null) {
                WebServer.Log.Debug($"Und ctx.User ist {ctx.User?.ToString()}");

                if(ctx.User.Identity.IsAuthenticated) {

					if(ctx.User.Identity is HttpListenerBasicIdentity) {
						HttpListenerBasicIdentity ident = (HttpListenerBasicIdentity)ctx.User.Identity;
                        Log.DebugFormat("basic... {0}", ident.Name);


                    } else if(ctx.User.Identity is System.Security.Principal.WindowsIdentity) {
						System.Security.Principal.WindowsIdentity ident = (System.Security.Principal.WindowsIdentity)ctx.User.Identity;

                        Log.DebugFormat("user {0})", ident.Name);

                    } else {
						Log.DebugFormat("unknown User.Identity = {0}", ctx.User.Identity);
					}
				}
			}
			try {
                Connect?.Invoke(this, EventArgs.Empty);
                GroupCollection gc = SelectorRegex.Match(ctx.Request.RawUrl).Groups;
                WebServer.Log.Debug("*RawUrl* " + ctx.Request.RawUrl);

                // A responder is called only when group 1 names a registered key; everything else
                // falls through to file serving.
                if(gc.Count == 3 && this.ResponseDict.ContainsKey(gc[1].Value)) {
                    WebServer.Log.Debug(" **HANDLER " + gc[1].Value + " FOUND**  (" + gc[2].Value + ")");
                    this.ResponseDict[gc[1].Value](ctx, this); ;
				} else {
					SendFileResponse(ctx, this);
				}
			} catch {
				// Just refuse
			} finally {
				ctx.Response.OutputStream.Close();
				Log.Debug("zu machen !");
			}

		}

		public void Run() {

			if(!this.isInitialized) {
				Setup();
			}

			// Prefixes are empty when both ports are 0 or less. The listener then stays stopped
			// and the accept loop below exits at once.
			if(!Listener.IsListening && Listener.Prefixes.Count > 0) {
				Log.Debug("Start Listener - " + Listener.Prefixes.Count.ToString());
				try {
					Listener.Start();
				} catch(Exception ue) {
					Log.Error($"ARRRG Start Listener -> {ue.Message}");
					throw;
				}
			}

			// The accept loop runs on its own pool thread, so Run returns immediately, and each
			// context gets its own work item, so a slow request does not block accepting. An
			// exception from GetContext, as after Stop, ends the loop and is only logged.
			ThreadPool.QueueUserWorkItem((o) => {
				try {
					while(Listener.IsListening) {
						ThreadPool.QueueUserWorkItem(
								new WaitCallback(HandleRequest),
								Listener.GetContext());
						// get context waits
					}
				} catch(Exception ue) {
					Log.Error("Queue HttpListener - " + ue.Message);
				}
			});
		}

		public void Stop() {
			Listener.Stop();
			Listener.Close();
		}

	}       // class WebServer
}

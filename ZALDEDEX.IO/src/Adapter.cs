using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Reflection;
using log4net;

namespace ZALDEDEX.IO {
	/// <summary>
	/// Basisklasse für alle Adapter.<br />
	/// Ein Adapter ist ein Kommunikationskanal zwischen dem Treiber und dem Gerät.<br />
	/// Dies kann eine physikalische Verbindung wie TCP/IP, RS232, USB... sein.<br />
	/// Oder es kann die Verbindung zu einem Programm sein, welches den Kommunikationskanal zu einem 
	/// Gerät bereitstellt wie z.B. zu einem USB-Gerät, welches von diesem Programm verwaltet wird.<br />
	/// </summary>
	public abstract class Adapter : IAdapter {
		/// <summary>
		/// Logger für alle Adapter.
		/// </summary>
		protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Verzeichnis der in Benutzung befindlichen Adapter.
		/// Die string-id stellt der jeweilige Adapter bereit.
		/// </summary>
		protected static Dictionary<string, (Adapter adapter, int x)> inUse = new Dictionary<string, (Adapter, int)>();
		
		/// <summary>
		/// Set once by the constructor; the registry key is derived from it by AdapterId, so it
		/// must not change afterwards.
		/// </summary>
		readonly Uri uri;

		/// <summary>
		/// Standard-wert um Timeouts abzuschalten.
		/// </summary>
		public const int InfiniteTimeout = -1;

		/// <summary>
		/// Wird von der abgeleiteten Klasse überschrieben,
		/// falls diese connect/disconnect unterstützt
		/// </summary>
		public abstract bool IsOpen {
			get;
		}

		/// <summary>
		/// Öffnet den Adapter und verbindet ihn mit der Physik.<br />
		/// Wird von der abgeleiteten Klasse überschrieben,
		/// falls diese connect/disconnect unterstützt
		/// </summary>
		public abstract void Open();

		/// <summary>
		/// Trennt den Adapter und somit die Verbindung zur Physik.<br />
		/// Wird von der abgeleiteten Klasse überschrieben,
		/// falls diese connect/disconnect unterstützt
		/// </summary>
		public abstract void Close();

		/// <summary>
		/// Lesetimeout in ms.<br />
		/// Wird von der abgeleiteten Klasse überschrieben,
		/// falls diese connect/disconnect unterstützt
		/// </summary>
		/// <value>InfiniteTimeout=-1 wenn der Timeout abgeschaltet ist, sonst Wert in ms</value>
		/// <exception cref="System.TimeoutException">Wird vom Read...-Kommando geworfen wenn so viel Zeit vergangen ist, ohne dass Daten empfangen wurden.</exception>
		public abstract int ReadTimeout {
			get; set;
		}

		/// <summary>
		/// Schreibtimeout in ms.<br />
		/// Wird von der abgeleiteten Klasse überschrieben,
		/// falls diese connect/disconnect unterstützt
		/// </summary>
		/// <value>InfiniteTimeout=-1 wenn der Timeout abgeschaltet ist, sonst Wert in ms</value>
		/// <exception cref="System.TimeoutException">Wird vom Write...-Kommando geworfen wenn so viel Zeit vergangen ist, ohne dass Daten gesendet wurden.</exception>
		public abstract int WriteTimeout {
			get; set;
		}

		/// <summary>
		/// Gibt an ob noch Daten im Empfangspuffer vorhanden sind.<br />
		/// Wird von der abgeleiteten Klasse überschrieben,
		/// falls diese connect/disconnect unterstützt
		/// </summary>
		/// <value><c>true</c> Im Empfangspuffer befinden sich Daten.</value>
		/// <value><c>false</c> Im Empfangspuffer befinden sich keine Daten.</value>
		public abstract bool DataAvailable {
			get;
		}	

		/// <summary>
		/// Wird von <see cref="Device.Connect()"/> aufgerufen.
		/// </summary>
		internal abstract void ConnectDevice(Device dev, string addr);

		/// <summary>
		/// Wird beim Bau des Objektes gesetzt.
		/// </summary>
		public Uri Uri {
			get { return uri; }
		}

		/// <summary>
		/// True only when the type itself carries IsAdapterType; inherited attributes are ignored
		/// because inherit is false.
		/// </summary>
		static bool IsAdapterType(Type t) {
			return null != t.GetCustomAttributes(typeof(IsAdapterType), false).FirstOrDefault() as IsAdapterType;
		}


		/// <summary>
		/// Alle Adaptertypen, welche die Adapterattribute <see cref="IsAdapterType"/> besitzen.<br />
		/// </summary>
		public static Type[] Types {
			get {
				// Only subclasses marked IsAdapterType are listed; concrete children are reached
				// later through TypesInstantiable.
				var retVal = new List<Type>(Util.GetSubclassesOf(typeof(Adapter), t => IsAdapterType(t)));
				// Sorted by name so that Parse walks the adapter types in a stable order and the
				// first match is repeatable.
				retVal.Sort((t1, t2) => t1.Name.CompareTo(t2.Name));
				return retVal.ToArray();
			}
		}

		/// <summary>
		/// Liefert die instanzierbaren Adaptertypen unterhalb der mitgegebenen als Liste.
		/// </summary>
		/// <param name="AdapterType">Ist instanzierbar wenn hier nicht abstrakt.<br />
		/// Falls hier abstrakt, dann werden alle instanzierbaren Kinder geliefert (via Reflection).
		/// </param>
		static Type[] TypesInstantiable(Type AdapterType) {
			// A non-public, generic or abstract type cannot be created directly, so its public,
			// non-generic, concrete subclasses stand in for it.
			return AdapterType.IsAbstract || AdapterType.IsGenericType || !AdapterType.IsPublic ?
				Util.GetSubclassesOf(AdapterType, A => !A.IsAbstract && A.IsPublic && !A.IsGenericType) :
				new Type[] { AdapterType };
		}

		/// <summary>
		/// Abfrage der möglichen Adapterkonfigurationen für einen bestimmten Adaptertyp.
		/// </summary>
		/// <param name="AdapterType">Adaptertype, dessen Konfiguration abgefragt werden soll.</param>
		/// <returns>Mögliche Adapterkonfigurationen. Jeder Adaptertyp sollte die statische Property Available implementieren.</returns>
		public static string[] GetAvailable(Type AdapterType) {
			// Rejects Adapter itself as well, since IsSubclassOf is false for the type being
			// compared to.
			if (!AdapterType.IsSubclassOf(typeof(Adapter))) {
				throw new ArgumentException("Given type isn't adapter");
			}
			
			var resList = new List<string>();
			foreach (var t in TypesInstantiable(AdapterType)) {
				// A type without a public static Available property, or whose property throws, is
				// logged and skipped so the other types still contribute.
				try {
					resList.AddRange((string[])t.InvokeMember("Available", BindingFlags.Public | BindingFlags.Static | BindingFlags.GetProperty, null, null, new Object[] { }));
				} catch (Exception e) {
					Log.Warn(string.Format("GetAvailable {0}: {1})", t.Name, e));
				}
			}
			return resList.ToArray();
		}
		/// <summary>
		/// Abfrage der möglichen Adapterkonfigurationen für einen bestimmten Adaptertyp.
		/// </summary>
		/// <param name="AdapterTypeName">Name des Adaptertypes, dessen Konfiguration abgefragt werden soll.</param>
		/// <returns>Mögliche Adapterkonfigurationen. Jeder Adaptertyp sollte die statische Property Available implementieren.</returns>
		public static string[] GetAvailable(string AdapterTypeName) {
			// Only the first public, non-generic subclass whose simple name matches is used;
			// namespaces are not compared.
			foreach (var t in Util.GetSubclassesOf(typeof(Adapter), t => t.IsPublic && !t.IsGenericType)) {
				if (t.Name == AdapterTypeName) {
					return GetAvailable(t);
				}
			}
			throw new ArgumentException("Unknown adapter type name \"" + AdapterTypeName + "\"");
		}
		internal static string FixConnectUri(string connectUri) {
			if (!connectUri.Contains(":")) {
				connectUri = connectUri + ":";
			}

			// p points just past the first colon; a colon at the end gives p equal to Length, so
			// the index check must come first.
			int p = connectUri.IndexOf(':') + 1;
			if ((p == connectUri.Length) || (connectUri[p] != '/')) {
				connectUri = connectUri.Insert(p, "///");
			}
			return connectUri;
		}
		static string AdapterId(Uri uri) {
			return uri.OriginalString.Substring(0, uri.OriginalString.IndexOf(':') + 1) + "//" 
				+ (uri.Host)
				+ (uri.Port < 0 ? string.Empty : string.Format(":{0}", uri.Port))
				+ uri.Query;
		}

		/// <summary>
		/// Baut einen neuen Adapter zusammen und liefert ihn zurück.
		/// </summary>
		/// <param name="AdapterUriString">Beschreibung des Adapters.</param>
		/// <returns>Liefert den neu zusammengebauten Adapter zurück.</returns>
		public static Adapter Parse(string AdapterUriString) {
			// Must run before new Uri, because a bare name such as "COM3" would not parse as an
			// absolute URI.
			AdapterUriString = FixConnectUri(AdapterUriString);
			var uri = new Uri(AdapterUriString);
			// The text before the first colon is the configuration name that is matched against
			// the Available lists.
			var typeName = AdapterUriString.Substring(0, AdapterUriString.IndexOf(':'));
			var id = AdapterId(uri);
			Adapter adapter = null;
			Log.Debug("Parse(\"" + AdapterUriString + "\") -> [" + typeName + "]");
			// An adapter already registered under the same key is reused instead of created, which
			// keeps each channel single-use.
			if (inUse.ContainsKey(id)) {
				adapter = inUse[id].adapter;
			} else {
				foreach (var t in Types) {
					foreach (var o in TypesInstantiable(t)) {
						// The first instantiable type whose Available list holds the name wins.
						// After a match the search stops even if CreateInstance failed, and that
						// case ends in the ArgumentException below.
						if (GetAvailable(o).Contains(typeName)) {
							try {
								adapter = (Adapter)Activator.CreateInstance(o, uri);
							} catch (Exception e) {
								// Activator wraps constructor exceptions, for example the
								// duplicate-id exception, so the inner one is logged instead.
								if (e is TargetInvocationException) {
									e = e.InnerException;
								}
								Log.Error("Parse CreateInstance \"" + typeName + "\" - " + e.GetType().Name + ": " + e.Message);
							}
							break;
						}
					}
					if (adapter != null) break;
				}
				if (adapter == null) {
					throw new ArgumentException("Unknown Adapter \"" + AdapterUriString + "\"");
				}
			}
			// Query options are applied on every Parse, so a reused adapter also takes on the
			// properties from the latest string.
			Util.SetProperties(adapter, uri.Query);
			return adapter;
		}
		/// <summary>
		/// Konstruktor für die Nachkommen.
		/// </summary>
		/// <param name="uri">Uri für den Adapter.<br />
		/// Ist diese Uri bereits im Dictionary <see cref="inUse"/> vorhanden, dann wird eine Exception ausgelöst.
		/// </param>
		public Adapter(Uri uri) {
			// The constructor rejects a duplicate key and registers itself, so it is the single
			// place that enforces one instance per channel.
			var porStr = uri.OriginalString.Substring(0, uri.OriginalString.IndexOf(':'));
			var id = AdapterId(uri);
			Log.Debug("Create " + this.GetType().Name + "-Adapter (" + id + ")");
			if (inUse.ContainsKey(id)) {
				throw new Exception("Adapter " + porStr + " already exists");
			}
			this.uri = uri;
			// The int stored in the tuple is always 0 here.
			inUse.Add(id, (this, 0));
		}

		/// <summary>
		/// Destruktor - Ressourcen werden freigegegebn
		/// </summary>
		~Adapter() {
			// Finalizers run on the finalizer thread, while inUse is a plain Dictionary without
			// locking.
			Log.Debug("Destruktor " + this.GetType().Name + "(" + this.Name + ")");
			// Removes the entry under Name, the scheme part, while the constructor registers under
			// AdapterId.
			if (this.Name != this.GetType().Name) {
				inUse.Remove(this.Name);
			}
		}

		/// <summary>
		/// Liefert den Nmae aus der Uri des Adapters.
		/// </summary>
		public string Name {
			get { return Uri.OriginalString.Substring(0, Uri.OriginalString.IndexOf(':')); }
		}

		/// <summary>
		/// Verwirft alle Daten im Eingangspuffer
		/// </summary>
		public virtual void DiscardInBuffer() { }

		/// <summary>
		/// Verwirft alle Daten im Ausgangspuffer
		/// </summary>
		public virtual void DiscardOutBuffer() { }

		/// <summary>
		/// Liest ein Zeichen vom Kommunikationspartner.<br />
		/// </summary>
		/// <param name="encoding">Encoding mit welchem das Zeichen gelesen wird.</param>
		/// <param name="readByte">Delegate zum Lesen eines Byte von der Adapterschnittstelle.<br />
		/// Sollte read()-Kommando des Adapters sein.
		/// </param>
		/// <returns>Ein vom Kommunikationspartner empfangenes und von Encoding interpretiertes Char.</returns>
		/// <exception cref="IO.IOException">Es wurden nicht genug Daten gelesen um ein Zeichen vom Kommunikationspartner zu empfangen.</exception>
		public static char ReadChar(Encoding encoding, Func<int> readByte) {
			char[] tbuff;
			var b = new Byte[1] { (Byte)0 };
			var bb = new Byte[2] { (Byte)0, (Byte)0 };

			try {
				// A read that returns -1 means no data and is reported as an IOException.
				int r = readByte();
				if (r < 0) throw new IOException("No data.");
				b[0] = (byte)r;
			} catch (InvalidCastException) {
				throw new IOException("No data.");
			}
			try {
				tbuff = encoding.GetChars(b);
			} catch (ArgumentException) {
				try {
					int r2 = readByte();
					if (r2 < 0) throw new IOException("No data.");
					bb[1] = (byte)r2;
				} catch (InvalidCastException) {
					throw new IOException("No data.");
				}
				// The first byte goes in front, giving the order first byte, then second byte.
				bb[0] = b[0];
				tbuff = encoding.GetChars(bb);
			}
			return tbuff[0];
		}

		/// <summary>
		/// Liest einen string bis zur "EOD"-Zeichenkette vom Kommunikationspartner.<br />
		/// </summary>
		/// <param name="EOD">String welcher am Ende empfangen wird.</param>
		/// <param name="readChar">Liest jeweils ein Char vom Kommunikationspartner.</param>
		public static string ReadTo(string EOD, Func<char> readChar) {
			var txt = new StringBuilder();
			int EODzaehler = 0;

			while (true) {
				char c = readChar();
				txt.Append(c);
				// On a mismatch the counter restarts, counting the current char if it equals
				// EOD[0]. A text that repeats the first EOD char just before EOD, such as
				// EOD "\r\n" after "\r\r\n", ends correctly; EODs with internal repeats can be
				// missed.
				if (c == EOD[EODzaehler]) {
					EODzaehler++;
					if (EODzaehler != EOD.Length) continue;
					// Removes exactly the EOD chars from the end, leaving the payload.
					return txt.Remove(txt.Length - EODzaehler, EODzaehler).ToString();
				} else {
					EODzaehler = (c == EOD[0]) ? 1 : 0;
				}
			}
		}
	}
}

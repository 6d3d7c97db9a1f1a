using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using ZALDEDEX.IO;
using ZALDEDEX.Quantities;
using log4net;

namespace ZALDEDEX.IO {
	/// <summary>
	/// Basisklasse für alle Devices.<br />
	/// </summary>
	public abstract class Device {
		/// <summary>
		/// Logger für alle Devices.
		/// </summary>
		protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Prüft ob der übergebene Type von <see cref="Device"/> abstammt.
		/// Ist dies der Fall, dann wird der Basisdevicetyp, für welchen <see cref="IsDeviceType"/>-Attribut
		/// gefunden wird, zurück geliefert. Ist dieser nicht gefunden, dann stammt t von <see cref="Device"/>, aber
		/// entspricht nicht unserer geforderten Vererbung <see cref="Device{DATATYPE, TP, TRANSPORT, COMMUNICATION}"/>.
		/// </summary>
		public static Type IsDeviceType(Type t) {
			if (!t.IsAbstract) {
				while (t.IsPublic && t.BaseType != null) {
					t = t.BaseType;
					if (t.IsGenericType) {
						var tg = t.GetGenericTypeDefinition();
						// Device<,,,,,,> and Device<,,,,,,,> appear twice; the repetition has no
						// effect on the result.
						if (tg == typeof(Device<,>) ||
							tg == typeof(Device<,,>) ||
							tg == typeof(Device<,,,>) ||
							tg == typeof(Device<,,,,>) ||
							tg == typeof(Device<,,,,,>) ||
							tg == typeof(Device<,,,,,,>) ||
							tg == typeof(Device<,,,,,,>) ||
							tg == typeof(Device<,,,,,,,>) ||
							tg == typeof(Device<,,,,,,,>) ||
							tg == typeof(Device<,,,,,,,,>) ||
							tg == typeof(Device<,,,,,,,,,>)
						) {
							return t;
						}
					}
				}
			} 
			return null;
		}
		/// <summary>
		/// Liefert die möglichen Devices.
		/// </summary>
		public static Type[] Types {
			get {
				// Only concrete, public types whose base chain reaches a generic Device are
				// listed.
				var types = new List<Type>(Util.GetTypes(t => Device.IsDeviceType(t) != null));
				types.Sort((t1, t2) => t1.Name.CompareTo(t2.Name));
				return types.ToArray();
			}
		}
		/// <summary>
		/// Liefert die Namen der möglichen Devices.
		/// </summary>
		public static string[] TypeNames {
			get {
				var typeT = Device.Types;
				var names = new string[typeT.Length];
				for (int i = 0; i < typeT.Length; i++) {
					names[i] = typeT[i].Name;
				}
				return names;
			}
		}

		/// <summary>
		/// Liefert die möglichen Adaptertypen für ein bestimmtes Devices.
		/// </summary>
		public static Type[] GetSupportedAdaptertypes(Type device) {
			var dt = Device.IsDeviceType(device);
			if (dt == null) throw new ArgumentException("Type is not a device");
			var retVal = new List<Type>();
			// Each generic argument of the found base that carries IsAdapterTypeInterface adds its
			// AdapterType; the DATATYPE argument normally contributes nothing.
			foreach (var t in dt.GetGenericArguments()) {
				var attr = t.GetCustomAttributes(typeof(IsAdapterTypeInterface), false).FirstOrDefault() as IsAdapterTypeInterface;
				if (attr != null) {
					retVal.Add(attr.AdapterType);
				}
			}
			return retVal.ToArray();
		}

		/// <summary>
		/// Liefert die möglichen Adaptertypen für ein bestimmtes Devices.
		/// funktioniert mittels <see cref="GetSupportedAdaptertypes(Type)"/>.
		/// </summary>
		public static string[] GetSupportedAdaptertypeNames(Type deviceType) {
			var retVal = new List<string>();
			foreach (var t in Device.GetSupportedAdaptertypes(deviceType)) {
				retVal.Add(t.Name);
			}
			retVal.Sort();
			return retVal.ToArray();
		}

		/// <summary>
		/// Parst ein unmanaged Device mittels Name und DefaultProperties.
		/// </summary>
		/// <param name="nameAndOpts">Name des Devices, gefolgt von default-Properties</param>
		/// <returns>Liefert ein instanziertes <see cref="IDevice"/>-Objekt mit den default-Properties</returns>
		/// <exception cref="ArgumentException">Malformed nameAndOpts oder aber Device nicht gefunden.</exception>
		public static IDevice Parse(string nameAndOpts) {
			string prop = string.Empty;
			// Everything from the first '?' onward, including the '?', becomes DefaultProperties.
			int n = nameAndOpts.IndexOf('?');
			if (n >= 0) {
				prop = nameAndOpts.Substring(n);
				nameAndOpts = nameAndOpts.Substring(0, n);
			}
			Log.Debug("Create device [" + nameAndOpts + "] prop=[" + prop + "]");
			foreach (var t in Device.Types) {
				if (t.Name == nameAndOpts) {
					// A type that cannot be created is skipped silently so a later type with the
					// same name may still succeed.
					try {
						Device device = (Device)Activator.CreateInstance(t);
						device.DefaultProperties = prop;
						return (IDevice)device;
					} catch {
						continue;
					}
				}
			}
			throw new ArgumentException("Invalid Devicename " + nameAndOpts + prop);
		}

		
		/// <summary>
		/// Überprüft ob der angegeben Datentyp von einem Sensordevice und nicht von einem Source- oder AbstractDevice abstammt.
		/// </summary>
		public static bool IsSensor(Type device) {
			// A null from IsDeviceType is passed on as null, so the result depends on how
			// Response.IsQuantity handles null.
			return Response.IsQuantity(IsDeviceType(device)?.GetGenericArguments()[0]);
		}

		/// <summary>
		/// DefaultProperties für ein Gerät mit Namen, Unterkonfiguration und Properties.<br />
		/// Sind leer wenn nur ein Device erzeugt wurde. Siehe <see cref="Parse(string)"/>
		/// </summary>
		public string DefaultProperties { 
			get; 
			private set; 
		}
	}

	/// <summary>
	/// Root generic device. DATATYPE is the reading type and ADAPTERTYPE the adapter interface this
	/// level supports. Each subclass level adds one more adapter interface to VDict.
	/// </summary>
	public abstract class Device<DATATYPE, ADAPTERTYPE> : Device, IDevice<ADAPTERTYPE>
			where DATATYPE : Response, new()
			where ADAPTERTYPE : IAdapter {
		/// <summary>
		/// Per-adapter-interface callbacks stored in VDict, so the Link setter and GetData can
		/// reach the overload that matches the connected adapter.
		/// </summary>
		protected struct VMethods {
			public Action<IAdapter, Response> GetData;
			public Action<IAdapter, Link> BeforeConnect;
			public Action<IAdapter> AfterConnect;
			public Action<Link> BeforeDisconnect;
			public Action AfterDisconnect;

			public VMethods(
				Action<IAdapter, Response> getData, 
				Action<IAdapter, Link> b, Action<IAdapter> a, Action<Link> d, Action c
			) {
				GetData = getData;
				BeforeConnect = b;
				AfterConnect = a;
				BeforeDisconnect = d;
				AfterDisconnect = c;
			}
		}

		/// <summary>
		/// Set by the Link setter from the first interface on the adapter that carries
		/// IsAdapterTypeInterface; it is the key into VDict.
		/// </summary>
		protected Type adapterIfc;
		protected Dictionary<Type, VMethods> VDict = new Dictionary<Type, VMethods>();

		protected abstract void GetData(ADAPTERTYPE adapter, DATATYPE data);

		/// <summary>
		/// Liefert Delay zwischen 2 aufeinanderfolgenden Reads in ms vom Messinstrument.<br/>
		/// Gemessen Zeit zwischen 2 Delay=0 reads = 5ms
		/// </summary>
		/// <value>
		/// Zeit in ms welche zwischen 2 einzelnen Read-Kommandos (read-to-read) gewartet wird.
		/// </value>
		public int GetDataDelay { get; protected set; }
		/// <summary>
		/// Liefert Anzahl Wiederholungen wenn ein Timeout beim Lesen auftritt.<br />
		/// Wird von <see cref="GetValidReading"/> verwendet.
		/// </summary>
		public int GetDataTimeouts { get; protected set; } = 0;
		/// <summary>
		/// Liefert Anzahl Wiederholungen beim Lesen bis zu einem gültigen Wert.<br />
		/// Wird von <see cref="GetValidReading"/> verwendet.
		/// </summary>
		public virtual int GetDataRetries { get; protected set; } = 0;

		/// <summary>
		/// Wird im <see cref="GetData()"/> am Ende aufgerufen.<br />
		/// Im Constructor auf eine Event registrieren um über Messungen informiert zu werden.
		/// </summary>
		public event EventHandler GetDataDone;

		/// <summary>
		/// Lastkommunikation zum Gerät.<br />
		/// Setzen verbindet das Gerät, Lesen liefert bereits gesetzte Connection.<br />
		/// Neue Connection kann nur gesetzt werden wenn vorher <see cref="Connect()"/> durchgeführt wurde.
		/// </summary>
		/// <remarks>
		/// Ist die Connection <see langword="null"/> überschieben damit ein aktuell verbundenes Gerät getrennt wird.
		/// </remarks>
		/// <exception cref="IO.IOException"><see cref="Open"/> wirft IOException falls ein Kommunikationsproblem auftritt.</exception>
		/// <exception cref="IO.TimeoutException"><see cref="Open"/> wirft TimeoutException falls innerhalb des Wait-Time keine Antwort erfolgt.</exception>
		public Link Link {
			get { return this.m_link; }
			// Assigning a non-null Link connects, assigning null disconnects. The state moves
			// through Connecting and Connected, or Disconnecting and Disconnected.
			set {
				if (value != null) {
					if (this.m_link != null) {
						Log.Warn("Try to connect an already connected device !");
					}
					this.m_link = value;
					ConnectionState = ConnectionState.Connecting;

					// ermittle IAdapterTypeInterface welches der gewünschte Adapter ist
					// am Device definiert ist
					foreach (var c in m_link.Adapter.GetType().GetInterfaces()) {
						if (c.GetCustomAttributes(typeof(IsAdapterTypeInterface), false).FirstOrDefault() != null) {
							this.adapterIfc = c;
							break;
						}
					}

					// Unterdevice-Routinen aufrufen
					try {
						VDict[adapterIfc].BeforeConnect(m_link.Adapter, m_link);
						// Property errors are only logged, so a bad DefaultProperties string does
						// not stop the connect.
						try {
							Util.SetProperties(this, this.DefaultProperties);
						} catch (Exception e) {
							Log.Error("Can't set properties - " + e.Message);
						}
						VDict[adapterIfc].AfterConnect(m_link.Adapter);

					} catch (Exception e) {
						Log.Error(string.Format("{0}: \"{1}\" during setting Connection of {2}", e.GetType().Name, e.Message, this.GetType()));
						this.m_link = null;
						ConnectionState = ConnectionState.Disconnected;
						throw;
					}
					ConnectionState = ConnectionState.Connected;

				} else {
					if (this.m_link == null) {
						Log.Warn("Try to Disconnect an unconnected device !");
					} else {
						ConnectionState = ConnectionState.Disconnecting;
						// The result of this expression is discarded, so it has no effect.
						this.Link.Adapter.GetType().GetInterfaces().Contains(typeof(IAdapterDirect<>));
						this.m_link = null;
						ConnectionState = ConnectionState.Disconnected;
					}
				}
			}
		}
		/// <summary>
		/// Liefert den aktuellen Status einer Geräteverbindung.<br />
		/// Siehe auch Link-Property
		/// </summary>
		public ConnectionState ConnectionState {
			get { return this.connectionState; }
			private set {
				// Setting the same state again raises no event.
				if (value == this.connectionState) {
					return;
				}
				this.connectionState = value;
				ConnectionStateChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Event welches von <see cref="Link"/> und <see cref="Connect()"/> ausgelöst wird falls 
		/// sich der Status der Geräteverbindung ändert.<br />
		/// <see cref="ConnectionState"/>
		/// </summary>
		public event EventHandler ConnectionStateChanged;

		/// <summary>
		/// Der aktuelle BoardAdapter und andere relevante Daten für das Device.
		/// </summary>
		/// <remarks>
		/// Ist die Connection unterschiedlich zur aktuellen dann wird die alte beim Open automatisch geschlossen 
		/// und die neue geöffnet. Wird nur die Connection gelesen und sie ist leer (""), dann wird der Exceptionstring geliefert. Hierzu ist nur ein try
		/// außen herum notwending.
		/// </remarks>
		/// <exception cref="IO.IOException"><see cref="Open"/> wirft IOException falls ein Kommunikationsproblem auftritt.</exception>
		/// <exception cref="IO.TimeoutException"><see cref="Open"/> wirft TimeoutException falls innerhalb des Wait-Time keine Antwort erfolgt.</exception>
		public string Connection { 
			get {
				return connectionString;
			}
			set {
				// The connection string can be changed only while the device has no Link; null can
				// always be assigned.
				if (this.Link != null && value != null) {
					throw new InvalidOperationException("ConectionString can't be set until device is disconnected");
				}
				connectionString = value;
			}
		}


		/// <summary>
		/// Verbindet mit dem Gerät am Adapter.
		/// </summary>
		/// <param name="connection">
		/// Die Verbindung zum Gerät definiert durch die vorhanden Adapter die im Feld <see cref="IDevice.AdapterTypes"/> zu
		/// finden sind.
		/// </param>
		/// <exception cref="IO.IOException"><see cref="Open(string)"/> wirft IOException falls ein Kommunikationsproblem auftritt.</exception>
		/// <exception cref="IO.TimeoutException"><see cref="Open(string)"/> wirft TimeoutException falls innerhalb des Wait-Time keine Antwort erfolgt.</exception>
		public void Connect(string connection) {
			Connection = connection;
			try {
				this.Connect();
			} catch (Exception) {
				// After a failed connect the string is cleared, so a later Connect() without an
				// argument reads an empty connection.
				Connection = string.Empty;
				throw;
			}
		}
		/// <summary>
		/// (Re)Verbindet mit dem Gerät am aktuell eingestellten Adpter.
		/// </summary>
		/// <exception cref="IO.IOException"><see cref="Open"/> wirft IOException falls ein Kommunikationsproblem auftritt.</exception>
		/// <exception cref="IO.TimeoutException"><see cref="Open"/> wirft TimeoutException falls innerhalb des Wait-Time keine Antwort erfolgt.</exception>
		public void Connect() {
			Log.Debug(this.GetType().Name + ".Connect(" + Connection.ToLiteral() + ")");
			// zerlege Verbindung in einzelne Adapter
			var adapters = Connection.Split('|');
			var adapterUriString = Adapter.FixConnectUri(adapters[adapters.Length - 1]);
			// parse den Adapter und öffne ihn
			var adapter = Adapter.Parse(adapterUriString);
			// A shared adapter that another device already opened is not opened again.
			if (!adapter.IsOpen) {
				adapter.Open();
			}
			// connecte am Device
			var uri = new Uri(adapterUriString);
			try {
				adapter.ConnectDevice(this, uri.AbsolutePath.Substring(1));
			} catch (Exception) {
				throw;
			}
		}

		/// <summary>
		/// Trennt die Verbindung zum Gerät.<br />
		/// Ein nachfolgendes <see cref="GetData"/> erwartet das ein neues <see cref="Open(string)"/> ausgeführt wird.
		/// </summary>
		public void Disconnect() {
			Log.Debug(this.GetType().Name + ".Disconnect()");
			if (this.Link == null) {
				Log.Warn("Connection is null");
			} else {
				// The hooks run here, while the Link setter itself does not call them, so
				// assigning Link = null directly skips them.
				OnBeforeDisconnect(this.Link);
				this.Link = null;			// trenne Verbindung
				OnAfterDisconnect();
			}
		}

		/// <summary>
		/// Aktuell verwendetes Protokoll oberhalb der Link.
		/// </summary>
		protected IProtocol Protocol {
			get;
			set;
		}

		/// <summary>
		/// Einige erweiterte Informationen die <see cref="GetData"/> in diese Devices schreibt.<br />
		/// Achtung - die Informationen werden erst ausgelesen siehe <see cref="GetData"/>.
		/// </summary>
		public string Manufacturer {
			get;
			protected set;
		}
		/// <summary>
		/// Einige erweiterte Informationen die <see cref="GetData"/> in diese Devices schreibt.<br />
		/// Achtung - die Informationen werden erst ausgelesen siehe <see cref="GetData"/>.
		/// </summary>
		public string Model {
			get;
			protected set;
		}
		/// <summary>
		/// Einige erweiterte Informationen die <see cref="GetData"/> in diese Devices schreibt.<br />
		/// Achtung - die Informationen werden erst ausgelesen siehe <see cref="GetData"/>.
		/// </summary>
		public string Version {
			get;
			protected set;
		}
		/// <summary>
		/// Einige erweiterte Informationen die <see cref="GetData"/> in diese Devices schreibt.<br />
		/// Achtung - die Informationen werden erst ausgelesen siehe <see cref="GetData"/>.
		/// </summary>
		public string SerialNumber {
			get;
			protected set;
		}

		/// <summary>
		/// Ist eine Protokollierung des letzten empfangenen Datentyps welcher von
		/// der abgeleiteten Klasse verwaltet wird.
		/// </summary>
		public Response LastDataGeneric {
			get;
			protected set;
		}
		
		/// <summary>
		/// Liefert in ms wie lange die Event-Methode frühestens noch einmal aufgerufen wird.<br />
		/// Hiermit kann die Prozesslast in Zusammenhang mit GetDataDone vermindert werden.
		/// </summary>
		public int GetDataDoneEventMinDelay { get; set; }
		protected void OnGetDataDone() {
			// Throttles the event. With a minimum delay of 100, a second call 40 ms after the last
			// fired event raises nothing. The first call always fires because the start time is
			// DateTime.MinValue.
			if ((DateTime.Now - this.lastDataChangedEventFired).TotalMilliseconds >= this.GetDataDoneEventMinDelay) {
				this.lastDataChangedEventFired = DateTime.Now;
				GetDataDone?.Invoke(this, null);
			}
		}

		/// <summary>
		/// Sendet an den aktuellen Kommunikationspartner die mitgegebenen Bytes mit dem Gerätespezifischen Endezeichen (z.B. CR/LF).
		/// </summary>
        /// <param name="buffer">Binäre Daten die ohne zusätzlich hinzugefügten EOD gesendet werden.</param>
		protected void Send(byte[] buffer) {
			if (this.Link == null) {
				var str = "Cannot send data to a disconnected " + this.GetType().Name;
				Log.Error(str);
				throw new IOException(str);
			}
			if (Log.IsDebugEnabled) {
				Log.Debug(this.GetType().Name + ".Send(" + Encoding.GetString(buffer).ToLiteral() + ")");
			}
			this.Link.Send(buffer);
		}
		/// <summary>
		/// Empfängt vom aktuellen Kommunikationspartner die mitgegebenen Bytes.
		/// </summary>
        /// <param name="buffer">Danach sind im Buffer die gelesenen Daten vorhanden.</param>
		/// <returns>Anzahl der gelesenen Daten</returns>
		/// <exception cref="IOException">Falls ein Fehler beim Lesen auftritt.</exception>
		protected int Receive(byte[] buffer) {
			// Unlike Send, a missing Link is not an error here and yields 0 bytes read.
			if (this.Link == null) {
				Log.Warn("Connection is null");
				return 0;
			} else {
				return this.Link.Receive(buffer, buffer.Length);
			}
		}

		/// <summary>
		/// Sendet binäre Daten an den aktuellen Kommunikationspartner ohne zusätzlich hinzugefügtem EOD.<br />
		/// Falls Protokoll vorhanden wird anstelle von <see cref="Send"/> <see cref="IProtocol.Send"/> verwendet.
		/// </summary>
		/// <param name="buffer">Binäre Daten die ohne zusätzlich hinzugefügten EOD gesendet werden.</param>
		public void Write(byte[] buffer) {
			if (Protocol == null) {
				Send(buffer);
			} else {
				Protocol.Send(this.Link, buffer);
			}
		}
		/// <summary>
		/// Sendet ein zusätzliches Byte an den aktuellen Kommunikationspartner ohne zusätzlich hinzugefügten EOD.
		/// </summary>
		/// <param name="byte">Byte des Strings welcher bis zu 4 Byte breit sein kann.</param>
		/// <seealso cref="Write(byte[])"/>
		public void Write(byte @byte) {
			Write(new byte[] { @byte });
		}
		/// <summary>
		/// Sendet einen zusätzlichen String mit binären Daten an den aktuellen Kommunikationspartner ohne zusätzlich hinzugefügten EOD.
		/// </summary>
		/// <param name="string">String welcher bis zu 4 Byte breit sein kann, aber von <see cref="Encoding"/> gewandelt werden muss. Beinhaltet keinen EOD.</param>
		/// <seealso cref="Write(byte[])"/>
		public void Write(string @string) {
			Write(Encoding.GetBytes(@string));
		}

		/// <summary>
		/// Liest vom aktuellen Kommunikationspartner. Hierbei wird der erwartete EOD-String am Ende gelesen.<br />
		/// Falls Protokoll vorhanden wird anstelle von <see cref="Receive"/> <see cref="IProtocol.Receive"/> verwendet.
		/// </summary>
		/// <param name="buffer">Bytebuffer in welchen das gelesene geschrieben wird.</param>
		/// <returns>Anzahl der gelesenen Bytes</returns>
		/// <exception cref="IOException">Falls ein Fehler beim Lesen auftritt.</exception>
		public int Read(byte[] buffer) {
			if (Protocol != null) {
				return Protocol.Receive(this.Link, buffer);
			} else {
				return Receive(buffer);
			}
		}
		/// <summary>
		/// Liest bis zum ersten EOD-String vom aktuellen Kommunikationspartner und liefert als string zurück.
		/// </summary>
		/// <param name="maxLength">Maximale Anzahl der zu lesenden Bytes.</param>
		/// <returns>Die gelesenen Zeichen.</returns>
		/// <exception cref="IOException">Falls ein Fehler beim Lesen auftritt.</exception>
		public string Read(int maxLength = 2048) {
			// Buffer size limits one read; a reply longer than maxLength is split across calls.
			byte[] data = new byte[maxLength];
			int length = Read(data);
			return Encoding.GetString(data, 0, length);
		}
		/// <summary>
		/// Empfängt mittels der Encoding bis zum mitgegebenen String vom aktuellen Kommunikationspartner gelesen werden muss.
		/// </summary>
		/// <param name="EOD">End of Data der die Kommunikation beendet.</param>
		/// <returns>Die erhaltenen von Encoding interpretierten Chars bis zu EOD. Ohne EOD.</returns>
		/// <exception cref="IOException">Falls ein Fehler beim Lesen auftritt.</exception>
		public string ReadTo(string EOD) {
			if (this.Link == null) {
				throw new IOException("Can't ReadTo from not connected " + this.GetType().Name);
			}
			// Uses the device Encoding, so EOD matching is done on decoded chars.
			return this.Link.ReceiveTo(this.Encoding, EOD);
		}
		/// <summary>
		/// Prüft ob zu empfangene Daten vorliegen.
		/// </summary>
		public virtual bool DataAvailable {
			get {
				return (this.Link != null && this.Link.Adapter.DataAvailable);
			}
		}
		/// <summary>
		/// Liest vom aktuellen Kommunikationspartner bis zum EOD.
		/// </summary>
		protected string ReadLine() {
			return this.ReadTo(this.EOL);
		}

		/// <summary>
		/// Sendet ein Kommando an den aktuellen Kommunikationspartner inklusive dem zusätzlichen Parameter für ISO-9069.
		/// </summary>
		/// <typeparam name="T">Typ des an das Messinstrument zu sendenden Parameters.</typeparam>
		/// <param name="commandstring">ASCII-Text des Kommandos.</param>
		/// <param name="value">Parameter welcher zusätzlich zum EOD an die Messinstrument gesendet wird.</param>
		/// <param name="separator">String der zwischen Kommando und Parameter gesetzt wird. (Leer im Falle von ZALDEDEX)</param>
		public virtual void WriteCommandLine<T>(string commandstring, T value, string separator = " ") {
			// The argument is formatted by GetStringValue, and GetStatus runs after every write.
			string command = commandstring + separator + GetStringValue<T>(value);
			WriteCommand(command);
			GetStatus();
		}

		/// <summary>
		/// Sendet an den aktuellen Kommunikationspartner und liefert != leer.
		/// </summary>
		/// <param name="command">Kommando welches an das Messinstrument gesendet wird. Allerdings unvollsändig da kein '?' oder kein EOD angefügt ist.</param>
		/// <returns>Die erhaltenen von Encoding interpretierten Chars. Ohne EOD.</returns>
		/// <exception cref="IOException">Falls ein Fehler beim Lesen auftritt.</exception>
		public virtual string Query(string command) {
			// entferne falsche Query-Zeichen
			command = command.TrimEnd("?");

			// prüfe das ein Kommando vorhanden ist
			if (string.IsNullOrEmpty(command)) {
				Log.Warn("command is empty");
				return "";
			}

			// sende Kommando, lese empfangenes Fragment
			WriteCommand(command + "?");
			var res = ReadLine();
			Log.Debug("Queryanswer=" + res);
			GetStatus();
			return res;
		}

		/// <summary>
		/// Query vom aktuellen Kommunikationspartner und konvertiert.
		/// </summary>
		/// <param name="command">Kommando welches an das Messinstrument gesendet wird. Allerdings unvollsändig da kein '?' oder kein EOD angefügt ist.</param>
		/// <typeparam name="T">Ziel-Typ für die Konvertierung.</typeparam>
		/// <returns>Auf T konvertierte Antwort. Wird von Microsofts Util.ChangeType gemacht. Bei Booleanwerten können Integerwerte, 0 und 1, konvertiert werden.</returns>
		public T Query<T>(string command) {
			var r = this.Query(command);
			T value;
			// An empty reply, including an empty command, gives default(T) rather than an
			// exception.
			if (string.IsNullOrEmpty(r)) {
				return default(T);
			} else {
				if (Type.GetTypeCode(typeof(T)) == TypeCode.Boolean) {
					// Only the exact reply "1" means true; "true" or "01" give false.
					if (r == "1") {
						value = (T)Convert.ChangeType(true, typeof(T));
					} else {
						value = (T)Convert.ChangeType(false, typeof(T));
					}
				} else {
					value = (T)Util.ChangeType(r, typeof(T));
				}
				return value;
			}
		}
		/// <summary>
		/// Wurde bisher nicht gebraucht.
		/// </summary>
		public virtual int NumberToStringDecimalCount {
			get { return 3; }
		}

		/// <summary>
		/// Sendet ein Kommando an den aktuellen Kommunikationspartner inklusive dem zusätzlichen Parameter für ISO-9069.
		/// Der Parameter wird, falls nötig, in Abhängigkeit von <see cref="NumberToStringDecimalCount"/> in einen String umgewandelt.
		/// </summary>
		/// <typeparam name="T">Typ des an das Messinstrument zu sendenden Parameters.</typeparam>
		/// <param name="value">Parameter welcher zusätzlich zum EOD an die Messinstrument gesendet wird.</param>
		/// <returns>Den Parameter <paramref name="value"/> in dem String der gesendet wird.</returns>
		protected virtual string GetStringValue<T>(T value) {
			// A null value adds nothing after the separator.
			if (value == null) {
				return "";
			}
			var typeCode = Type.GetTypeCode(typeof(T));
			// Enums would otherwise report their underlying integer TypeCode and be sent as
			// numbers; this forces the member name through ToString.
			if (typeof(T).IsEnum) {
				typeCode = TypeCode.Object;
			}
			switch (typeCode) {
			case TypeCode.Object:
				return value.ToString();
			case TypeCode.Double:
				var d = (double)Convert.ChangeType(value, typeof(double), CultureInfo.InvariantCulture);
				// Fixed-point with invariant culture. Example: 1.23456 with 3 decimals gives
				// "1.235"; the decimal separator is always '.'.
				var s = d.ToString(string.Format("f{0}", NumberToStringDecimalCount), CultureInfo.InvariantCulture);
				Log.Debug(string.Format("Rounding {0} to {1} decimals = {2}", d, NumberToStringDecimalCount, s));
				return s;
			case TypeCode.Boolean:
				return ((bool)Convert.ChangeType(value, typeof(bool))) ? "1" : "0";
			case TypeCode.String:
				// Strings are sent in single quotes, for example abc becomes 'abc'. Inner quotes
				// are not escaped.
				return string.Format("'{0}'", value);
			default:
				return value.ToString();
			}
		}
		/// <summary>
		/// Überschreiben falls eine Statusabfrage implementiert wird und das Messinstrument dies unterstützt.
		/// </summary>
		public virtual bool GetStatus() {
			return true;
		}
		/// <summary>
		/// Kann gesetzt werden um nach einem Lost of sync die Tx/Rx-Buffer zu verwerfen.
		/// </summary>
		public bool DiscardBuffersBeforeCommand { get; set; } = false;
		/// <summary>
		/// Sendet einen String an den aktuellen Kommunikationspartner und hängt das im <see cref="EOL"/>-Parameter gespeicherte EOD-Zeichen an.
		/// </summary>
		/// <param name="command">String welcher bis zu 4 Byte breit sein kann, aber von <see cref="Encoding"/> gewandelt werden muss. Beinhaltet keinen EOD.</param>
		/// <seealso cref="Write(byte[])"/>
		public void WriteCommand(string command) {
			// The string hook runs first, and the byte overload below then runs its own byte hook
			// on the encoded result.
			OnBeforeWriteCommand(ref command);
			WriteCommand(Encoding.GetBytes(command + EOL));
		}
		/// <summary>
		/// Sendet einen Byte-Array an den aktuellen Kommunikationspartner.
		/// </summary>
		/// <param name="command">Binäre Daten welcher zusätzlich zum EOD an die Messinstrument gesendet wird.</param>
		/// <seealso cref="Write(byte[])"/>
		public void WriteCommand(byte[] command) {
			// Both buffers are dropped before sending so a stale reply is not read as the answer
			// to this command; this needs a Link.
			if (DiscardBuffersBeforeCommand) {
				Link.Adapter.DiscardOutBuffer();
				Link.Adapter.DiscardInBuffer();
			}
			OnBeforeWriteCommand(ref command);
			Write(command);
			OnAfterWriteCommand(command);
		}
		/// <summary>
		/// Falls nach <see cref="Link"/> vom aktuellen Gerät ein <see cref="Write(byte[])"/> kommt,
		/// wurde bisher nicht evaluiert
		/// </summary>
		/// <param name="command"></param>
		protected virtual void OnBeforeWriteCommand(ref byte[] command) { }
		/// <summary>
		/// Falls nach <see cref="Link"/> vom aktuellen Gerät ein <see cref="WriteCommand(string)"/> kommt,
		/// wurde bisher nicht evaluiert
		/// </summary>
		/// <param name="command"></param>
		protected virtual void OnBeforeWriteCommand(ref string command) { }
		/// <summary>
		/// Falls nach <see cref="Link"/> vom aktuellen Gerät ein <see cref="WriteCommand(string)"/> kommt,
		/// wurde bisher nicht evaluiert
		/// </summary>
		/// <param name="command"></param>
		protected virtual void OnAfterWriteCommand(byte[] command) { }

		/// <summary>
		/// EOL-String welcher beim <see cref="WriteCommand(string)"/> verwendet wird.
		/// </summary>
		public string EOL { get; set; } = string.Empty;
		/// <summary>
		/// Encoding welche beim <see cref="WriteCommand(string)"/> verwendet wird.
		/// </summary>
		internal Encoding Encoding { get; set; } = Encoding.ASCII;

		DateTime lastDataChangedEventFired = DateTime.MinValue;

		/// <summary>
		/// Registers the callbacks for ADAPTERTYPE. Derived constructors run afterwards and add
		/// their own interface; if two levels use the same interface, Dictionary.Add throws.
		/// </summary>
		public Device() {
			VDict.Add(typeof(ADAPTERTYPE), new VMethods(
				(a, r) => this.GetData((ADAPTERTYPE)a, (DATATYPE)r), 
				(a, c) => this.OnBeforeConnect((ADAPTERTYPE)a, c), 
				(a) => this.OnAfterConnect((ADAPTERTYPE)a), 
				(c) => this.OnBeforeDisconnect(c), 
				() => this.OnAfterDisconnect()
			));
		}

		/// <summary>
		/// Holt genau einmal die gewünschten Daten vom Messgerät und setzt die Properties.
		/// </summary>
		DATATYPE GetData(DATATYPE data) {
			if (LastDataGeneric != null && GetDataDelay != 0) {
				// Waits only for the rest of the delay since the last reading; the elapsed time is
				// capped so a long pause (or a reading without a time) gives no wait.
				int sleep = GetDataDelay - (int)Math.Min((DateTime.Now - LastDataGeneric.TimeLast).TotalMilliseconds, GetDataDelay);
				if (sleep > 0) System.Threading.Thread.Sleep(sleep);
			}
			// Passing null allocates a fresh reading; GetValidReading passes the previous one back
			// so the same object is refilled.
			if (data == null) {
				data = new DATATYPE();
			}
			// Throws KeyNotFoundException when no Link has set adapterIfc, because null is not a
			// valid key, and NullReferenceException when the Link is null.
			VDict[adapterIfc].GetData(this.Link.Adapter, data);
			LastDataGeneric = data;
			OnGetDataDone();
			return data;
		}
		/// <summary>
		/// Wie <see cref="GetData(DATATYPE)"/> nur mit new-ter Response. Gibt somit Kovarianz des Returntyps.
		/// </summary>
		public DATATYPE GetData() {
			return GetData(null);
		}
		/// <summary>
		/// Wie <see cref="GetData(DATATYPE)"/> nur mit new-ter Response. Gibt somit Kovarianz des Returntyps.
		/// </summary>
		public Response GetDataGeneric() {
			return GetData(null);
		}

		/// <summary>
		/// Holt solange ggf. neue Daten vom Messgerät und setzt die Properties, wie das Messgerät senden sollte bis valid.<br />
		/// <list type="bullet">
		/// <listheader><description>Valid ist falsch wenn</description></listheader>
		/// <item><description>Statusflags so sind, dass nicht korrekte Daten zu erwarten sind.</description></item>
		/// <item><description>falls keine Statusabfragen vorhanden sind ist das Datum nicht eindeutig von neuen Datum unterscheidbar.</description></item>
		/// <item><description>Einige Daten gesendet werde, deren Rauschen zu gering ist. Hardwarefehler und ähnliches.</description></item>
		/// </list>
		/// </summary>
		public Response GetValidReading() {
			DATATYPE data = null;
			int invalidCnt = 0;
			int timeoutCnt = 0;
			// Both limits are inclusive. Example: with 0 timeouts and 2 retries, up to 3 invalid
			// readings or 1 timeout are tolerated before giving up. Only TimeoutException is
			// retried; other exceptions propagate.
			while (timeoutCnt <= GetDataTimeouts && invalidCnt <= GetDataRetries) {
				try {
					data = GetData(data);
				} catch (System.TimeoutException) {
					// A timeout skips the validity check, and data keeps the last object returned.
					timeoutCnt++; continue;
				}
				if (data.IsValid) {
					return data;
				}
				invalidCnt++;
			}
			throw new IOException("Could not get valid data.");
		}

		/// <summary>
		/// Falls <see cref="Connect()"/> und <see cref="Link"/> geschehen ist, wird Aussenwelt hier mitgeteilt.
		/// </summary>
		/// <param name="adapter">Aktueller Adapter</param>
		/// <param name="connection">Aktuelle Link.</param>
		protected virtual void OnBeforeConnect(ADAPTERTYPE adapter, Link connection) { }
		/// <summary>
		/// Falls alle generischen Komponenten am Device mit <see cref="Link"/> verknüpft worden sind.
		/// </summary>
		/// <param name="adapter">Aktueller Adapter</param>
		protected virtual void OnAfterConnect(ADAPTERTYPE adapter) { }
		/// <summary>
		/// Wird aufgerufen falls devicespezifische Sachen benötigt werden wenn getrennt wird.
		/// </summary>
		/// <param name="connection"></param>
		protected virtual void OnBeforeDisconnect(Link connection) { }
		/// <summary>
		/// Wird aufgerufen falls devicespezifische Sachen benötigt werden wenn getrennt wurde.
		/// </summary>
		protected virtual void OnAfterDisconnect() { }

		/// <summary>
		/// Wird vom Host nach <see cref="Connect()"/> aufgerufen.<br />
		/// <see cref="ConnectionState"/>
		/// </summary>
		public virtual void Initialize() { }

		ConnectionState connectionState = ConnectionState.Disconnected;

		Link m_link = null;
		string connectionString;
	}

	/// <summary>
	/// Adds a second supported adapter interface on top of the parent's; GetData for ADAPTERTYPE is
	/// picked by the interface of the connected adapter.
	/// </summary>
	public abstract class Device<DATATYPE, TP1, ADAPTERTYPE> : Device<DATATYPE, TP1>, IDevice<ADAPTERTYPE>
			where DATATYPE : Response, new()
			where TP1 : IAdapter
			where ADAPTERTYPE : IAdapter {
		protected abstract void GetData(ADAPTERTYPE adapter, DATATYPE data);

		/// <summary>
		/// Runs after the base constructor, so VDict already holds the earlier interfaces; a
		/// duplicate interface makes Add throw.
		/// </summary>
		public Device() {
			this.VDict.Add(typeof(ADAPTERTYPE), new VMethods(
				(a, r) => this.GetData((ADAPTERTYPE)a, (DATATYPE)r),
				(a, c) => this.OnBeforeConnect((ADAPTERTYPE)a, c),
				(a) => this.OnAfterConnect((ADAPTERTYPE)a),
				(c) => this.OnBeforeDisconnect(c),
				() => this.OnAfterDisconnect()
			));
		}
		/// <summary>
		/// Falls <see cref="Device{DATATYPE, ADAPTERTYPE}.Connect()"/> und <see cref="Device{DATATYPE, ADAPTERTYPE}.Link"/> geschehen ist, wird Aussenwelt hier mitgeteilt.
		/// </summary>
		/// <param name="adapter">Aktueller Adapter</param>
		/// <param name="connection">Aktuelle Link.</param>
		protected virtual void OnBeforeConnect(ADAPTERTYPE adapter, Link connection) { }
		/// <summary>
		/// Falls alle generischen Komponenten am Device mit <see cref="Device{DATATYPE, ADAPTERTYPE}.Link"/> verknüpft worden sind.
		/// </summary>
		/// <param name="adapter">Aktueller Adapter</param>
		protected virtual void OnAfterConnect(ADAPTERTYPE adapter) { }
	}

	/// <summary>
	/// Same pattern with a third adapter interface.
	/// </summary>
	public abstract class Device<DATATYPE, TP1, TP2, ADAPTERTYPE> : Device<DATATYPE, TP1, TP2>, IDevice<ADAPTERTYPE>
			where DATATYPE : Response, new()
			where TP1 : IAdapter
			where TP2 : IAdapter
			where ADAPTERTYPE : IAdapter {
		protected abstract void GetData(ADAPTERTYPE adapter, DATATYPE data);

		public Device() {
			this.VDict.Add(typeof(ADAPTERTYPE), new VMethods(
				(a, r) => this.GetData((ADAPTERTYPE)a, (DATATYPE)r),
				(a, c) => this.OnBeforeConnect((ADAPTERTYPE)a, c),
				(a) => this.OnAfterConnect((ADAPTERTYPE)a),
				(c) => this.OnBeforeDisconnect(c),
				() => this.OnAfterDisconnect()
			));
		}
		/// <summary>
		/// Falls <see cref="Device{DATATYPE, ADAPTERTYPE}.Connect()"/> und <see cref="Device{DATATYPE, ADAPTERTYPE}.Link"/> geschehen ist, wird Aussenwelt hier mitgeteilt.
		/// </summary>
		/// <param name="adapter">Aktueller Adapter</param>
		/// <param name="connection">Aktuelle Link.</param>
		protected virtual void OnBeforeConnect(ADAPTERTYPE adapter, Link connection) { }
		/// <summary>
		/// Falls alle generischen Komponenten am Device mit <see cref="Device{DATATYPE, ADAPTERTYPE}.Link"/> verknüpft worden sind.
		/// </summary>
		/// <param name="adapter">Aktueller Adapter</param>
		protected virtual void OnAfterConnect(ADAPTERTYPE adapter) { }
	}

	/// <summary>
	/// Same pattern with a fourth adapter interface.
	/// </summary>
	public abstract class Device<DATATYPE, TP1, TP2, TP3, ADAPTERTYPE> : Device<DATATYPE, TP1, TP2, TP3>, IDevice<ADAPTERTYPE>
			where DATATYPE : Response, new()
			where TP1 : IAdapter
			where TP2 : IAdapter
			where TP3 : IAdapter
			where ADAPTERTYPE : IAdapter {
		protected abstract void GetData(ADAPTERTYPE adapter, DATATYPE data);

		public Device() {
			this.VDict.Add(typeof(ADAPTERTYPE), new VMethods(
				(a, r) => this.GetData((ADAPTERTYPE)a, (DATATYPE)r),
				(a, c) => this.OnBeforeConnect((ADAPTERTYPE)a, c),
				(a) => this.OnAfterConnect((ADAPTERTYPE)a),
				(c) => this.OnBeforeDisconnect(c),
				() => this.OnAfterDisconnect()
			));
		}

		/// <summary>
		/// Falls <see cref="Device{DATATYPE, ADAPTERTYPE}.Connect()"/> und <see cref="Device{DATATYPE, ADAPTERTYPE}.Link"/> geschehen ist, wird Aussenwelt hier mitgeteilt.
		/// </summary>
		/// <param name="adapter">Aktueller Adapter</param>
		/// <param name="connection">Aktuelle Link.</param>
		protected virtual void OnBeforeConnect(ADAPTERTYPE adapter, Link connection) { }
		/// <summary>
		/// Falls alle generischen Komponenten am Device mit <see cref="Device{DATATYPE, ADAPTERTYPE}.Link"/> verknüpft worden sind.
		/// </summary>
		/// <param name="adapter">Aktueller Adapter</param>
		protected virtual void OnAfterConnect(ADAPTERTYPE adapter) { }
	}

	/// <summary>
	/// Same pattern with a fifth adapter interface.
	/// </summary>
	public abstract class Device<DATATYPE, TP1, TP2, TP3, TP4, ADAPTERTYPE> : Device<DATATYPE, TP1, TP2, TP3, TP4>, IDevice<ADAPTERTYPE>
			where DATATYPE : Response, new()
			where TP1 : IAdapter
			where TP2 : IAdapter
			where TP3 : IAdapter
			where TP4 : IAdapter
			where ADAPTERTYPE : IAdapter {
		protected abstract void GetData(ADAPTERTYPE adapter, DATATYPE data);

		public Device() {
			this.VDict.Add(typeof(ADAPTERTYPE), new VMethods(
				(a, r) => this.GetData((ADAPTERTYPE)a, (DATATYPE)r),
				(a, c) => this.OnBeforeConnect((ADAPTERTYPE)a, c),
				(a) => this.OnAfterConnect((ADAPTERTYPE)a),
				(c) => this.OnBeforeDisconnect(c),
				() => this.OnAfterDisconnect()
			));
		}

		/// <summary>
		/// Falls <see cref="Device{DATATYPE, ADAPTERTYPE}.Connect()"/> und <see cref="Device{DATATYPE, ADAPTERTYPE}.Link"/> geschehen ist, wird Aussenwelt hier mitgeteilt.
		/// </summary>
		/// <param name="adapter">Aktueller Adapter</param>
		/// <param name="connection">Aktuelle Link.</param>
		protected virtual void OnBeforeConnect(ADAPTERTYPE adapter, Link connection) { }
		/// <summary>
		/// Falls alle generischen Komponenten am Device mit <see cref="Device{DATATYPE, ADAPTERTYPE}.Link"/> verknüpft worden sind.
		/// </summary>
		/// <param name="adapter">Aktueller Adapter</param>
		protected virtual void OnAfterConnect(ADAPTERTYPE adapter) { }
	}

	/// <summary>
	/// Same pattern with a sixth adapter interface.
	/// </summary>
	public abstract class Device<DATATYPE, TP1, TP2, TP3, TP4, TP5, ADAPTERTYPE> : Device<DATATYPE, TP1, TP2, TP3, TP4, TP5>, IDevice<ADAPTERTYPE>
			where DATATYPE : Response, new()
			where TP1 : IAdapter
			where TP2 : IAdapter
			where TP3 : IAdapter
			where TP4 : IAdapter
			where TP5 : IAdapter
			where ADAPTERTYPE : IAdapter {
		protected abstract void GetData(ADAPTERTYPE adapter, DATATYPE data);

		public Device() {
			this.VDict.Add(typeof(ADAPTERTYPE), new VMethods(
				(a, r) => this.GetData((ADAPTERTYPE)a, (DATATYPE)r),
				(a, c) => this.OnBeforeConnect((ADAPTERTYPE)a, c),
				(a) => this.OnAfterConnect((ADAPTERTYPE)a),
				(c) => this.OnBeforeDisconnect(c),
				() => this.OnAfterDisconnect()
			));
		}

		/// <summary>
		/// Falls <see cref="Device{DATATYPE, ADAPTERTYPE}.Connect()"/> und <see cref="Device{DATATYPE, ADAPTERTYPE}.Link"/> geschehen ist, wird Aussenwelt hier mitgeteilt.
		/// </summary>
		/// <param name="adapter">Aktueller Adapter</param>
		/// <param name="connection">Aktuelle Link.</param>
		protected virtual void OnBeforeConnect(ADAPTERTYPE adapter, Link connection) { }
		/// <summary>
		/// Falls alle generischen Komponenten am Device mit <see cref="Device{DATATYPE, ADAPTERTYPE}.Link"/> verknüpft worden sind.
		/// </summary>
		/// <param name="adapter">Aktueller Adapter</param>
		protected virtual void OnAfterConnect(ADAPTERTYPE adapter) { }
	}
}

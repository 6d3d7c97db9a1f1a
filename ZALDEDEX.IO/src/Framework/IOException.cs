namespace ZALDEDEX {
	/// <summary>
	/// I/O error of the framework and its drivers. With <see cref="AutoLog"/> every new exception
	/// is written to the log.
	/// </summary>
	public class IOException : System.IO.IOException {
		static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(IOException));

		public static bool AutoLog { get; set; }

		public IOException(string message) : base(message) {
			if (AutoLog) Log.Error(message);
		}
	}
}

using log4net;

namespace ZALDEDEX.Logging {
	/// <summary>
	/// Common logger of the ZALDEDEX libraries.
	/// </summary>
	public static class Logger {
		public static readonly ILog Log = LogManager.GetLogger("ZALDEDEX");
	}
}

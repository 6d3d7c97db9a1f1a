using log4net;

namespace Tools.General.Log4Net
{
    /// <summary>
    /// Writes a log message at a level chosen at run time (for example a message handed over from
    /// another thread together with its level).
    /// </summary>
    public static class LevelHelper
    {
        public enum LogLevel
        {
            Debug,
            Info,
            Warn,
            Error,
            Fatal
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(LevelHelper));

        public static void WriteLog(LogLevel level, string message)
        {
            switch (level)
            {
                case LogLevel.Debug: Log.Debug(message); break;
                case LogLevel.Info: Log.Info(message); break;
                case LogLevel.Warn: Log.Warn(message); break;
                case LogLevel.Error: Log.Error(message); break;
                default: Log.Fatal(message); break;
            }
        }
    }
}

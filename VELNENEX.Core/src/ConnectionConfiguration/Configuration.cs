/*
 * Holds one set of connection settings and can layer a master configuration over a user
 * configuration. The layering constructor copies user, password, host, port, database path and
 * history from the user configuration. If the master is active, it then replaces host and port
 * with the master's values. History keeps each host and port only once, with the most recently
 * added entry last. WriteToLog writes the settings at debug level, showing only whether a password
 * is set.
 */
using log4net;
using VELNENEX.Core.Utility;
using System;
using System.Linq;
using System.Reflection;

namespace VELNENEX.Core.ConnectionConfiguration
{
    public class Configuration
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public bool IsActive { get; set; } = true;

        public Configuration()
        {
        }

        /// <summary>
        /// IsActive is not copied here, so a layered configuration keeps its default of true
        /// whatever the inputs say.
        /// </summary>
        public Configuration(Configuration masterConfiguration, Configuration userConfiguration)
        {
            if (masterConfiguration == null)
                throw new ArgumentNullException(nameof(masterConfiguration));
            if (userConfiguration == null)
                throw new ArgumentNullException(nameof(userConfiguration));

            MasterConfiguration = masterConfiguration;
            UserConfiguration = userConfiguration;

            User = UserConfiguration.User;
            Password = UserConfiguration.Password;
            Host = UserConfiguration.Host;
            Port = UserConfiguration.Port;
            DatabasePath = UserConfiguration.DatabasePath;
            History = UserConfiguration.History;

            if (!userConfiguration.IsActive)
                Log.Warn("Deactivating a user config is currently not supported.");

            if (masterConfiguration.IsActive)
            {
                LogReplacementValue("Host", UserConfiguration.Host, MasterConfiguration.Host);
                LogReplacementValue("Port", UserConfiguration.Port, MasterConfiguration.Port);
                Host = MasterConfiguration.Host;
                Port = MasterConfiguration.Port;
            }
            else
            {
                Log.Info("Master config is inactive.");
            }
        }

        /// <summary>
        /// Logs only values that differ. For example, user host "a" and master host "b" give
        /// "Layered Host: a --&gt; b".
        /// </summary>
        private void LogReplacementValue<T>(string name, T userValue, T masterValue) where T : IEquatable<T>
        {
            if (!Equals(userValue, masterValue))
            {
                Log.Debug($"Layered {name}: {userValue} --> {masterValue}");
            }
        }

        public string User { get; set; }
        public string Password { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public string DatabasePath { get; set; }
        public HistoryItem[] History { get; set; }

        /// <summary>
        /// Records the current Host and Port, stamped with the current time.
        /// </summary>
        public void AddToHistory()
        {
            AddToHistory(Host, Port);
        }

        public void AddToHistory(string host, int port)
        {
            History = ExtendedHistory(host, port);
        }

        /// <summary>
        /// Removes any entry with the same host and port before appending the new one. For example,
        /// [a:1, b:2] plus a:1 gives [b:2, a:1], with a fresh time on a:1. A null history starts
        /// out empty.
        /// </summary>
        private HistoryItem[] ExtendedHistory(string host, int port)
        {
            var originalHistory = History ?? new HistoryItem[0];

            var newItem = new HistoryItem(host, port);
            var newHistory = new[] {newItem};

            return originalHistory.Where(x => !x.EqualsExceptTime(newItem)).Concat(newHistory).ToArray();
        }

        public Configuration MasterConfiguration { get; }

        public Configuration UserConfiguration { get; }

        public void WriteToLog()
        {
            Log.Debug($"User: {User}");
            if (string.IsNullOrEmpty(Password))
            {
                Log.Debug($"Password: [NONE]");
            }
            else
            {
                Log.Debug($"Password: [REDACTED]");
            }
            Log.Debug($"Host: {Host}");
            Log.Debug($"Port: {Port}");
            Log.Debug($"DatabasePath: {DatabasePath}");
            Log.Debug($"IsActive: {IsActive}");
        }
    }
}

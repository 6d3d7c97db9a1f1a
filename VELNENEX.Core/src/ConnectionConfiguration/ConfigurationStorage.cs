/*
 * Loads connection configuration from a user file and an optional master file, and writes the user
 * file back. Retrieve reads the user file with the caller's password strategy and the master file
 * always without passwords. It returns whichever one exists, or a layered Configuration built from
 * both. Store writes only to the user path. RetrieveServerConfiguration reads a separate server
 * file, also without passwords. A missing file yields null instead of an exception.
 */
using log4net;
using System;
using System.Reflection;
using System.IO;

namespace VELNENEX.Core.ConnectionConfiguration
{
    public class ConfigurationStorage
    {
        private readonly IPaths _paths;

        public ConfigurationStorage(IPaths paths)
        {
            _paths = paths;
        }

        public void Store(Configuration configuration, PasswordStrategy passwordStrategy = PasswordStrategy.IncludePassword)
        {
            var document = Document.FromConfiguration(configuration, passwordStrategy);
            // Only the user path is written; the master and server files are never touched here.
            document.Save(_paths.UserConnectionConfig, BackupStrategy.SingleNegligibleBackup);
        }

        public Configuration Retrieve(PasswordStrategy passwordStrategy = PasswordStrategy.IncludePassword)
        {
            var userConfig = RetrieveUserConfig(passwordStrategy);
            var masterConfig = RetrieveMasterConfig();

            if (userConfig is null && masterConfig is null)
            {
                Log.Info("No user or master config found.");
                return null;
            }

            if (userConfig is null)
            {
                Log.Info("No user config found. Using master config.");
                return masterConfig;
            }

            if (masterConfig is null)
            {
                Log.Info("No master config found. Using user config.");
                return userConfig;
            }

            Log.Info("User and master config found. Creating layered config.");
            // Master is passed first and user second; which values win is decided by that
            // constructor, so keep the order.
            return new Configuration(masterConfig, userConfig);
        }

        private Configuration RetrieveMasterConfig()
        {
            // Only null counts as "no master" here; an empty path falls through to File.Exists,
            // which returns false, so the result is still null.
            if (_paths.MasterConnectionConfig is null)
            {
                Log.Info("The paths definition does not contain a MasterConnectionConfig");
                return null;
            }
            // Passwords are ignored in the master file whatever strategy the caller asked for.
            return RetrieveConfig(_paths.MasterConnectionConfig, PasswordStrategy.IgnorePassword);
        }

        private Configuration RetrieveUserConfig(PasswordStrategy passwordStrategy)
        {
            return RetrieveConfig(_paths.UserConnectionConfig, passwordStrategy);
        }

        private static Configuration RetrieveConfig(string path, PasswordStrategy passwordStrategy)
        {
            // A missing file is not an error; returning null lets Retrieve fall back to the other
            // layer.
            if (!File.Exists(path))
            {
                Log.Info($"Config file '{path}' not found");
                return null;
            }
            var document = Document.Load(path);
            return document.Parse(passwordStrategy);
        }

        /// <summary>
        /// read only. Does NOT read from user config.
        /// </summary>
        public Configuration RetrieveServerConfiguration()
        {
            // Null and empty both mean "no server config"; this is logged as a warning rather than
            // info.
            if (string.IsNullOrEmpty(_paths.ServerConnectionConfig))
            {
                Log.Warn("IPaths.ServerConnectionConfig not set");
                return null;
            }

            return RetrieveConfig(_paths.ServerConnectionConfig, PasswordStrategy.IgnorePassword);
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }

    public class DocumentParseException : Exception
    {
        public DocumentParseException(string message, Exception innerException = null)
        : base(message, innerException) { }
    }
}

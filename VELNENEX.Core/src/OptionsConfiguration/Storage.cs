/*
 * Saves the options configuration to, and loads it from, the file path given by IPaths, converting
 * through Document. Exceptions are logged and swallowed rather than passed to the caller.
 */
using System;
using System.IO;

using log4net;

namespace VELNENEX.Core.OptionsConfiguration
{
	public class Storage
	{
		public Storage(IPaths paths)
		{
			_paths = paths;
		}

		public void Store(Configuration configuration)
		{
			try
			{
				StoreInternal(configuration);
			}
			catch (Exception e)
			{
				Log.Error("Error while storing config", e);
			}
		}

		private void StoreInternal(Configuration configuration)
		{
			Document document = Document.FromConfiguration(configuration);

			string path = _paths.OptionsConfig;
			document.Save(path);
		}

		public Configuration Retrieve()
		{
			try
			{
				return RetrieveInternal();
			}
			catch (Exception e)
			{
				Log.Error("Error while retrieving config", e);
				// Null is also returned when the file does not exist, so callers cannot tell a
				// missing file from a failed load.
				return null;
			}
		}

		private Configuration RetrieveInternal()
		{
			string path = _paths.OptionsConfig;
			if (!File.Exists(path))
			{
				return null;
			}

			Document config = Document.Load(path);
			return config.Parse();
		}

		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private readonly IPaths _paths;
	}
}

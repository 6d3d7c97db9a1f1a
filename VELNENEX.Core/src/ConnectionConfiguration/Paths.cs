namespace VELNENEX.Core.ConnectionConfiguration
{
	/// <summary>
	/// Backup choice used in connection configuration.
	/// </summary>
	public enum BackupStrategy
	{
		None,
		SingleNegligibleBackup
	}

	public enum PasswordStrategy
	{
		IncludePassword,
		IgnorePassword
	}

	/// <summary> locations of the connection configuration files </summary>
	public interface IPaths
	{
		/// <summary>
		/// Separate configuration files exist for user, master and server connections.
		/// </summary>
		string UserConnectionConfig { get; }
		string MasterConnectionConfig { get; }
		string ServerConnectionConfig { get; }
	}
}

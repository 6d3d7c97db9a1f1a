namespace ZALDEDEX.IO {
	/// <summary>
	/// State of a device connection (same values as SYREREX.ConnectionState).
	/// </summary>
	public enum ConnectionState : short {
		Disconnected = 0,
		Disconnecting = 1,
		Connecting = 2,
		Connected = 3
	}
}

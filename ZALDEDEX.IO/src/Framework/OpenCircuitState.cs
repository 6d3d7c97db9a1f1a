namespace ZALDEDEX.IO {
	/// <summary>
	/// Whether a sensor input is open (no sensor connected).
	/// </summary>
	public enum OpenCircuitState : short {
		No,
		Yes
	}
}

namespace ZALDEDEX.IO {
	/// <summary>
	/// A component with switchable relays; RelayStatus holds one bit per relay.
	/// </summary>
	public interface IRelayComponent {
		int RelayCount { get; }
		uint RelayStatus { get; set; }
		void RelaySet(int relay, bool status);
	}
}

namespace ZALDEDEX.IO {
	/// <summary>
	/// Marker for bus addresses (GPIB, CAN, SPI, ...).
	/// </summary>
	public interface IAddress {
	}
}

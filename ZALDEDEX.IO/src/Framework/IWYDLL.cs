using ZALDEDEX.IO.Wyler;

namespace ZALDEDEX.IO {
	/// <summary>
	/// Wyler WyBus library channel; the bus address is a measuring device found by a scan.
	/// </summary>
	[IsAdapterTypeInterface(typeof(WYDLL))]
	public interface IWYDLL : IAdapterBus<IWYDLL, WYDLLAddress> {
	}
}

using ZALDEDEX.IO.Tinkerforge;

namespace ZALDEDEX.IO {
	/// <summary>
	/// Tinkerforge brick daemon connection; the bus address is the bricklet UID.
	/// </summary>
	[IsAdapterTypeInterface(typeof(TF))]
	public interface ITF : IAdapterBus<ITF, TFAddress> {
		global::Tinkerforge.IPConnection IPConnection { get; }
	}
}

/*
 * Declares the GPIB bus adapter interface, addressed per device by GpibAddr.
 */
namespace ZALDEDEX.IO {
	[IsAdapterTypeInterface(typeof(GPIB))]
	public interface IGPIB : IAdapterBus<IGPIB, GpibAddr> {
	}
}

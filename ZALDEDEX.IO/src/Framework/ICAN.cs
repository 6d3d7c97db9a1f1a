/*
 * Declares the CAN bus adapter interface, addressed per device by CANid.
 */
namespace ZALDEDEX.IO {
	[IsAdapterTypeInterface(typeof(CAN))]
	public interface ICAN : IAdapterBus<ICAN, CANid> {
	}
}

/*
 * Declares the UDP adapter interface: a direct channel without bus addresses.
 */
namespace ZALDEDEX.IO {
	[IsAdapterTypeInterface(typeof(UDP))]
	public interface IUDP : IAdapterDirect<IUDP> {
	}
}

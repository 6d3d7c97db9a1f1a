/*
 * Declares the TCP adapter interface: a direct channel without bus addresses.
 */
namespace ZALDEDEX.IO {
	[IsAdapterTypeInterface(typeof(TCP))]
	public interface ITCP : IAdapterDirect<ITCP> {
	}
}

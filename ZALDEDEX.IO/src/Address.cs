/*
 * Abstract base for address types, with no members of its own beyond IAddress.
 */
namespace ZALDEDEX.IO {
	public abstract class Address : IAddress {
		protected Address() { }
	}
}

/*
 * Declares a reading: its data as an object and whether it is valid.
 */
namespace ZALDEDEX.IO {
	public interface IReading {
		object DataObj { get; }
		bool IsValid { get; }
	}
}

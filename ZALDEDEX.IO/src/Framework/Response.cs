namespace ZALDEDEX.IO {
	/// <summary>
	/// A device reading, under the name the drivers use; all behaviour is that of <see cref="Reading"/>.
	/// </summary>
	public class Response : Reading {
	}
}

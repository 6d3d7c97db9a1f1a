namespace ZALDEDEX.IO {
	/// <summary>
	/// A device answered, but not in the format its driver expects.
	/// </summary>
	public class DataFormatException : IOException {
		public DataFormatException(string message) : base(message) { }
	}
}

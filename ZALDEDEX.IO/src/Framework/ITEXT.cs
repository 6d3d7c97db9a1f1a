namespace ZALDEDEX.IO {
	/// <summary>
	/// Simulation channel that hands out lines of text as readings.
	/// </summary>
	[IsAdapterTypeInterface(typeof(TEXT))]
	public interface ITEXT : IAdapterDirect<ITEXT> {
		string ReadLine();
	}
}

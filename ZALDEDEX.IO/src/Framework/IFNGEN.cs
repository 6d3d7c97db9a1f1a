namespace ZALDEDEX.IO {
	/// <summary>
	/// Simulation channel that gives a synthetic value (function generator).
	/// </summary>
	[IsAdapterTypeInterface(typeof(FNGEN))]
	public interface IFNGEN : IAdapterDirect<IFNGEN> {
		float F();
	}
}

namespace ZALDEDEX.IO {
	/// <summary>
	/// A device driver that supports the adapter interface ADAPTERTYPE.
	/// </summary>
	public interface IDevice<ADAPTERTYPE> : IDevice where ADAPTERTYPE : IAdapter {
	}
}

namespace ZALDEDEX.IO {
	/// <summary>
	/// Adapter used by one device only (no bus address), e.g. TCP or a serial port.
	/// </summary>
	public interface IAdapterDirect<ADAPTER> : IAdapter where ADAPTER : IAdapterDirect<ADAPTER> {
		void Write(byte[] buffer, int count);
		int Read(byte[] buffer, int count);
		int ReadByte();
		string ReadTo(string EOD);
	}
}

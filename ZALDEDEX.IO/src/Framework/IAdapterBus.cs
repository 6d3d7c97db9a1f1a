namespace ZALDEDEX.IO {
	/// <summary>
	/// Adapter shared by several devices on a bus; every call names the device address.
	/// </summary>
	public interface IAdapterBus<ADAPTER, ADRTYP> : IAdapter where ADAPTER : IAdapterBus<ADAPTER, ADRTYP> where ADRTYP : IAddress {
		ADRTYP GetAddressFromString(string addressString);
		void Write(ADRTYP address, byte[] buffer, int count);
		int Read(ADRTYP address, byte[] buffer, int count);
		int ReadByte(ADRTYP address);
		string ReadTo(ADRTYP address, string EOD);
		int GetReadTimeout(ADRTYP address);
		void SetReadTimeout(ADRTYP address, int timeout);
		int GetWriteTimeout(ADRTYP address);
		void SetWriteTimeout(ADRTYP address, int timeout);
	}
}

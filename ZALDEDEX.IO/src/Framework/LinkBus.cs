namespace ZALDEDEX.IO {
	/// <summary>
	/// Link of a device on a bus adapter; gives the device's bus address.
	/// </summary>
	public class LinkBus<ADAPTER, ADRTYP> : Link where ADAPTER : IAdapterBus<ADAPTER, ADRTYP> where ADRTYP : IAddress {
		readonly ConnectionBus<ADAPTER, ADRTYP> connection;

		public LinkBus(ConnectionBus<ADAPTER, ADRTYP> connection) : base(connection) {
			this.connection = connection;
		}

		public ADRTYP Address => connection.Address;
	}
}

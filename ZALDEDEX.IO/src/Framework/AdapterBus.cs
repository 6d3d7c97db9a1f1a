using System;
using System.Collections.Generic;
using System.Text;

namespace ZALDEDEX.IO {
	/// <summary>
	/// Base of the bus adapters: several devices share the adapter, each under its own address.
	/// The derived class supplies the transport per address.
	/// </summary>
	public abstract class AdapterBus<ADAPTER, ADRTYP> : Adapter, IAdapterBus<ADAPTER, ADRTYP>
			where ADAPTER : IAdapterBus<ADAPTER, ADRTYP>
			where ADRTYP : IAddress {
		protected AdapterBus(Uri uri) : base(uri) { }

		public abstract ADRTYP GetAddressFromString(string addressString);
		public abstract void Send(ADRTYP address, byte[] buffer);
		public abstract int Receive(ADRTYP address, byte[] buffer, int size);
		public abstract int BytesToRead(ADRTYP address);

		/// <summary>
		/// The address part of the connection string selects the device on the bus.
		/// </summary>
		internal override void ConnectDevice(Device dev, string addr) {
			var address = GetAddressFromString(addr);
			((IDevice)dev).Link = new LinkBus<ADAPTER, ADRTYP>(new ConnectionBus<ADAPTER, ADRTYP>(this, address));
		}

		public void Write(ADRTYP address, byte[] buffer, int count) {
			if (count == buffer.Length) {
				Send(address, buffer);
			} else {
				var b = new byte[count];
				Array.Copy(buffer, b, count);
				Send(address, b);
			}
		}

		public int Read(ADRTYP address, byte[] buffer, int count) {
			return Receive(address, buffer, count);
		}

		public int ReadByte(ADRTYP address) {
			var b = new byte[1];
			if (Receive(address, b, 1) != 1) {
				throw new IOException(GetType().Name + ": no data from " + address);
			}
			return b[0];
		}

		public string ReadTo(ADRTYP address, string EOD) {
			return Adapter.ReadTo(EOD, () => Adapter.ReadChar(Encoding.ASCII, () => ReadByte(address)));
		}

		/// <summary>
		/// Per-address timeouts; without an own value an address uses the adapter's.
		/// </summary>
		readonly Dictionary<string, int> readTimeouts = new Dictionary<string, int>();
		readonly Dictionary<string, int> writeTimeouts = new Dictionary<string, int>();

		public virtual int GetReadTimeout(ADRTYP address) {
			return readTimeouts.TryGetValue(address.ToString(), out var t) ? t : ReadTimeout;
		}
		public virtual void SetReadTimeout(ADRTYP address, int timeout) {
			readTimeouts[address.ToString()] = timeout;
		}
		public virtual int GetWriteTimeout(ADRTYP address) {
			return writeTimeouts.TryGetValue(address.ToString(), out var t) ? t : WriteTimeout;
		}
		public virtual void SetWriteTimeout(ADRTYP address, int timeout) {
			writeTimeouts[address.ToString()] = timeout;
		}
	}
}

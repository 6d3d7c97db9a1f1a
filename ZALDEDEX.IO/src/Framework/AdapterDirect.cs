using System;
using System.Text;

namespace ZALDEDEX.IO {
	/// <summary>
	/// Base of the adapters that serve one device. The derived class supplies the byte transport
	/// (Send/Receive); reading single bytes and up to an end string is done here.
	/// </summary>
	public abstract class AdapterDirect<ADAPTER> : Adapter, IAdapterDirect<ADAPTER> where ADAPTER : IAdapterDirect<ADAPTER> {
		protected AdapterDirect(Uri uri) : base(uri) { }

		public abstract void Send(byte[] buffer);
		public abstract int Receive(byte[] buffer, int size);
		protected abstract int BytesToRead();

		/// <summary>
		/// The address part is not used: the adapter belongs to the device alone.
		/// </summary>
		internal override void ConnectDevice(Device dev, string addr) {
			((IDevice)dev).Link = new Link(new ConnectionDirect<ADAPTER>(this));
		}

		public void Write(byte[] buffer, int count) {
			if (count == buffer.Length) {
				Send(buffer);
			} else {
				var b = new byte[count];
				Array.Copy(buffer, b, count);
				Send(b);
			}
		}

		public int Read(byte[] buffer, int count) {
			return Receive(buffer, count);
		}

		/// <summary>
		/// A receive of 0 bytes means the peer closed the channel.
		/// </summary>
		public int ReadByte() {
			var b = new byte[1];
			if (Receive(b, 1) != 1) {
				throw new IOException(GetType().Name + ": no data");
			}
			return b[0];
		}

		public string ReadTo(string EOD) {
			return ReadTo(Encoding.ASCII, EOD);
		}

		public string ReadTo(Encoding encoding, string EOD) {
			return Adapter.ReadTo(EOD, () => Adapter.ReadChar(encoding, ReadByte));
		}
	}
}

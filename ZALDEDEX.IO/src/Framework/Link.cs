using System.Text;

namespace ZALDEDEX.IO {
	/// <summary>
	/// What a device talks through: its <see cref="Connection"/> to the adapter (direct or on a
	/// bus under an address), in the names the drivers use.
	/// </summary>
	public class Link {
		readonly Connection connection;

		public Link(Connection connection) {
			this.connection = connection;
		}

		public IAdapter Adapter => connection.Adapter;

		public void Send(byte[] buffer) {
			connection.Write(buffer, buffer.Length);
		}

		public int Receive(byte[] buffer, int count) {
			return connection.Read(buffer, count);
		}

		public int ReceiveByte() {
			return connection.ReadByte();
		}

		/// <summary>
		/// Reads chars in the given encoding up to EOD; EOD is not returned.
		/// </summary>
		public string ReceiveTo(Encoding encoding, string EOD) {
			return IO.Adapter.ReadTo(EOD, () => IO.Adapter.ReadChar(encoding, ReceiveByte));
		}

		public int ReadTimeout {
			get => connection.ReadTimeout;
			set => connection.ReadTimeout = value;
		}

		public int WriteTimeout {
			get => connection.WriteTimeout;
			set => connection.WriteTimeout = value;
		}
	}
}

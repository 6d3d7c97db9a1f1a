using System.IO.Ports;
using System.Text;

namespace ZALDEDEX.IO {
	/// <summary>
	/// Serial line: the line settings a driver sets in OnBeforeConnect, and reading up to an end string.
	/// </summary>
	[IsAdapterTypeInterface(typeof(SERIAL))]
	public interface ISERIAL : IAdapterDirect<ISERIAL> {
		int BaudRate { get; set; }
		int DataBits { get; set; }
		Parity Parity { get; set; }
		StopBits StopBits { get; set; }
		Handshake Handshake { get; set; }
		bool DtrEnable { get; set; }
		string ReceiveTo(Encoding encoding, string EOD);
	}
}

using System;

namespace ZALDEDEX.IO {
	/// <summary>
	/// Communication channel as seen by devices and links: open/close, timeouts and buffers.
	/// </summary>
	public interface IAdapter {
		bool IsOpen { get; }
		void Open();
		void Close();
		int ReadTimeout { get; set; }
		int WriteTimeout { get; set; }
		bool DataAvailable { get; }
		void DiscardInBuffer();
		void DiscardOutBuffer();
		Uri Uri { get; }
	}
}

using System;

namespace ZALDEDEX.IO {
	/// <summary>
	/// Something with a connection that delivers readings: a device, or a composite like the Goniometer.
	/// </summary>
	public interface IComponent {
		string Manufacturer { get; }
		string Model { get; }
		string Version { get; }
		string SerialNumber { get; }
		string Connection { get; set; }
		ConnectionState ConnectionState { get; }
		event EventHandler ConnectionStateChanged;
		void Connect();
		void Connect(string connection);
		void Disconnect();
		void Initialize();
		bool DataAvailable { get; }
		Response GetDataGeneric();
		Response LastDataGeneric { get; }
		event EventHandler GetDataDone;
		int GetDataDoneEventMinDelay { get; set; }
	}
}

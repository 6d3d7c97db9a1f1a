namespace ZALDEDEX.IO {
	/// <summary>
	/// Framing above the link (e.g. BiSync); used by Device.Write/Read when set.
	/// </summary>
	public interface IProtocol {
		void Send(Link conn, byte[] data);
		int Receive(Link conn, byte[] data);
	}
}

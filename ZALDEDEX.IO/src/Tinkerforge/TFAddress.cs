namespace ZALDEDEX.IO.Tinkerforge
{
	/// <summary>
	/// UID of a bricklet at a brick daemon.
	/// </summary>
	public sealed class TFAddress : IAddress
	{
		public string UID { get; }

		public TFAddress(string uid)
		{
			UID = uid;
		}

		public override string ToString() => UID;
	}
}

using ZALDEDEX.Quantities;

namespace ZALDEDEX.IO.ELVIFEN
{
	/// <summary>
	/// Base of the ELVIFEN serial devices that frame their messages with <see cref="BisyncProtocol"/>
	/// (B520, L100X).
	/// The identification ("v" answers the device string) follows from the protocol's version hack;
	/// the measure command "M" and its answer (a number as text) are assumed, the code holds no
	/// command set for it.
	/// </summary>
	public abstract class BisyncDevice : Device<ResponseData<Quantity>, ISERIAL>
	{
		/// <summary>
		/// Smallest measuring range of the device.
		/// </summary>
		public enum Range
		{
			m400,
			m4000
		}

		protected Range m_minRange = Range.m400;

		protected BisyncDevice()
		{
			Protocol = new BisyncProtocol();
		}

		/// <summary>
		/// Asks the device for its version string and compares it with the expected device string.
		/// </summary>
		/// <exception cref="IOException">Another or no device answered.</exception>
		protected void CheckDevice(string devicestring)
		{
			WriteCommand("v");
			string id = Read(256);
			if (!id.StartsWith(devicestring))
				throw new IOException($"No {devicestring} connected (got {id.ToLiteral()})");
			Model = devicestring;
			Version = id.Substring(devicestring.Length).Trim();
		}

		protected override void GetData(ISERIAL adapter, ResponseData<Quantity> data)
		{
			WriteCommand("M");
			data.SetData(new Quantity { Value = Read(256).Trim().Parse<double>() });
		}
	}
}

/*
 * A bisync device that overrides GetDataRetries with 4 and, after connecting, checks its identity
 * string, ignoring any IOException from that check.
 */
namespace ZALDEDEX.IO.ELVIFEN
{
	/// <summary>
	/// B520.
	/// </summary>
	public sealed class B520: BisyncDevice
	{
	    public const string devicestring = "ELVIFEN B520";

		public override int GetDataRetries => 4;

        protected override void OnAfterConnect(ISERIAL adapter)
		{
			base.OnAfterConnect(adapter);
			try
			{
				CheckDevice(devicestring);
			}
			catch (IOException)
			{
			}
		}
	}
}

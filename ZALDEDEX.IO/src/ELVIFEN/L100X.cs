/*
 * The shared base for the interferometers. On connect it sends R1; if that throws IOException it
 * sends R2 instead, and it records the matching minimum range.
 */
namespace ZALDEDEX.IO.ELVIFEN
{
	/// <summary>
	/// ELVIFEN Interferometer common properties.
	/// </summary>
	public abstract class L100X: BisyncDevice
	{
		protected override void OnAfterConnect(ISERIAL adapter)
		{
			base.OnAfterConnect(adapter);
			try
			{
				WriteCommand("R1");
				m_minRange = Range.m400;
			}
			catch (IOException)
			{
				WriteCommand("R2");
				m_minRange = Range.m4000;
			}
		}
	}
} 

/*
 * After the shared connect step, checks that the device identifies as "ELVIFEN L1009".
 */
namespace ZALDEDEX.IO.ELVIFEN
{
	/// <summary>
	/// L1009.
	/// </summary>
	public sealed class L1009: L100X
	{
		protected override void OnAfterConnect(ISERIAL adapter)
		{
			base.OnAfterConnect(adapter);
			CheckDevice("ELVIFEN L1009");
		}
	}
} 

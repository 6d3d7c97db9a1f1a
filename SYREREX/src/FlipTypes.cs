using System.Runtime.InteropServices;

namespace SYREREX
{
	/// <summary>
	/// Summary description for FlipTypes.
	/// </summary>
	[ComVisible(true)]
	[Guid("49F08793-F7B4-492A-9EE3-7A193437D628")]
	public enum FlipTypes
	{
		/// <summary>
		/// The explicit values are part of the COM contract. New entries belong after UpDown.
		/// </summary>
		C0_C180 = 0,
		C90_C270 = 1,
        UpDown = 2
	}
}

using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
	/// <summary>
	/// Summary description for DirectRatioComputations.
	/// </summary>
	[ComVisible(true)]
	[Guid("5E3C16E0-236D-4B5E-81E5-07AFD4269D38")]
	public enum DirectRatioComputations
	{
		/// <summary>
		/// The explicit values are part of the COM contract, so renumbering changes what clients
		/// pass.
		/// </summary>
		LiTG3_5_ZoneMultiplicator = 0,
		DINEN13032_2 = 1,
	}
}

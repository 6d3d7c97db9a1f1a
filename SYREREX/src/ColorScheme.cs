using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
	/// <summary>
	/// Summary description for ColorScheme.
	/// </summary>
	[ComVisible(true)]
	[Guid("2BA85C67-DCF7-4949-BE8A-058F95FF7A2B")]
	public enum ColorScheme
	{
		/// <summary>
		/// None is -1 so that the real colors keep the values 0 to 3.
		/// </summary>
		None  = -1,
		Red  = 0,
		Green,
		Amber,
		Grey
	}
}

using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
	/// <summary>
	/// Summary description for ColorimetricObserver.
	/// </summary>
	[ComVisible(true)]
	[Guid("C139A57D-9F70-4304-9B89-8C74166A07FD")]
	public enum ColorimetricObserver
	{
		/// <summary>
		/// These integers are seen by COM clients. CIE1964 is implicitly 1.
		/// </summary>
		CIE1931 = 0,
		CIE1964,
	}
}

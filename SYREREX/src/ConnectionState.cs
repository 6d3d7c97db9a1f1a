/*
 * Numbers the connection states as short values 0 to 3, running Disconnected, Disconnecting,
 * Connecting, Connected.
 */
using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
	/// <summary>
	/// Summary description for ConnectionState.
	/// </summary>
    [ComVisible(true)]
    [Guid("0A562A99-73F0-4259-BDCB-E4FFF70EEDEA")]
	public enum ConnectionState: short
	{
		Disconnected  = 0,
		Disconnecting = 1,
		Connecting    = 2,
		Connected     = 3
	}
}

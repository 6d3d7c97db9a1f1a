using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
	/// <summary>
	/// Summary description for AngularEncoder.
	/// </summary>
	[ComVisible(true)]
	[Guid("128BA8D8-3426-4AC8-8E2F-A144A48D4D3C")]
	public enum AngularEncoder : short
	{
		/// <summary>
		/// The values are explicit short codes in steps of 5 or 10, not indices. Changing one
		/// changes the number COM clients exchange.
		/// </summary>
		A13p360m0  = 5,  //++	5   13bit @360°, -0° 
		A16pm180  = 10,  //++	10  16bit @+-180°
		A20pm220  = 20,  //++	20	20bit @+-220°
        A17p360m0 = 30,  //++	30	17bit @360°, -0° 
		A17pm180 = 40,		//+	40	17bit @+-180°    OBSOLETE
        A17pm288 = 50,  //++	50	17bit @+-288°    
        A18pm288 = 60,  //++	60	18bit @+-288°	 
	}
}

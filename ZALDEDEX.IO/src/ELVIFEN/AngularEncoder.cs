namespace ZALDEDEX.IO.ELVIFEN {
	/// <summary>
	/// Angular encoders of the goniometers (same codes as SYREREX.AngularEncoder).
	/// </summary>
	public enum AngularEncoder : short {
		A13p360m0 = 5,  // 13bit @360°, -0°
		A16pm180 = 10,  // 16bit @+-180°
		A20pm220 = 20,  // 20bit @+-220°
		A17p360m0 = 30, // 17bit @360°, -0°
		A17pm180 = 40,  // 17bit @+-180°    OBSOLETE
		A17pm288 = 50,  // 17bit @+-288°
		A18pm288 = 60,  // 18bit @+-288°
	}
}

namespace ZALDEDEX.IO.ELVIFEN {
	/// <summary>
	/// Status codes of a goniometer unit reading (see the reading format in GoniometerUnit.Data).
	/// </summary>
	public enum GonioStatus {
		ERR,
		VAL,
		OR,
		OSE,
		OU,
		OH,
		X
	}
}

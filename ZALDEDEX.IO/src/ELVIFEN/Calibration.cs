namespace ZALDEDEX.IO.ELVIFEN {
	/// <summary>
	/// Calibration set of a measuring unit.
	/// </summary>
	public enum Calibration {
		I,
		II,
		III
	}
}

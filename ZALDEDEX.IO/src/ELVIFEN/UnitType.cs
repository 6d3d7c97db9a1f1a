namespace ZALDEDEX.IO.ELVIFEN {
	/// <summary>
	/// Kind of a Unit1600 measuring unit; decides which unit strings a reading may carry.
	/// </summary>
	public enum UnitType {
		Luminaire,
		Radiometer
	}
}

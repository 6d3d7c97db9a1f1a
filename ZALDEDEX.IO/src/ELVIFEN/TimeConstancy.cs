namespace ZALDEDEX.IO.ELVIFEN {
	/// <summary>
	/// Time constant of a measuring unit.
	/// </summary>
	public enum TimeConstancy {
		fast,
		slow
	}
}

namespace ZALDEDEX.IO {
	/// <summary>
	/// Plane systems of a goniometer.
	/// </summary>
	public enum CoordinateSystems {
		AAlpha,
		CGamma
	}
}

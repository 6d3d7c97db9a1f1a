namespace ZALDEDEX.IO {
	/// <summary>
	/// A two-axis goniometer.
	/// </summary>
	public interface IGoniometer {
		CoordinateSystems PlaneSystem { get; }
		bool MoveTo(float A1, float A2, int attemptsA1 = 2, int attemptsA2 = 2);
	}
}

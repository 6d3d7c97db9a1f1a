namespace ZALDEDEX.Quantities {
	/// <summary>
	/// Unit of an angle, given by its size in degrees.
	/// </summary>
	public abstract class AngleUnit {
		public abstract double Degrees { get; }
	}
}

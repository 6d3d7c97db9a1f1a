namespace ZALDEDEX.Quantities {
	/// <summary>
	/// The degree as unit of an angle.
	/// </summary>
	public sealed class degree : AngleUnit {
		public override double Degrees => 1.0;
	}
}

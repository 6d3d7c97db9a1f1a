namespace ZALDEDEX.Quantities {
	/// <summary>
	/// Angle in degrees.
	/// </summary>
	public class Angle : Quantity {
		public override string Symbol => "°";

		public static Angle Parse(string text) => Parse<Angle>(text);

		/// <summary>
		/// An angle given in the unit U, e.g. Angle.New&lt;degree&gt;(90).
		/// </summary>
		public static Angle New<U>(double value) where U : AngleUnit, new() {
			return new Angle { Value = value * new U().Degrees };
		}
	}
}

namespace ZALDEDEX.Quantities {
	/// <summary>
	/// Temperature in degrees Celsius.
	/// </summary>
	public class Temperature : Quantity {
		public override string Symbol => "°C";

		public static Temperature Parse(string text) => Parse<Temperature>(text);
	}
}

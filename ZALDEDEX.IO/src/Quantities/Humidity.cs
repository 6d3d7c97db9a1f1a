namespace ZALDEDEX.Quantities {
	/// <summary>
	/// Relative humidity in percent.
	/// </summary>
	public class Humidity : Quantity {
		public override string Symbol => "%RH";
	}
}

namespace ZALDEDEX.Quantities {
	/// <summary>
	/// Illuminance in lux.
	/// </summary>
	public class Illuminance : Quantity {
		public override string Symbol => "lx";
	}
}

namespace ZALDEDEX.Quantities {
	/// <summary>
	/// Luminous intensity in candela.
	/// </summary>
	public class LuminousIntensity : Quantity {
		public override string Symbol => "cd";
	}
}

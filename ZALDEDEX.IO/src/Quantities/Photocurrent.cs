namespace ZALDEDEX.Quantities {
	/// <summary>
	/// Photocurrent of a sensor in ampere.
	/// </summary>
	public class Photocurrent : Quantity {
		public override string Symbol => "A";
	}
}

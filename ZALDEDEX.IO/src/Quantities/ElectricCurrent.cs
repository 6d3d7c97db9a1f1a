namespace ZALDEDEX.Quantities {
	/// <summary>
	/// Electric current in ampere.
	/// </summary>
	public class ElectricCurrent : Quantity {
		public override string Symbol => "A";
	}
}

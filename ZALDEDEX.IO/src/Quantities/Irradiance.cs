namespace ZALDEDEX.Quantities {
	/// <summary>
	/// Reading of a luminaire unit in its "cd" range.
	/// </summary>
	public class Irradiance : Quantity {
		public override string Symbol => "cd";
	}
}

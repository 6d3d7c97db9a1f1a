namespace ZALDEDEX.IO
{
	/// <summary>
	/// A digital multimeter: function, range and its measurement part.
	/// </summary>
	public interface IDmm
	{
		DmmFunctionEnum Function { get; set; }
		double Range { get; set; }
		bool AutoRange { get; set; }
		IDmmMeasurement Measurement { get; }
		void Configure(DmmFunctionEnum Function, double Range, double Resolution);
	}
}

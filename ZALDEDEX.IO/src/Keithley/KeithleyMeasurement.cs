namespace ZALDEDEX.IO.Keithley
{
	/// <summary>
	/// One-shot measurements of a Keithley Model 2000 (SCPI MEASure queries).
	/// </summary>
	public class KeithleyMeasurement : IDmmMeasurement
	{
		private readonly KeithleyModel2000 dmm;

		public KeithleyMeasurement(KeithleyModel2000 dmm)
		{
			this.dmm = dmm;
		}

		/// <summary>
		/// MEASure:VOLTage:DC? - DC voltage in volt.
		/// </summary>
		public double MeasureVoltage()
		{
			return dmm.Query<double>(KeithleyModel2000.Measure + ":" + KeithleyModel2000.VoltageDC);
		}

		/// <summary>
		/// MEASure:CURRent:DC? - DC current in ampere.
		/// </summary>
		public double MeasureCurrent()
		{
			return dmm.Query<double>(KeithleyModel2000.Measure + ":" + KeithleyModel2000.CurrentDC);
		}
	}
}

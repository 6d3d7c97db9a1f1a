namespace ZALDEDEX.IO.SoLiTInterfaces {
	/// <summary>
	/// A multimeter as the test stands use it (implemented by ZALDEDEX.IO.Keithley.KeithleyModel2000
	/// and TORDAVAN.ZensaVik.MultimeterUnit).
	/// </summary>
	public interface IMultimeterUnit {
		double ShuntResistance { get; set; }
		float _MeasureU();
		float _MeasureI();
		float _MeasureP(float defaultpower);
		float _MeasurePF(float defaultpowerfactor);
		bool _Open();
		bool _Initialize();
	}
}

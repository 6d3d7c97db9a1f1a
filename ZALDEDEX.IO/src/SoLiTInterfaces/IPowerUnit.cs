namespace ZALDEDEX.IO.SoLiTInterfaces {
	/// <summary>
	/// A power supply as the test stands use it (implemented by TORDAVAN.ZensaVik.PowerUnit).
	/// </summary>
	public interface IPowerUnit {
		float _ReadU();
		float _ReadI();
		float _ReadP(float defaultpower);
		float _ReadPF(float defaultpowerfactor);
		void _WriteU(double volt);
		void _WriteI(double amps);
		void _SwitchON(bool OnOff);
		bool _Open();
		bool _Initialize();
	}
}

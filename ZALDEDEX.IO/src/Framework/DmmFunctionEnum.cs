namespace ZALDEDEX.IO
{
	/// <summary>
	/// Measuring functions of a digital multimeter (IVI-DMM names), in the order of the
	/// function command tables of the drivers.
	/// </summary>
	public enum DmmFunctionEnum
	{
		DmmFunctionDCVolts,
		DmmFunctionACVolts,
		DmmFunctionDCCurrent,
		DmmFunctionACCurrent,
		DmmFunctionACPlusDCVolts,
		DmmFunctionACPlusDCCurrent,
		DmmFunction2WireRes,
		DmmFunction4WireRes,
		DmmFunctionFreq,
		DmmFunctionPeriod,
		DmmFunctionTemperature
	}
}

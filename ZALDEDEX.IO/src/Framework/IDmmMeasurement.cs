namespace ZALDEDEX.IO
{
	/// <summary>
	/// The measurement part of a digital multimeter. Callers use the driver's own class
	/// (e.g. KeithleyMeasurement); no common member is used.
	/// </summary>
	public interface IDmmMeasurement
	{
	}
}

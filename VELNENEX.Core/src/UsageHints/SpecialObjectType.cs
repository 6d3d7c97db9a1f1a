namespace VELNENEX.Core.UsageHints
{

	/// <summary>
	/// Usage hint marking special objects.
	/// </summary>
	public enum SpecialObjectType
	{ 
		None, 
		DeviceMap
	}
}

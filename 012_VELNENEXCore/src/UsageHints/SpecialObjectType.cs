namespace VELNENEX.Core.UsageHints
{
	using Value_FieldType = VELNENEX.Core.Types.ComplexType.Value_FieldType;

	/// <summary>
	/// Usage hint marking special objects.
	/// </summary>
	public enum SpecialObjectType
	{ 
		None, 
		DeviceMap
	}
}

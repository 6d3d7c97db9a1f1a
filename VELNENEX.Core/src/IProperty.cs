namespace VELNENEX.Core
{
	/// <summary> untyped access to the value of a property </summary>
	public interface IProperty
	{
		/// <summary>
		/// Numeric identity of the property.
		/// </summary>
		ulong _ID { get; }

		/// <summary>
		/// Untyped value; GetPropertyValue also takes the target that is reading it.
		/// </summary>
		object PropertyValue { get; }
		object _PropertyValue { get; }

		object GetPropertyValue(IDependenceTarget target);
	}
}

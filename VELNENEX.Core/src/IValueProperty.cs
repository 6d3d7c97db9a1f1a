namespace VELNENEX.Core
{
	using VELNENEX.Core.Exceptions;
	using VELNENEX.Core.Expression;
	using VELNENEX.Core.Modification;
	using VELNENEX.Core.Types;

	/// <summary>
	/// Typed value property that also acts as a dependence source.
	/// </summary>
	public interface IValueProperty<TPropertyType>
		: IDependenceSource, INotificationProperty, IPropertyBase
		, IModificationAgent
		, IProperty
		{

		/// <summary>
		/// _Value and Value are two separate accessors of the same value.
		/// </summary>
		TPropertyType _Value { get; set; }
		TPropertyType Value { get; set; }

		/// <summary> set and push value </summary>
		/// <param name="notifyValueChanged">notify notification recipients that the value is changed</param>
		/// <param name="pushModification">notify change-site that the value is changed</param>
		void SetValue(TPropertyType value, bool notifyValueChanged, bool pushModification);

		/// <summary> introduced for preemption by a fast/cheap computed replacement value </summary>
		TPropertyType GetValue(IDependenceTarget target);
	}
}

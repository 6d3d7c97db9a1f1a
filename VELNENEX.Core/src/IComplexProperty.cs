namespace VELNENEX.Core {
	using System;

	/// <summary> interface to break circular control flow (as argument of xml serializer) </summary>
	public interface IComplexProperty : IPropertyBase, IModificationAgent, INotificationProperty
	{
		VELNENEX.Core.Types.ComplexType ComplexValueType { get; set; }
		object ComplexValue { get; set; }

		/// <summary>
		/// Read-only counterpart of ComplexValue, exposing the held value as an object of the core
		/// Object type.
		/// </summary>
		Object ObjectValue { get; }

		IPropertyBase this[Guid fieldID] { get; }

		IPropertyBase this[string fieldName] { get; }

		/// <summary>
		/// Typed field lookup by guid; the string overload below resolves the same field by its
		/// name.
		/// </summary>
		IValueProperty<T> Field<T>(Guid fieldID);

		IValueProperty<T> Field<T>(string fieldName);
	}
}

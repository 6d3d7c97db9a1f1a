/*
 * Creates its ComplexField value at construction, by reflection, as a TPropertyType instance that
 * receives this property as its only constructor argument.
 */
using System;
using VELNENEX.Core.Types;

namespace VELNENEX.Core
{
	/// <typeparam name="TPropertyType">Type of _Value</typeparam>
	internal class FieldProperty<TPropertyType>
		: ComplexProperty<ComplexField, int>
		where TPropertyType : ComplexField
	{
		internal FieldProperty(IPropertyBase parent, int parentIndex, ComplexType complexValueType)
			: base(parent, parentIndex, complexValueType)
		{
			_Value = (ComplexField)Activator.CreateInstance(typeof(TPropertyType), this);
		}
	}
}

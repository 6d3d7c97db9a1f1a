/*
 * Holds a string name that can be set directly. After the normal source-property handling of a
 * change, it reports the owning object's old and new name to the repository's group manager,
 * passing true as the final argument where NameTargetProperty passes false.
 */
using System;
using VELNENEX.Core.Types;
using Tools.General;

namespace VELNENEX.Core
{
	public class NameSourceProperty<TPropertyType, TParentIndexType>
	: SourceProperty<TPropertyType, TParentIndexType>
	{
		public NameSourceProperty(VELNENEX.Core.Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex)
		: base(propertyType, parent, parentIndex)
		{
		}

		public NameSourceProperty (VELNENEX.Core.Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, TPropertyType initExpression)
		: base (propertyType, parent, parentIndex, initExpression)
		{
		}

		public NameSourceProperty (VELNENEX.Core.Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, object initExpression, Delegate expression)
		: base (propertyType, parent, parentIndex, initExpression, expression)
		{
		}

		public override void PropertyModified (IPropertyBase sender, object oldValue)
		{
			base.PropertyModified(sender, oldValue);
			IValueProperty<string>	valueProp = sender as IValueProperty<string>;
			string					oldName = oldValue as string;
			// When this runs from DoSetValue, the new name is already stored, so valueProp._Value
			// holds the new name and oldValue the previous one; oldValue arrives as null when the
			// name was cleared.
			GroupManager.GetGroupManager(_Repository).NameModified(_This._GroupLeader, _This.ObjectID, oldName, valueProp._Value, true);
		}
	}
}

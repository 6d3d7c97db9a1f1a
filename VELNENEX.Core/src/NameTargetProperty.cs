/*
 * Computed counterpart of NameSourceProperty. When the expression-derived name changes, the owning
 * object's old and new name go to the repository's group manager, with false as the last argument.
 */
using System;
using VELNENEX.Core.Types;
using Tools.General;

namespace VELNENEX.Core
{
	public class NameTargetProperty<TPropertyType, TParentIndexType>
	: TargetProperty<TPropertyType, TParentIndexType>
	{
		public NameTargetProperty (VELNENEX.Core.Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, object initExpression, Delegate expression)
		: base (propertyType, parent, parentIndex, initExpression, expression)
		{
		}

		public override void PropertyModified (IPropertyBase sender, object oldValue)
		{
			// TargetProperty's own PropertyModified does nothing, so this call only keeps the
			// override chain.
			base.PropertyModified(sender, oldValue);
			IValueProperty<string>	valueProp = sender as IValueProperty<string>;
			string					oldName = oldValue as string;
			GroupManager.GetGroupManager(_Repository).NameModified(_This._GroupLeader, _This.ObjectID, oldName, valueProp._Value, false);
		}
	}
}

/*
 * Holds a value that reports every real change. Setting a new value stores it and optionally
 * pushes a ValueChanged modification. It then reports the change up the parent chain, re-evaluates
 * dependent targets and optionally raises the value-changed event. Applying an incoming
 * modification runs the same steps, but hands the modification to the repository instead of
 * creating a new one.
 */
using System;
using VELNENEX.Core.Modification;
using VELNENEX.Core.Types;
using Type = VELNENEX.Core.Types.Type;

namespace VELNENEX.Core
{
	public class BabblingProperty<TPropertyType, TParentIndexType>
		: SourceProperty<TPropertyType, TParentIndexType>
	{
		public BabblingProperty(Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, TPropertyType initExpression) : base(propertyType, parent, parentIndex, initExpression) { }
		public BabblingProperty(Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, object initExpression, Delegate expression) : base(propertyType, parent, parentIndex, initExpression, expression) { }

		#region | IValueProperty |

		public override void SetValue(TPropertyType value, bool notifyValueChanged, bool pushModification)
		{
			// Null is handled in its own branch so that Equals is never called on a null value. A
			// null value clears the field only when it was not already null.
			if (value != null)
			{
				// Setting a value equal to the current one does nothing: no modification, no
				// notification.
				if (!value.Equals(m_Value))
				{
					var oldValue = m_Value;
					m_Value = value;
					if (pushModification)
					{
						PushModification(new ValueChanged(this));
					}
					PropertyModified(this, oldValue);
					EvalTargets();
					if (notifyValueChanged)
					{
						OnValueChanged(oldValue, this);
					}
				}
			}
			else
			{
				var oldValue = m_Value;
				if (oldValue != null)
				{
					m_Value = default(TPropertyType);
					if (pushModification)
					{
						PushModification(new ValueChanged(this));
					}
					PropertyModified(this, oldValue);
					EvalTargets();
					if (notifyValueChanged)
					{
						OnValueChanged(oldValue, this);
					}
				}
			}
		}

		public override TPropertyType Value
		{
			get { return base.Value; }
			set { SetValue(value, true, true); }
		}

		public override void ApplyModification(Modification.Modification modification, Detail detail)
		{
			if (detail == null)
			{
				// The old value is captured before Apply overwrites it, so that both notifications
				// can report what was replaced.
				var oldValue = m_Value;
				modification.Apply(this);
				((IPropertyBase)_Repository).PushModification(modification);
				PropertyModified(this, oldValue);
				EvalTargets();
				OnValueChanged(oldValue, this);
			}
			else
			{
				Console.WriteLine("WARNING  : ({0}.ApplyModification) Detail != null ! : {1}", GetType().Name, detail.GetType().Name);
			}
		}

		#endregion | IValueProperty |
	}
}

/*
 * Blob-valued counterpart of the babbling property. A change is detected by comparing blob IDs,
 * and the pushed modification carries the blob serialized to a byte array.
 */
using System;
using VELNENEX.Core.Types;
using VELNENEX.Core.Modification;
using Type = VELNENEX.Core.Types.Type;

namespace VELNENEX.Core
{
	public class BlobBabblingProperty<TParentIndexType>
		: BlobSourceProperty<TParentIndexType>
	{
		public BlobBabblingProperty(Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, object initExpression) : base(propertyType, parent, parentIndex, initExpression) { }
		public BlobBabblingProperty(Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, object initExpression, Delegate expression) : base(propertyType, parent, parentIndex, initExpression, expression) { }

		#region | IValueProperty |

		public override void SetValue(Blob.BlobData value, bool notifyValueChanged, bool pushModification)
		{
			// Only IDs are compared, so a blob with the same ID counts as unchanged whatever its
			// content, and nothing is pushed or raised.
			if (value.ID != m_Value.ID)
			{
				var oldValue = m_Value;
				// Assigning through _Value runs BlobSourceProperty's setter. That setter disposes
				// the old blob when the ID differs and writes a non-reference blob to the
				// repository before storing a reference.
				_Value = value;
				if (pushModification)
				{
					PushModification(new ValueChanged(Blob._BlobToByteArray(_Value, false)));
				}
				PropertyModified(this, oldValue);
				EvalTargets();
				if (notifyValueChanged)
				{
					OnValueChanged(oldValue, this);
				}
			}
		}

		public override Blob.BlobData Value
		{
			get { return base.Value; }
			set { SetValue(value, true, true); }
		}

		public override void ApplyModification(Modification.Modification modification, Detail detail)
		{
			if (detail == null)
			{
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

/*
 * Target property that, when its value actually changes, immediately re-evaluates its dependent
 * targets and then raises the value-changed notification. The Value setter always asks for a
 * ValueChanged modification and a notification. When the owning object is frozen, modifications
 * applied from outside are handed to the base and republished to the repository.
 */
using VELNENEX.Core.Modification;
using VELNENEX.Core.Expression;

namespace VELNENEX.Core
{
    public class GossipProperty<TPropertyType, TParentIndexType> : TargetProperty<TPropertyType, TParentIndexType>
    {

        public GossipProperty(Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, TPropertyType initExpression, ExpressionDelegate<TPropertyType> expression)
            : base(propertyType, parent, parentIndex, initExpression, expression)
        {
        }

        public GossipProperty(Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, object initExpression, System.Delegate expression)
            : base(propertyType, parent, parentIndex, initExpression, expression)
        {
        }


        /// <summary>
        /// Two cases count as a change: a non-null value that differs from the current one by
        /// Equals, and null replacing a non-null value, which resets to the type's default. An
        /// equal value, or null over null, does nothing. Example: starting from 5, SetValue(5) does
        /// nothing, while SetValue(6) stores 6, optionally pushes ValueChanged, evaluates targets,
        /// then reports old value 5.
        /// </summary>
        public override void SetValue(TPropertyType value, bool notifyValueChanged, bool pushModification)
        {
            if( value != null && !value.Equals( m_Value ))
            {
                object oldValue = m_Value;

                m_Value = value;

                if(pushModification) 
                    PushModification(new ValueChanged(this));

                // Targets are evaluated before value-changed listeners hear of the change.
                EvalTargets();
                if( notifyValueChanged )
                    OnValueChanged(oldValue, this);
            }

            else if (value == null && m_Value != null)
            {
                object oldValue = m_Value;

                m_Value = default(TPropertyType);

                if (pushModification)
                    PushModification(new ValueChanged(this));

                EvalTargets();

                if (notifyValueChanged)
                    OnValueChanged(oldValue, this);
            }
        }

        public override TPropertyType Value {
            get { return base.Value; }

            set
            {
                SetValue(value, true, true);
            }
        }

        /// <summary>
        /// Does nothing when another property reports a modification.
        /// </summary>
        public override void PropertyModified(IPropertyBase sender, object oldValue)
        {
        }

        public override void ApplyModification(Modification.Modification modification, Modification.Detail detail)
        {

            // On a frozen object the modification is applied through the base and then pushed to
            // the repository.
            if (_This._IsFrozen)
            {
                base.ApplyModification(modification, detail);
                _Repository.PushModification(modification);
            }
            else
            {
                System.Guid fieldID = System.Guid.Empty;
                Modification.ObjectDetail od = modification.Detail as Modification.ObjectDetail;
                if (od != null)
                {
                    Modification.FieldDetail fd = od.Link as Modification.FieldDetail;
                    if (fd != null)
                    {
                        fieldID = fd.FieldID;
                    }
                }
            }
        }

    }
}

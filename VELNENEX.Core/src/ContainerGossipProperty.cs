/*
 * Container whose contents come from an expression rather than from direct edits. SetValue
 * replaces the whole collection, pushes a ValueChanged modification, re-evaluates dependent
 * targets, and then notifies listeners with the previous collection. Incoming modifications are
 * refused and only logged, and PropertyModified calls from other properties have no effect.
 */
using System;

using VELNENEX.Core;
using VELNENEX.Core.Types;
using VELNENEX.Core.Expression;
using VELNENEX.Core.Modification;

namespace VELNENEX.Core
{
  public class ContainerGossipProperty<TPropertyType, TParentIndexType>
    :
    ContainerTargetProperty<TPropertyType, TParentIndexType>
  {
    public ContainerGossipProperty (VELNENEX.Core.Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, ExpressionDelegate<TPropertyType> expression)
      :
      base (propertyType, parent, parentIndex, (Delegate) expression)
    {
    }

    public ContainerGossipProperty (VELNENEX.Core.Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, Delegate expression)
      :
      base (propertyType, parent, parentIndex, expression)
    {
    }

    /// <summary>
    /// Neither ContainerValue nor ObservableCollection overrides Equals, so a new collection with
    /// the same items still counts as a change. The new value is stored before the push and before
    /// EvalTargets so that both see it, and listeners are notified last.
    /// </summary>
    public override void SetValue (ContainerValue<IValueProperty<TPropertyType>> value, bool notifyValueChanged, bool pushModification)
    {
      if (value != null)
      {
        if (!value.Equals (m_Value))
        {
          ContainerValue<IValueProperty<TPropertyType>> oldValue = m_Value;

          m_Value = value;

          if (pushModification)
          {
            PushModification (new ValueChanged (this));
          }

          EvalTargets ();

          if (notifyValueChanged)
          {
            OnValueChanged (oldValue, this);
          }
        }
      }
      else
      {
        // Setting null does nothing when the value is already null. Otherwise the same push,
        // evaluate and notify order runs, with null as the new value.
        ContainerValue<IValueProperty<TPropertyType>> oldValue = m_Value;

        if (oldValue != null)
        {
          m_Value = null;

          if (pushModification)
          {
            PushModification (new ValueChanged (this));
          }

          EvalTargets ();

          if (notifyValueChanged)
          {
            OnValueChanged (oldValue, this);
          }
        }
      }
    }

    public override ContainerValue<IValueProperty<TPropertyType>> Value
    {
      get
      {
        return base.Value;
      }

      set
      {
        SetValue (value, true, true);
      }
    }

    /// <summary>
    /// Empty: changes reported by other properties do not alter this container. Its contents change
    /// only through SetValue.
    /// </summary>
    public override void PropertyModified (IPropertyBase sender, object oldValue)
    {
    }

    /// <summary>
    /// The field ID for the log line comes from the modification's own Detail chain, not from the
    /// detail argument. Guid.Empty is printed when that chain lacks an ObjectDetail followed by a
    /// FieldDetail.
    /// </summary>
    public override void ApplyModification (Modification.Modification modification, Modification.Detail detail)
    {
      Guid fieldID = Guid.Empty;
      ObjectDetail objDe = modification.Detail as ObjectDetail;

      if (objDe != null)
      {
        FieldDetail fieldDe = objDe.Link as FieldDetail;

        if (fieldDe != null)
        {
          fieldID = fieldDe.FieldID;
        }
      }

      Console.WriteLine ("ERROR  : ({0}.ApplyModification) not allowed ! : {1} FieldID: {2}", this.GetType ().Name, this._This.Name, fieldID);
    }
  }
}

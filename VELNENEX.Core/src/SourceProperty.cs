/*
 * Stores a typed value for a child property and serves as a dependence source: GetValue reads the
 * value and adds the caller as a target. Public writes go through DoSetValue, which ignores an
 * equal value; otherwise it stores the value, calls PropertyModified, runs EvalTargets and can
 * raise ValueChanged followed by OnChildValueChanged. The _Value setter stores without any of
 * these and only calls InvalidateTargets. Applying a detail-free modification also re-evaluates
 * targets and raises the notifications.
 */
using System;
using VELNENEX.Core.Expression;
using VELNENEX.Core.Modification;
using VELNENEX.Core.Types;
using Tools.General;

namespace VELNENEX.Core
{
	public class SourceProperty<TPropertyType, TParentIndexType>
	: ChildProperty<TParentIndexType>
	, IValueProperty<TPropertyType>
	, IDependenceSource
	{
		protected TPropertyType m_Value;

		public SourceProperty(VELNENEX.Core.Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex)
		: base (propertyType, parent, parentIndex)
		{
		}
		
		public SourceProperty(VELNENEX.Core.Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, TPropertyType initExpression)
		: this (propertyType, parent, parentIndex)
		{
			_Value = initExpression;
		}

		/// <summary> form used by the property factories; an initial value of the value type is taken over </summary>
		public SourceProperty(VELNENEX.Core.Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, object initExpression, Delegate expression)
		: this (propertyType, parent, parentIndex)
		{
			// An initExpression not of TPropertyType, null included, leaves the default value.
			if (initExpression is TPropertyType)
				_Value = (TPropertyType)initExpression;
		}

		public override string ToString ()
		{
			if (typeof (TPropertyType).IsValueType)
			{
				return Value.ToString ();
			}
			if (_Value != null)
			{
				return Value.ToString ();
			}
			return "<none>";
		}
		
		public override bool IsEmpty
		{
			get { return PropertyType.IsEmpty (this); }
		}
		
		public virtual TPropertyType _Value
		{
			get { return m_Value; }
			set
			{
				Object oldValue = _This;
				m_Value = value;
				InvalidateTargets ();
			}
		}
		
		/// <summary>
		/// Compares through Equals on the boxed new value. E.g. setting 5 while holding 5 does
		/// nothing; setting null over a value resets to default, passes null as old value to
		/// PropertyModified but the real old value to ValueChanged; setting null over null does
		/// nothing.
		/// </summary>
		void DoSetValue(TPropertyType value, bool notifyValueChanged, bool pushModification)
		{
			object newVal = value;
			object oldVal = m_Value;
			if (newVal != null)
			{
				if (oldVal == null || !newVal.Equals (m_Value))
				{
					m_Value = value;
					// PropertyModified runs after the new value is stored, so overrides read the
					// new value from the property.
					PropertyModified (this, oldVal);
					EvalTargets ();
					if (notifyValueChanged)
					{
						OnValueChanged (oldVal, this);
					}
				}
			}
			else if (oldVal != null)
			{
				m_Value = default (TPropertyType);
				PropertyModified (this, null);
				EvalTargets ();
				if (notifyValueChanged)
				{
					OnValueChanged (oldVal, this);
				}
			}
		}
		public virtual void SetValue (TPropertyType value, bool notifyValueChanged, bool pushModification)
		{
			DoSetValue (value, notifyValueChanged, pushModification);
		}

		public virtual TPropertyType Value
		{
			get { return m_Value; }
			set { DoSetValue (value, true, true); }
		}

		#region Suporte for Generic Access
		
		public object PropertyValue
		{
			get { return Value; }
		}
		
		public object _PropertyValue
		{
			get { return _Value; }
		}

		#endregion
		
		public TPropertyType GetValue(IDependenceTarget target)
		{
			TPropertyType val = Value;
			AddTarget (target);
			return val;
		}

		public event ValueChangedEventHandler ValueChanged;
		
		/// <summary>
		/// Raises only this property's ValueChanged, whereas OnValueChanged also calls
		/// OnChildValueChanged.
		/// </summary>
		protected void OnLocalValueChanged(object oldValue, IPropertyBase origin)
		{
			if (ValueChanged != null)
			{
				ValueChanged (this, new ValueChangedEventArgs (oldValue, origin));
			}
		}
		protected void OnValueChanged (object oldValue, IPropertyBase origin)
		{
			if (ValueChanged != null)
			{
				ValueChanged (this, new ValueChangedEventArgs (oldValue, origin));
			}
			OnChildValueChanged (oldValue, origin);
		}
		
		public object GetPropertyValue (IDependenceTarget target)
		{
			return GetValue (target);
		}

		/// <summary>
		/// Only a detail-free modification is applied: it writes the value itself, then targets are
		/// re-evaluated and ValueChanged fires with the earlier value. A modification carrying a
		/// detail is only logged.
		/// </summary>
		public override void ApplyModification (Modification.Modification modification, Modification.Detail detail)
		{
			if (detail == null)
			{
				var oldValue = _Value;
				modification.Apply (this);
				EvalTargets ();
				OnValueChanged (oldValue, this);
			}
			else
			{
				Console.WriteLine ("WARNING  : ({0}.ApplyModification) Detail != null ! : {1}", GetType ().Name, detail.GetType ().Name);
			}
		}
	}
}

/*
 * Source property for a proxy. A pushed write only sends a ValueChanged modification and counts
 * it, leaving the local value unchanged. The next read of Value with writes outstanding calls the
 * repository's _Synchronize and resets the count before returning the value.
 */
using System;
using VELNENEX.Core.Modification;
using VELNENEX.Core.Types;
using Tools.General;

namespace VELNENEX.Core
{
	public class ProxyProperty<TPropertyType, TParentIndexType>
	: SourceProperty<TPropertyType, TParentIndexType>
	, IProxyProperty
	{
		int _m_OutstandingMods;

		public ProxyProperty(VELNENEX.Core.Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, object initExpression, Delegate expression)
		: base(propertyType, parent, parentIndex, default(TPropertyType))
		{
		}
		
		public int _OutstandingMods
		{
			get { return _m_OutstandingMods; }
			protected set { _m_OutstandingMods = value; }
		}
		
		public override void SetValue(TPropertyType value, bool notifyValueChanged, bool pushModification)
		{
			object oldValue = _Value;
			if (pushModification)
			{
				// The new value is stored only while the ValueChanged modification is built and
				// pushed, then the old value is put back.
				base._Value = value;
				PushModification (new ValueChanged (this));
				_m_OutstandingMods++;
				base._Value = (TPropertyType)oldValue;
			}
			else
			{
				base._Value = value;
			}
			if (notifyValueChanged)
			{
				// The notification reports the old value even though, after a pushed write, the
				// stored value has not changed.
				OnValueChanged (oldValue, this);
			}
		}

		public override TPropertyType Value
		{
			get
			{
				if (_OutstandingMods > 0)
				{
					_Repository._Synchronize ();
					_OutstandingMods = 0;
				}
				return base.Value;
			}
			set { SetValue (value, false, true); }
		}
		
		public override TPropertyType _Value
		{
			get { return base._Value; }
			set { base._Value = value; }
		}
	}
}

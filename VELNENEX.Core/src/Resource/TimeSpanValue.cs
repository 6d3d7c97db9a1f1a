/*
 * Resource value holding one TimeSpan in a child property keyed by _fieldID_Value and created on
 * first use of _prop_Value. Value reads and writes through it.
 */
using System;

namespace VELNENEX.Core.Resource
{
	public class TimeSpanValue : Value
	{
		public const string _ClassIDString = "6799bebc-7767-455d-8822-9661741fd876";
		public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);
		public static readonly Guid _fieldID_Value = new Guid("2f1983eb-2aad-4131-91fc-a98d42d26a70");

		public TimeSpanValue(IComplexProperty parent) : base(parent)
		{
		}

		public override void _Initialize()
		{
			base._Initialize();
		}

		public virtual IValueProperty<TimeSpan> _prop_Value
		{
			get
			{
				// Creates only while the cached property is null, so a property assigned through
				// the setter is kept.
				if (_m_prop_Value == null) {
					_CreateProperty<IValueProperty<TimeSpan>>(_fieldID_Value, ref _m_prop_Value);
				}
				return _m_prop_Value;
			}
			set
			{
				_m_prop_Value = value;
			}
		}

		public TimeSpan Value
		{
			get
			{
				return _prop_Value.Value;
			}
			set
			{
				_prop_Value.Value = value;
			}
		}

		IValueProperty<TimeSpan> _m_prop_Value;
	}
}

/*
 * A string option whose Value is read and written through a property that is created on first
 * access from the field ID _fieldID_Value.
 */
using System;
using VELNENEX.Core.Types;

namespace VELNENEX.Core
{
	public class OptionString : Option
	{
		public const string _ClassIDString = "0ac0ac0a-c0ac-0bec-0002-000000000263";
		internal static ComplexField _m_field_Value;
		public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);
		private IValueProperty<string> _m_prop_Value;
		public static readonly Guid _fieldID_Value = new Guid("ee4d4aff-93b5-472a-bd1e-d785e93fcb54");

		public OptionString(IComplexProperty parent) : base(parent) { }

		public override void _Initialize()
		{
			base._Initialize();
		}

		public static ComplexField _field_Value
		{
			get { return _m_field_Value; }
			set { _m_field_Value = value; }
		}

		public virtual IValueProperty<string> _prop_Value
		{
			get
			{
				// The property is created only once and then cached; the setter can replace the
				// cached instance directly.
				if (_m_prop_Value == null)
				{
					_CreateProperty<IValueProperty<string>>(_fieldID_Value, ref _m_prop_Value);
				}
				return _m_prop_Value;
			}
			set { _m_prop_Value = value; }
		}
		public string Value
		{
			get { return _prop_Value.Value; }
			set { _prop_Value.Value = value; }
		}
	}
}

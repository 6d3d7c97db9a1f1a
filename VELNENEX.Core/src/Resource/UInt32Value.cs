/*
 * Resource value holding one 32-bit unsigned integer in a lazily created child property keyed by
 * _fieldID_Value. Value forwards reads and writes to it.
 */
using System;

namespace VELNENEX.Core.Resource
{
	public class UInt32Value : Value
	{
		public const string _ClassIDString = "c24b756f-82bf-4896-a79a-99489046babd";
		/// <summary>
		/// Parsed from _ClassIDString once when the type is initialised; ClassIdReader reads this
		/// field by name.
		/// </summary>
		public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);
		public static readonly Guid _fieldID_Value = new Guid("bf93921c-0397-45d4-aa05-541c1ea75529");

		public UInt32Value(IComplexProperty parent) : base(parent)
		{
		}

		public override void _Initialize()
		{
			base._Initialize();
		}

		public virtual IValueProperty<uint> _prop_Value
		{
			get
			{
				if (_m_prop_Value == null) {
					_CreateProperty<IValueProperty<uint>>(_fieldID_Value, ref _m_prop_Value);
				}
				return _m_prop_Value;
			}
			set
			{
				_m_prop_Value = value;
			}
		}

		public uint Value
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

		IValueProperty<uint> _m_prop_Value;
	}
}

/*
 * Resource value holding one 64-bit unsigned integer. The child property behind Value is created
 * by _CreateProperty on first access and cached in _m_prop_Value.
 */
using System;

namespace VELNENEX.Core.Resource
{
	public class UInt64Value : Value
	{
		public const string _ClassIDString = "2d5e48c7-a09e-481c-bd67-587d0b859e8e";
		public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);
		public static readonly Guid _fieldID_Value = new Guid("c8a1dc30-d90c-4512-b85d-8d61bd5214fa");

		public UInt64Value(IComplexProperty parent) : base(parent)
		{
		}

		public override void _Initialize()
		{
			base._Initialize();
		}

		public virtual IValueProperty<ulong> _prop_Value
		{
			get
			{
				if (_m_prop_Value == null) {
					_CreateProperty<IValueProperty<ulong>>(_fieldID_Value, ref _m_prop_Value);
				}
				return _m_prop_Value;
			}
			set
			{
				_m_prop_Value = value;
			}
		}

		/// <summary>
		/// Reading Value also creates the child property if needed, so no separate setup call is
		/// required first.
		/// </summary>
		public ulong Value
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

		IValueProperty<ulong> _m_prop_Value;
	}
}

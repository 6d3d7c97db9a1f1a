/*
 * Resource value holding a single string in a child property created on first access from the
 * field ID below. The public Value reads and writes that property's Value.
 */
using System;

namespace VELNENEX.Core.Resource
{
	public class StringValue : Value
	{
		public const string _ClassIDString = "6abf74a9-d8b1-4693-984f-039d16ff8385";
		/// <summary>
		/// This is the field that ClassIdReader finds by name through reflection.
		/// </summary>
		public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);
		public static readonly Guid _fieldID_Value = new Guid("1b683a06-8855-47db-b940-b5e090b1cb3b");

		public StringValue(IComplexProperty parent) : base(parent)
		{
		}

		public override void _Initialize()
		{
			base._Initialize();
		}

		public virtual IValueProperty<string> _prop_Value
		{
			get
			{
				if (_m_prop_Value == null) {
					_CreateProperty<IValueProperty<string>>(_fieldID_Value, ref _m_prop_Value);
				}
				return _m_prop_Value;
			}
			set
			{
				_m_prop_Value = value;
			}
		}

		public string Value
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

		IValueProperty<string> _m_prop_Value;
	}
}

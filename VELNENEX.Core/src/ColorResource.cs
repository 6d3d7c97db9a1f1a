using System;
using System.Drawing;

namespace VELNENEX.Core
{
	/// <summary>
	/// Stored colour resource (a named colour objects refer to by ID), holding one Color field
	/// created lazily under _fieldID_Value like the typed resource values.
	/// </summary>
	public class ColorResource : Resource.Value
	{
		public new const string _ClassIDString = "b31c38f8-0cf6-4a5c-a058-f97565d6d9fb";
		public static new readonly ObjectID _ClassID = new ObjectID(_ClassIDString);
		public static readonly Guid _fieldID_Value = new Guid("3261cbc7-57ad-44e7-93e8-474a953d569b");

		public ColorResource(IComplexProperty parent) : base(parent)
		{
		}

		public virtual IValueProperty<Color> _prop_Value
		{
			get
			{
				if (_m_prop_Value == null) {
					_CreateProperty<IValueProperty<Color>>(_fieldID_Value, ref _m_prop_Value);
				}
				return _m_prop_Value;
			}
			set
			{
				_m_prop_Value = value;
			}
		}
		public Color Value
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
		IValueProperty<Color> _m_prop_Value;
	}
}

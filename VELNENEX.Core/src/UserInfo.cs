/*
 * Keeps a user's name, login time and active flag on a repository object. Each value has three
 * layers: a static ComplexField shared by every instance, a per-instance property cached once
 * built, and a plain accessor that reads or writes that property's Value.
 */
using System;
using System.Security.Principal;
using Tools.General.Strings;

namespace VELNENEX.Core
{
	/// <summary>
	/// User record with a user name, a login time and an active flag. Each property is created
	/// lazily from its field GUID on first access.
	/// </summary>
	public class UserInfo : Object
	{
    /// <summary>
    /// Class identifier for this type; each value below pairs a fixed field GUID with a static
    /// field slot and a cached per-instance property.
    /// </summary>
    public static readonly ObjectID _ClassID = new ObjectID("9e002170-7c2c-41ed-97cd-fec231811c22");
    public static readonly Guid _fieldID_UserName = new Guid("42c61ddd-6fff-4179-8734-d4901b5026f7");
    /// <summary>
    /// Static, so one ComplexField is shared by all UserInfo instances; the public wrapper reads or
    /// replaces it.
    /// </summary>
    internal static ComplexField _m_field_UserName;
    IValueProperty<String> _m_prop_UserName;
    public static readonly Guid _fieldID_LoggedIn = new Guid("84115932-4cff-4250-82a5-b44963b83211");
    internal static ComplexField _m_field_LoggedIn;
    IValueProperty<DateTime> _m_prop_LoggedIn;
    public static readonly Guid _fieldID_Active = new Guid("906e5578-94ba-4ec5-ac4a-5a08c56483a6");
    internal static ComplexField _m_field_Active;
    IValueProperty<bool> _m_prop_Active;

    /// <summary>
    /// Only hands the parent to the base; no property is built here.
    /// </summary>
    public UserInfo(IComplexProperty parent) : base(parent) { }
    public override void _Initialize()
    {
      base._Initialize();
    }

    public static ComplexField _field_UserName { get { return _m_field_UserName; } set { _m_field_UserName = value; } }
    /// <summary>
    /// The backing property is created on first access, so reading UserName also creates the
    /// property.
    /// </summary>
    public virtual IValueProperty<String> _prop_UserName { get { if (_m_prop_UserName == null) _CreateProperty(_fieldID_UserName, ref _m_prop_UserName); return _m_prop_UserName; } set { _m_prop_UserName = value; } }
    public String UserName { get { return _prop_UserName.Value; } set { _prop_UserName.Value = value; } }
    public static ComplexField _field_LoggedIn { get { return _m_field_LoggedIn; } set { _m_field_LoggedIn = value; } }
    public virtual IValueProperty<DateTime> _prop_LoggedIn { get { if (_m_prop_LoggedIn == null) _CreateProperty(_fieldID_LoggedIn, ref _m_prop_LoggedIn); return _m_prop_LoggedIn; } set { _m_prop_LoggedIn = value; } }
    /// <summary>
    /// The setter also goes through _prop_LoggedIn, so writing a value first builds the backing
    /// property if it is missing.
    /// </summary>
    public DateTime LoggedIn { get { return _prop_LoggedIn.Value; } set { _prop_LoggedIn.Value = value; } }
    public static ComplexField _field_Active { get { return _m_field_Active; } set { _m_field_Active = value; } }
    public virtual IValueProperty<bool> _prop_Active { get { if (_m_prop_Active == null) _CreateProperty(_fieldID_Active, ref _m_prop_Active); return _m_prop_Active; } set { _m_prop_Active = value; } }
    /// <summary>
    /// Assigning _prop_Active replaces the cached property, so later reads of Active use it without
    /// calling _CreateProperty.
    /// </summary>
    public bool Active { get { return _prop_Active.Value; } set { _prop_Active.Value = value; } }
	}
}

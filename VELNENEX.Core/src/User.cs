/*
 * Represents a user as a Tool. Its active Rights are found lazily under its authorization, and
 * their allowed list is the default order for looking up configuration in other tools. Creating a
 * user sets up authorization, configuration, authentication, an autoload dictionary and a data
 * dictionary, each with its ACL. It can also find the link that points to it in the repository's
 * "User" dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Tools.General.Strings;

namespace VELNENEX.Core
{
  public class User : Tool
  {
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    public const string _ClassIDString = "0AC0AC0A-C0AC-0BEC-0002-000000000161";
    public static readonly ObjectID _ClassID = new ObjectID("0AC0AC0A-C0AC-0BEC-0002-000000000161");

    public User(IComplexProperty parent): base(parent) {
    }

    public override void _Initialize()
    {
      base._Initialize();
    }

    public Rights _Rights
    {
      get
      {
        // Only a found Rights object is cached; a failed search gives null and is repeated on the
        // next access.
        if (_m_Rights == null)
        {
          _m_Rights = _Authorization._Search("Rights (Active)",false) as Rights;
        }
        return _m_Rights;
      }
    }

    public IContainerProperty<ObjectID> _DefaultSearchList
    {
      get
      {
        var rights = _Rights;
        // Null when no active Rights exist, which makes the Find and Collect overloads below
        // return nothing.
        return rights?._prop_Allowed;
      }
    }

    public ObjectID _DefaultACLID
    {
      get
      {
        var acl = _Locate(new[] {"Authorization", "DefaultACL"}) as ACL;
        // ObjectID.Null when DefaultACL is missing or is not an ACL.
        return acl == null ? ObjectID.Null : acl.ObjectID;
      }
    }

    private Rights _m_Rights;

    public void _InitializeFormConfiguration(IRepository repository)
    {
      Dictionary form_config = GetConfiguration<Dictionary>("Forms");
      form_config._Create<Clipboard>(VELNENEX.Core.Clipboard._ClassID, "Clipboard");
      form_config._Create<Dictionary>(Standard.DictionaryClassID, "Desktops");
    }

    public void _InitializeUser(IRepository repository, bool isRoot, string password = "")
    {
      // These two calls run before the lines below that use _Authorization and _Configuration.
      _InitializeAuthorization(repository, isRoot);
      _InitializeConfiguration(repository);
      bool isnew;
      Authentication auth_info = _Authorization._Create<Authentication>(VELNENEX.Core.Authentication._ClassID, "Authentication", out isnew);
      // Only a newly created Authentication gets its ACL, the link from this user and the
      // password. For an existing one, the password argument is ignored, and an empty password
      // leaves Password unset.
      if (isnew)
      {
        auth_info.ACL = _ACL_RW;
        Authentication = auth_info.ObjectID;
        if (!String.IsNullOrEmpty(password)) auth_info.Password = password;
      }
      Dictionary autoload = this._Configuration._Create<Dictionary>(Standard.DictionaryClassID, "Autoload");
      autoload.ACL = _ACL_RW;
      Dictionary data = this._Create<Dictionary>(Standard.DictionaryClassID, "Data");
      data.ACL = _ACL_RW;
      // The user object itself gets the world-readable ACL last, after its children are set up.
      this.ACL = _ACL_R_World_R;
    }

    public void _InitializeUser(IRepository repository)
    {
      _InitializeUser(repository, false);
    }

    public T GetConfiguration<T>(ObjectID toolID, params string[] configuration) where T : Core.Object
    {
      // An ID that does not resolve to a Tool yields null.
      Tool tool = _Repository.TryGet<Tool>(toolID);
      if (tool != null)
      {
        return tool.GetConfiguration<T>(configuration);
      }
      return null;
    }

    public T FindConfiguration<T>(IContainerProperty<ObjectID> searchList, params string[] configuration) where T : Core.Object
    {
      T result = null;
      if (searchList != null)
      {
        int s = 0;
        // The search list is tried in order and the first non-null result wins. For example, with
        // [A, B] where A lacks the configuration, B's result is returned.
        while ((result == null) && (s < searchList.Count))
        {
          result = GetConfiguration<T>(searchList[s++], configuration);
        }
      }
      return result;
    }

    public T FindConfiguration<T>(params string[] configuration) where T : Core.Object
    {
      return FindConfiguration<T>(_DefaultSearchList, configuration);
    }

    /// <summary>
    /// Unlike FindConfiguration, this merges the entries of every tool's configuration dictionary.
    /// It reads each item as a header, and skips items that are missing or not of type T.
    /// </summary>
    public List<T> CollectConfigurations<T>(IContainerProperty<ObjectID> searchList, params string[] configuration) where T : Core.Object
    {
      List<T> results = new List<T>();
      if (searchList != null)
      {
        int i = 0;
        while (i < searchList.Count)
        {
          Tool tval = _Repository.TryGet<Tool>(searchList[i++]);
          if (tval != null)
          {
            var dict = tval.GetConfiguration<Core.Dictionary>(configuration);
            if (dict != null)
            {
              foreach (var item in dict.Objects)
              {
                var val = _Repository.TryGetHeader<T>(item);
                if (val != null) results.Add(val);
              }
            }
          }
        }
      }
      return results;
    }

    public List<T> CollectConfigurations<T>(params string[] configuration) where T : Core.Object
    {
      return CollectConfigurations<T>(_DefaultSearchList, configuration);
    }

    public void _Autoload()
    {
      Dictionary autoload = GetConfiguration<Dictionary>("Autoload");
      if (autoload != null)
      {
        TraverseContext context = new TraverseContext(_Repository);
        // Setting TryGetHeader to false makes TryGet true, so full objects are loaded.
        context.TryGetHeader = false;
        // DescendDictObject follows children only out of dictionaries. Each visited object's name
        // is logged, and objects reached from a non-dictionary are not descended further.
        context.Traverse<object, TraverseContext>(autoload.ObjectID,
          delegate (TraverseContext ctx, Object current)
          {
            Log.InfoFormat("AUTOLOAD: {0}", current.Name);
          },
          TraverseContext.DescendDictObject
          );
      }
    }

    public Link FindLoginLink()
    {
      // Returns the first Link in the "User" dictionary whose Reference is this user, or null if
      // there is none.
      Dictionary dict = _Repository._Root?._Search("User", false) as Dictionary;
      if (dict == null)
      {
        Log.Error("Cannot search for login link: User root dir not found");
        return null;
      }
      foreach (var item in dict.Objects)
      {
        var link = _Repository.TryGetHeader<Link>(item);
        if ((link != null) && (link.Reference == this.ObjectID))
        {
          return link;
        }
      }
      return null;
    }

    public static readonly ObjectID _AdminxUserID = new ObjectID("F371D547-9D94-41AB-90F5-7AD1D3136BB7");



    public const string _AdminxName = "<ADMIN_PASSWORD_HASH>";

    public static readonly Guid _fieldID_Authentication = new Guid("4D0BE3BC-3A2C-49A3-A52B-EB42BE6EAA9F");
    internal static ComplexField _m_field_Authentication;
    IValueProperty<ObjectID> _m_prop_Authentication;

    #region Properties

    public static ComplexField _field_Authentication { get { return _m_field_Authentication; } set { _m_field_Authentication = value; } }
    /// <summary>
    /// The property is created on first access through _CreateProperty; Authentication reads and
    /// writes through it.
    /// </summary>
    public virtual IValueProperty<ObjectID> _prop_Authentication { get { if (_m_prop_Authentication == null) _CreateProperty(_fieldID_Authentication, ref _m_prop_Authentication); return _m_prop_Authentication; } set { _m_prop_Authentication = value; } }
    public ObjectID Authentication { get { return _prop_Authentication.Value; } set { _prop_Authentication.Value = value; } }

    #endregion

  }
}

/*
 * Tool is a repository object that holds named child dictionaries: Authorization, Configuration
 * and Data. Lookups go from Configuration to a tool/dictionary path, then to a KeyValue keyed by a
 * style or type ID, and the value ID of that KeyValue is resolved in the repository to an options
 * dictionary or a view. SaveView writes through the same two-level style-then-type layout and
 * creates any entries that are missing. AddResource and the Save* methods find or create typed
 * values under a configuration path. On initialization, the authorization objects are built before
 * the configuration tree, because the configuration ACLs are read back through the _ACL_* lookups
 * under Authorization.
 */
using Identifier = VELNENEX.Core.Identifier;
using Value = VELNENEX.Core.Resource.Value;
using Dictionary = VELNENEX.Core.Dictionary;
using ObjectType = VELNENEX.Core.Types.ObjectType;
using log4net;
using VELNENEX.Core.Types;
using DateTime = System.DateTime;
using UInt64 = System.UInt64;
using TimeSpan = System.TimeSpan;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using User = VELNENEX.Core.User;

namespace VELNENEX.Core;

/// <summary>
///     class type Tool
/// </summary>
public class Tool : Identifier, ICapped, Resource.IResourceProvider
{
    /// <summary>
    /// One logger for the Tool type, used by FindView and GetSpecialChildren.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    public Tool(IComplexProperty parent)
        : base(parent)
    {
    }


    public override void _Initialize()
    {
        base._Initialize();
    }

    /// <summary>
    ///     authorization information
    /// </summary>
    public Dictionary _Authorization => _Locate("Authorization", false) as Dictionary;

    /// <summary>
    ///     cnfiguration information
    /// </summary>
    public Dictionary _Configuration => _Locate("Configuration", false) as Dictionary;


    /// <summary>
    ///     Dictionary with data created by this tool
    /// </summary>
    public Dictionary _Data => _Locate("Data", false) as Dictionary;


    /// <summary>
    ///     get configuration, starting with _Configuration
    /// </summary>
    /// <param name="configuration">The cinfiguration to start at</param>
    /// <returns></returns>
    public T GetConfiguration<T>(params string[] configuration) where T : Object
    {
        // Returns null when there is no Configuration dictionary, when the path does not resolve,
        // or when the object found is not a T, because the result comes from an 'as' cast.
        var conf = _Configuration;
        if (conf != null)
            return conf._Locate(configuration) as T;
        return null;
    }


    /// <summary>
    ///     compile all environment options
    /// </summary>
    public IEnumerable<Option> AllOptions(string toolName, string viewDictName, ObjectID typeID)
    {
        // This is an iterator, so none of the lookups run until the result is enumerated. An
        // option ID that TryGet cannot resolve to an Option is skipped without any message.
        Dictionary optionsDict = null;
        var views = GetConfiguration<Dictionary>(toolName, viewDictName);
        if (views != null)
        {
            var keyValue = views._FindKeyValue(typeID);
            if (keyValue != null)
            {
                optionsDict = _Repository.get<Dictionary>(keyValue.Value);
                if (optionsDict != null)
                    foreach (var option in optionsDict.Objects)
                    {
                        var optionObject = _Repository.TryGet<Option>(option);
                        if (optionObject != null)
                            yield return optionObject;
                    }
            }
        }
    }


    /// <summary>
    ///     find the option for this form, report, etc.
    /// </summary>
    /// <param name="optionsDictName">view type, like form or report</param>
    /// <param name="optionname">FormInfo or ReportInfo</param>
    /// <param name="toolName">Dictionary name, like Forms, Reports</param>
    /// <returns></returns>
    public T FindOption<T>(string toolName, string optionsDictName, ObjectID typeID, string optionname) where T : Object
    {
        // Follows the same path as AllOptions: Configuration, then toolName/optionsDictName, then
        // the entry keyed by typeID, then the options dictionary. Inside that dictionary it
        // searches by name. Any missing step leaves the default value, null.
        var retval = default(T);
        var views = GetConfiguration<Dictionary>(toolName, optionsDictName);
        if (views != null)
        {
            var keyValue = views._FindKeyValue(typeID);
            if (keyValue != null)
            {
                var optionsDict = _Repository.get<Dictionary>(keyValue.Value);
                if (optionsDict != null)
                    retval = optionsDict._Search(optionname, false) as T;
            }
        }

        return retval;
    }

    /// <summary>
    ///     find the view to use for this type, when the style is known and used.
    /// </summary>
    /// <param name="toolName"></param>
    /// <param name="viewDictName"></param>
    /// <param name="styleID"></param>
    /// <param name="typeID"></param>
    /// <returns></returns>
    public T FindView<T>(string toolName, string viewDictName, ObjectID styleID, ObjectID typeID)
        where T : Object
    {
        // Two-level lookup: viewDict maps a style ID to a per-style dictionary, and that
        // dictionary maps a type ID to the view. An invalid or unknown style returns null. This
        // overload does not fall back to base types or to the style-less lookup.
        var viewDict = GetConfiguration<Dictionary>(toolName, viewDictName);
        if (viewDict == null) return null;
        KeyValue ckv;
        Dictionary viewsForStyle = null;
        if (styleID.IsValid())
        {
            ckv = viewDict._FindKeyValue(styleID);
            if (ckv != null) viewsForStyle = _Repository.get<Dictionary>(ckv.Value);
        }

        if (viewsForStyle == null) return null;
        var retval = default(T);
        ckv = viewsForStyle._FindKeyValue(typeID);
        if (ckv != null) retval = _Repository.get<T>(ckv.Value);
        if (retval == null) return null;
        // The view that is found is re-parented to the KeyValue entry that selected it. A
        // successful lookup can therefore change the object.
        if (!retval.Parent.Equals(ckv.ObjectID)) retval.Parent = ckv.ObjectID;

        // This is only a logging check. It compares the key's name with the type's name, ignoring
        // case. A key named "Form[Customer]" for type "Customer" passes and is logged at Info
        // level; any other name logs a warning. Nothing is logged when the type object cannot be
        // resolved.
        var o = _Repository.TryGetObject(typeID)?.ObjectValue;
        if (o != null)
        {
            if (!ckv.Name.ToUpper().Contains(o.Name.ToUpper()))
                Log.Warn(string.Format("Maybe wrong key in view: found {0} for type {1} => key name {2} in {3}\\{4}",
                    retval.GetType(), o.FullPath(), ckv.Name, viewDict.FullPath(), viewsForStyle.Name));
            else
                Log.Info(string.Format("~found {0} for type {1} => key name {2} in {3}\\{4}", retval.GetType(),
                    o.FullPath(), ckv.Name, viewDict.FullPath(), viewsForStyle.Name));
        }

        return retval;
    }


    /// <summary>
    ///     find the view for this type.
    /// </summary>
    /// <param name="toolName"></param>
    /// <param name="viewDictName"></param>
    /// <param name="typeID"></param>
    /// <returns></returns>
    public T FindView<T>(string toolName, string viewDictName, ObjectID typeID) where T : Object
    {
        // Walks the base-type chain. It tries typeID first, then each ObjectType.BaseType, and
        // stops when an ID is not an ObjectType (the next ID becomes Null). For type B derived
        // from A, a missing view for B falls back to A's view. A key whose value does not resolve
        // to a T also moves on to the base type.
        var retval = default(T);
        var viewDict = GetConfiguration<Dictionary>(toolName, viewDictName);
        if (viewDict == null) return retval;
        var checkTypeID = typeID;
        while (checkTypeID.IsValid())
        {
            var ckv = viewDict._FindKeyValue(checkTypeID);
            if (ckv != null)
            {
                retval = _Repository.get<T>(ckv.Value);
                if (retval != null) return retval;
            }

            var objectType = _Repository.TryGet<ObjectType>(checkTypeID);
            checkTypeID = objectType != null ? objectType.BaseType : ObjectID.Null;
        }

        return retval;
    }

    /// <summary>
    ///     save view information for view dictionary
    /// </summary>
    /// <param name="viewinfo">preview information</param>
    /// <param name="valueID">The value for the dictionary key</param>
    /// <returns></returns>
    public ObjectID SaveView(ViewInfo viewinfo, ObjectID valueID)
    {
        // Returns the ObjectID of the type's KeyValue entry. It returns NullObjectID when viewinfo
        // is null, when the type or the configuration dictionary is not found, or when the style
        // cannot be resolved.
        var retval = Standard.NullObjectID;
        if (viewinfo == null) return retval;
        var styleID = viewinfo.StyleID;
        // A null style is stored under the standard style, so the styled FindView needs the
        // standard style ID to find these entries.
        if (styleID.IsNull()) styleID = Standard.StandardStyleID;
        var type = _Repository.tryGet<Object>(viewinfo.TypeID);
        var config = GetConfiguration<Dictionary>(viewinfo.ToolName, viewinfo.DictName);
        if (type != null && config != null)
        {
            KeyValue styleValue;
            Dictionary viewsForDict = null;
            styleValue = config._FindKeyValue(styleID);
            if (styleValue != null)
            {
                viewsForDict = _Repository.get<Dictionary>(styleValue.Value);
            }
            else
            {
                // No entry exists for this style yet. A dictionary already named after the style
                // is reused; otherwise a new "<style name>Dict" dictionary is created. In both
                // cases a new KeyValue that maps styleID to that dictionary is appended to the
                // configuration.
                var style = _Repository.tryGet<Object>(styleID);
                if (style != null)
                {
                    viewsForDict = config._Search(style.Name, false) as Dictionary;
                    if (viewsForDict == null)
                    {
                        viewsForDict = _Repository.create<Dictionary>(Standard.DictionaryClassID);
                        viewsForDict.Name = style.Name + "Dict";
                        viewsForDict.ACL = _Application._User._DefaultACLID;
                    }

                    styleValue = _Repository.create<KeyValue>(KeyValue._ClassID);
                    styleValue.Name = style.Name;
                    styleValue.ACL = _Application._User._DefaultACLID;
                    styleValue.Key = styleID;
                    styleValue.Value = viewsForDict.ObjectID;
                    config.Objects.Append(KeyValue._ClassID, styleValue.ObjectID);
                }
            }

            if (viewsForDict != null)
            {
                // The type entry inside the style dictionary is created only when it is missing.
                // If it already exists, only its value is replaced, so saving the same type again
                // updates it and adds no duplicate.
                styleValue = viewsForDict._FindKeyValue(viewinfo.TypeID);
                if (styleValue == null)
                {
                    styleValue = _Repository.create<KeyValue>(KeyValue._ClassID);
                    // With Prefix "Form" and type name "Customer", the key name is
                    // "Form[Customer]". That name passes the name check in the styled FindView.
                    styleValue.Name = viewinfo.Prefix + "[" + type.Name + "]";
                    styleValue.ACL = _Application._User._DefaultACLID;
                    styleValue.Key = viewinfo.TypeID;
                    viewsForDict.Objects.Append(KeyValue._ClassID, styleValue.ObjectID);
                }

                if (styleValue != null)
                {
                    styleValue.Value = valueID;
                    retval = styleValue.ObjectID;
                }
            }
        }

        return retval;
    }

    /// <summary>
    ///     Add a new resource under configuration. Only create a new resource when not there.
    /// </summary>
    /// <param name="name">name of resource</param>
    /// <param name="resourceClassID">resource class to create/search</param>
    /// <param name="configPath">configuration path to resource</param>
    /// <returns></returns>
    public TResource AddResource<TResource>(string name, ObjectID resourceClassID, params string[] configPath)
        where TResource : Value
    {
        // Gets an existing value or creates a new one. An invalid class ID returns null without
        // touching the configuration. The Configuration dictionary must already exist, because its
        // ACL is read without a null check.
        TResource retVal;
        if (resourceClassID.IsValid())
        {
            var config = _Configuration.AddPath(_Configuration.ACL, configPath);
            // A child with this name that is not a TResource fails the 'as' cast, so a second
            // object with the same name is created next to it.
            retVal = config._Locate(name, false) as TResource;
            if (retVal == null)
            {
                retVal = _Repository.create<TResource>(resourceClassID);
                retVal.Name = name;
                retVal.ACL = _Configuration.ACL;
                config.Objects.Append(retVal.Class, retVal.ObjectID);
            }
        }
        else
        {
            retVal = null;
        }

        return retVal;
    }


    /// <summary>
    ///     Save boolean valuer under configuration. or update.
    /// </summary>
    /// <param name="name">name of resource</param>
    /// <param name="value">valuer of resource</param>
    /// <param name="configPath">configuration path to resource</param>
    /// <returns></returns>
    public void SaveBool(string name, bool value, params string[] configPath)
    {
        // Because AddResource returns an existing value when one is found, calling this again with
        // the same name and path overwrites the value in place.
        var res = AddResource<Resource.BoolValue>(name, Resource.BoolValue._ClassID, configPath);
        res.Value = value;
    }

    /// <summary>
    ///     Save int64 valuer under configuration. or update.
    /// </summary>
    /// <param name="name">name of resource</param>
    /// <param name="value">valuer of resource</param>
    /// <param name="configPath">configuration path to resource</param>
    /// <returns></returns>
    public void SaveUInt64(string name, UInt64 value, params string[] configPath)
    {
        var res = AddResource<Resource.UInt64Value>(name, Resource.UInt64Value._ClassID, configPath);
        res.Value = value;
    }

    /// <summary>
    ///     Save timesapn valuer under configuration. or update.
    /// </summary>
    /// <param name="name">name of resource</param>
    /// <param name="value">valuer of resource</param>
    /// <param name="configPath">configuration path to resource</param>
    /// <returns></returns>
    public void SaveTimeSpan(string name, TimeSpan value, params string[] configPath)
    {
        var res = AddResource<Resource.TimeSpanValue>(name, Resource.TimeSpanValue._ClassID, configPath);
        res.Value = value;
    }


    /// <summary>
    ///     add a new right
    /// </summary>
    /// <param name="right">right to add</param>
    public void _AddRight(ObjectID right)
    {
        // The right is added both to "Rights (Allowed)" and to "Rights (Active)". Both Rights
        // objects must already exist under Authorization, as _InitializeAuthorization creates
        // them.
        var allowed = _Authorization._Search("Rights (Allowed)", false) as Rights;
        allowed.Allowed.Append(Standard.IdentifierClassID, right);

        var active = _Authorization._Search("Rights (Active)", false) as Rights;
        active.Allowed.Append(Standard.IdentifierClassID, right);
    }


    /// <summary>
    ///     special ObilgationID for tool to bypass alle checks
    /// </summary>
    public ObjectID _Bypass
    {
        get
        {
            // The result is cached only when it is found. While the root tool has no "Bypass"
            // identifier, every access repeats the lookup and returns ObjectID.Null.
            if (_m_Bypass == null)
            {
                var root = _Repository.TryGet<Tool>(_Repository.Root);
                if (root != null) _m_Bypass = root._Authorization._Locate("Bypass", false) as Identifier;
            }

            if (_m_Bypass != null) return _m_Bypass.ObjectID;

            return ObjectID.Null;
        }
    }


    private Identifier _m_Bypass;


    /// <summary>
    ///     special ObligationID for tool for read
    /// </summary>
    public ObjectID _ACL_R_World_R => (_Locate(new[] { "Authorization", Name + "(R)World(R)" }) as ACL)?.ObjectID ??
                                      ObjectID.Null;


    /// <summary>
    ///     special ObilgationID for tool for read and write
    /// </summary>
    public ObjectID _ACL_RW_World_R => (_Locate(new[] { "Authorization", Name + "(RW)World(R)" }) as ACL)?.ObjectID ??
                                       ObjectID.Null;

    /// <summary>
    ///     special AclID for tool for read
    /// </summary>
    public ObjectID _ACL_R => (_Locate(new[] { "Authorization", Name + "(R)" }) as ACL)?.ObjectID ?? ObjectID.Null;

    /// <summary>
    ///     special AclID for tool for read and write
    /// </summary>
    public ObjectID _ACL_RW => (_Locate(new[] { "Authorization", Name + "(RW)" }) as ACL)?.ObjectID ?? ObjectID.Null;


    /// <summary>
    ///     Initialize Tool on creation of database
    /// </summary>
    /// <param name="repository">Repository to initialize</param>
    /// <param name="isRoot">true when repository is in initialization</param>
    public void _InitializeAuthorization(IRepository repository, bool isRoot)
    {
        // Each _Create reports through its out flag whether the object is new, and setup runs only
        // for new objects. Running this again on an existing database leaves existing groups,
        // members and ACLs unchanged.
        var root = repository.TryGet<Dictionary>(repository.Root);
        var admin = root._Locate("Admin", false) as User;

        var authorization = _Create<Dictionary>(Standard.DictionaryClassID, "Authorization", out var newAuthorizationCreated);

        // The service identifier is its own group; the ACLs below grant rights to it.
        var newServiceIdent = authorization._Create<Identifier>(Identifier._ClassID_Write, null, out var newServiceCreated);
        if (newServiceCreated)
        {
            newServiceIdent.Group = newServiceIdent.ObjectID;
        }

        // Four ACL variants are built. R-World-R lets the tool, the service and the world read.
        // RW-World-R adds write access for the service. R lets only the tool and the service read.
        // RW adds write access for the service to R.
        var defaultReadonlyCreated = authorization._Create<ACL>(Core.ACL._ClassID_R_World_R, null, out var newDefaultReadonlyAclCreated);
        if (newDefaultReadonlyAclCreated)
        {
            defaultReadonlyCreated.Group = defaultReadonlyCreated.ObjectID;
            defaultReadonlyCreated.Read.Append(Standard.IdentifierClassID, ObjectID);
            defaultReadonlyCreated.Read.Append(Standard.IdentifierClassID, newServiceIdent.ObjectID);
            defaultReadonlyCreated.Read.Append(Standard.IdentifierClassID, Standard.WorldIdentifierID);
        }

        var defaultCreatedRWWorldR = authorization._Create<ACL>(Core.ACL._ClassID_RW_World_R, null, out var newdefaultCreatedRWWorldRCreated);
        if (newdefaultCreatedRWWorldRCreated)
        {
            defaultCreatedRWWorldR.Group = defaultCreatedRWWorldR.ObjectID;
            defaultCreatedRWWorldR.Read.Append(Standard.IdentifierClassID, ObjectID);
            defaultCreatedRWWorldR.Read.Append(Standard.IdentifierClassID, newServiceIdent.ObjectID);
            defaultCreatedRWWorldR.Read.Append(Standard.IdentifierClassID, Standard.WorldIdentifierID);
            defaultCreatedRWWorldR.Write.Append(Standard.IdentifierClassID, newServiceIdent.ObjectID);
        }

        var defaultCreatedR = authorization._Create<ACL>(Core.ACL._ClassID_R, null, out var newdefaultCreatedRCreated);
        if (newdefaultCreatedRCreated)
        {
            defaultCreatedR.Group = defaultCreatedR.ObjectID;
            defaultCreatedR.Read.Append(Standard.IdentifierClassID, ObjectID);
            defaultCreatedR.Read.Append(Standard.IdentifierClassID, newServiceIdent.ObjectID);
        }

        var defaultCreatedRW = authorization._Create<ACL>(Core.ACL._ClassID_RW, null, out var newdefaultCreatedRWCreated);
        if (newdefaultCreatedRWCreated)
        {
            defaultCreatedRW.Group = defaultCreatedRW.ObjectID;
            defaultCreatedRW.Read.Append(Standard.IdentifierClassID, ObjectID);
            defaultCreatedRW.Read.Append(Standard.IdentifierClassID, newServiceIdent.ObjectID);
            defaultCreatedRW.Write.Append(Standard.IdentifierClassID, newServiceIdent.ObjectID);
        }


        // ACLs are assigned only after all four exist. The read-only ACL governs itself and the
        // other three, and each object is post-initialized once its ACL is set.
        if (newServiceCreated)
        {
            newServiceIdent.ACL = defaultReadonlyCreated.ObjectID;
            newServiceIdent._CallPostInitialize();
        }

        if (newDefaultReadonlyAclCreated)
        {
            defaultReadonlyCreated.ACL = defaultReadonlyCreated.ObjectID;
            defaultReadonlyCreated._CallPostInitialize();
        }

        if (newdefaultCreatedRWWorldRCreated)
        {
            defaultCreatedRWWorldR.ACL = defaultReadonlyCreated.ObjectID;
            defaultCreatedRWWorldR._CallPostInitialize();
        }

        if (newdefaultCreatedRWCreated)
        {
            defaultCreatedRW.ACL = defaultReadonlyCreated.ObjectID;
            defaultCreatedRW._CallPostInitialize();
        }

        if (newdefaultCreatedRCreated)
        {
            defaultCreatedR.ACL = defaultReadonlyCreated.ObjectID;
            defaultCreatedR._CallPostInitialize();
        }

        // DefaultACL is a link whose reference and own ACL are both the RW-World-R ACL.
        var defaultACL = authorization._Create<Link>(Standard.LinkClassID, "DefaultACL", out var newdefaultACLLICreated);
        if (newdefaultACLLICreated)
        {
            defaultACL.ACL = defaultCreatedRWWorldR.ObjectID;
            defaultACL.Group = defaultACL.ObjectID;
            defaultACL.Reference = defaultCreatedRWWorldR.ObjectID;
        }

        var rootDefaultACL = root._Locate(new[] { "Authorization", "DefaultACL" }) as ACL;
        // The Active rights are governed by the RW ACL; the Allowed rights below are governed by
        // the R ACL. Both grant the tool, the service and the world. The Forms and Reports
        // dictionaries are added too, except when this tool is that dictionary itself.
        var newActiveCreated = authorization._Create<Rights>(Standard.RightsClassID, "Rights (Active)", out var newActiveRightsCreated);
        if (newActiveRightsCreated)
        {
            newActiveCreated.ACL = defaultCreatedRW.ObjectID;
            newActiveCreated.Group = newActiveCreated.ObjectID;
            newActiveCreated.Allowed.Append(Standard.IdentifierClassID, ObjectID);
            newActiveCreated.Allowed.Append(Standard.IdentifierClassID, newServiceIdent.ObjectID);
            newActiveCreated.Allowed.Append(Standard.IdentifierClassID, Standard.WorldIdentifierID);
            if (ObjectID != Standard.FormsDictionaryID)
                newActiveCreated.Allowed.Append(Standard.IdentifierClassID, Standard.FormsDictionaryID);
            if (ObjectID != Standard.ReportsDictionaryID)
                newActiveCreated.Allowed.Append(Standard.IdentifierClassID, Standard.ReportsDictionaryID);
        }

        newActiveCreated = authorization._Create<Rights>(Standard.RightsClassID, "Rights (Allowed)", out newActiveRightsCreated);

        if (newActiveRightsCreated)
        {
            newActiveCreated.ACL = defaultCreatedR.ObjectID;
            newActiveCreated.Group = newActiveCreated.ObjectID;
            newActiveCreated.Allowed.Append(Standard.IdentifierClassID, ObjectID);
            newActiveCreated.Allowed.Append(Standard.IdentifierClassID, newServiceIdent.ObjectID);
            newActiveCreated.Allowed.Append(Standard.IdentifierClassID, Standard.WorldIdentifierID);
            if (ObjectID != Standard.FormsDictionaryID)
                newActiveCreated.Allowed.Append(Standard.IdentifierClassID, Standard.FormsDictionaryID);
            if (ObjectID != Standard.ReportsDictionaryID)
                newActiveCreated.Allowed.Append(Standard.IdentifierClassID, Standard.ReportsDictionaryID);
        }

        // The tool's own ACL is set only when it has none. The root gets RW-World-R and every
        // other tool gets R.
        if (ACL.IsNull())
        {
            if (ObjectID != _Repository.Root)
                ACL = defaultCreatedR.ObjectID;
            else
                ACL = defaultCreatedRWWorldR.ObjectID;
        }

        // The Authorization dictionary's ACL is set only when that dictionary was just created.
        if (newAuthorizationCreated) authorization.ACL = defaultCreatedR.ObjectID;
    }

    /// <summary>
    /// initialize configuration in Tool dictionary
    /// </summary>
    /// <param name="repository"></param>
    public void _InitializeConfiguration(IRepository repository)
    {
        // Builds Configuration with Applications, Forms (Views, Columns, Clipboard), Reports
        // (Layouts) and Info. Unlike the authorization setup, every node is given _ACL_RW on each
        // run. If that ACL cannot be found, the nodes get ObjectID.Null.
        var confDict = _Create<Dictionary>(Standard.DictionaryClassID, "Configuration");
        confDict.ACL = _ACL_RW;
        var appsDict = confDict._Create<Dictionary>(Standard.DictionaryClassID, "Applications");
        appsDict.ACL = _ACL_RW;
        var formsDict = confDict._Create<Dictionary>(Standard.DictionaryClassID, "Forms");
        formsDict.ACL = _ACL_RW;
        var viewsDict = formsDict._Create<Dictionary>(Standard.DictionaryClassID, "Views");
        viewsDict.ACL = _ACL_RW;
        var columnsDict = formsDict._Create<Dictionary>(Standard.DictionaryClassID, "Columns");
        columnsDict.ACL = _ACL_RW;
        var clipboard = formsDict._Create<Clipboard>(Clipboard._ClassID, "Clipboard");
        clipboard.ACL = _ACL_RW;
        var reportsDict = confDict._Create<Dictionary>(Standard.DictionaryClassID, "Reports");
        reportsDict.ACL = _ACL_RW;
        var layoutsDict = reportsDict._Create<Dictionary>(Standard.DictionaryClassID, "Layouts");
        layoutsDict.ACL = _ACL_RW;
        _InitializeDBInfo(confDict);
    }


    private void _InitializeDBInfo(Dictionary config)
    {
        var infoDict = config._Create<Dictionary>(Standard.DictionaryClassID, "Info");
        infoDict.ACL = _ACL_RW;
        var dbInfo = infoDict._Create<DatabaseInfo>(DatabaseInfo._ClassID, "DatabaseInfo", out var newDbInfoCreated);
        // The creation time and a new GUID are set only when the info object is created; an
        // existing database keeps them.
        if (newDbInfoCreated)
        {
            dbInfo.DatabaseCreationDate = DateTime.Now;
            dbInfo.DatabaseID = Guid.NewGuid().ToString();
        }
        // Product name and version are refreshed from the entry assembly on every run. The step is
        // skipped when GetEntryAssembly returns null, as it can when called from unmanaged code.
        var asm = Assembly.GetEntryAssembly();
        if (asm != null)
        {
            var meta = new Tools.General.Reflection.AssemblyMetadata(asm);
            dbInfo.Product = meta.Product;
            dbInfo.ProductVersion = meta.ProductVersion;
        }
    }

    /// <summary>
    ///     Initialize Tool on creation of database or on startup after tools have changed version
    /// </summary>
    /// <param name="repository">Repository to initialize</param>
    /// <param name="isRoot">true when repository is in initialization</param>
    public void _InitializeTool(IRepository repository, bool isRoot)
    {
        // Authorization must come first, because _InitializeConfiguration reads _ACL_RW, which
        // looks under Authorization.
        _InitializeAuthorization(repository, isRoot);
        _InitializeConfiguration(repository);
    }

    /// <summary>
    ///     Initialize Tool on creation of database or on startup after tools have changed version
    /// </summary>
    /// <param name="repository">Repository to initialize</param>
    public void _InitializeTool(IRepository repository)
    {
        // Same as the two-argument overload, with isRoot set to false.
        _InitializeTool(repository, false);
    }

    /// <summary>
    /// adds the see also objects to children.
    /// </summary>
    protected override IEnumerable<Object> GetSpecialChildren(ReferenceSearchOptions options = null)
    {
        // Only the repository root and the "User" tool report special children; every other tool
        // returns an empty sequence. If "User" is missing, an error is logged and only the root
        // qualifies.
        var user = _Repository._Root._Search("User", false) as Tool;
        if (user == null)Log.Error("User dir not found");
        if ((ObjectID != _Repository.Root) && (ObjectID != (user?.ObjectID ?? Standard.NullObjectID))) return [];
        var field = _ComplexType._FieldIDTable[Dictionary._fieldID_Objects];
        // When options are given and exclude the Objects field, nothing is returned.
        if (options != null && !options.IsFieldIncluded(field))
            return [];

        // The sequence is lazy. It keeps only those IDs in Objects that resolve to Tool headers
        // whose Parent equals their own ObjectID.
        return Objects.Select(id => _Repository.TryGetHeader<Tool>(id)).Where(o=>o != null).Where(o=>o.Parent == o.ObjectID);
    }

}
